/*
 * Loads and saves the character as XML, and keeps its text strings, per-level strings and user
 * edits. ReadCharacter reads the file tag by tag in a single pass and applies most tags straight
 * away. Choice picks are the exception: they go into a SavedChoice list, and RemakeChoices replays
 * them between Update calls. WriteCharacter writes the same tags in an order the reader relies on.
 * Its output reaches a StreamWriter through an _iobuf that carries a GCHandle. Strings are kept in
 * Module1 lists whose keys are looked up in the workspace table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace D20RulesEngine
{
    // The character half of the workspace: levels, the .dnd4e file, text strings, per-level
    // strings and user edits.
    public unsafe partial class D20Workspace
    {
        /// <summary>
        /// Adds the given number of levels after the last one (at most 30 in all) and updates the
        /// character, so the new levels' choices and stats exist.
        /// </summary>
        public void LevelUp(int count)
        {
            // Update runs once, after the loop, even when no level could be added.
            for (int i = 0; i < count; i++)
            {
                if (Module1.AddCharLevel(this, character) == null)
                    break;
            }
            Update();
        }

        // ---------- Text strings ----------

        /// <summary>
        /// The character's text of that key (case-insensitive); "" when there is none.
        /// </summary>
        public String GetTextString(string key)
        {
            StringTableStr k;
            // A missing character, a null key, or a key the table lookup does not find all count
            // as "no entry".
            k.text = (character == null || key == null) ? null : Module1.LookupString(table, key);
            if (k.text == null)
                return "";
            CharString* s = Module1.GetStringTableEntry(&k)->text_string;
            return (s == null) ? "" : new string(s->text);
        }

        /// <summary>
        /// Sets the text of a key; null removes it.
        /// </summary>
        public void SetTextString(string key, string value)
        {
            if (character != null && key != null)
                Module1.SetStringInList(table, &character->text_strings, key, value, true);
        }

        /// <summary>
        /// Passing null starts with the first key; null after the last.
        /// </summary>
        public String IterateTextStrings(string prev)
        {
            // Walks the character's list in its own order. Each call looks up prev again and moves
            // one node on. If prev is not in the list, the walk ends with null.
            CharString* s = (character == null) ? null : character->text_strings;
            if (s != null && prev != null)
            {
                char* k = Module1.LookupString(table, prev);
                s = *Module1.FindStringInList(&character->text_strings, k);
                s = (s == null || k == null) ? null : s->next;
            }
            return (s == null) ? null : new string(s->key.text);
        }

        /// <summary>
        /// A string kept for one level; a null level means the whole character. "" when unset.
        /// </summary>
        public String GetPerLevelString(string key, CharLevel* level)
        {
            // A null level selects the character-wide list, not a level's own list.
            char* k = (character == null || key == null) ? null : Module1.LookupString(table, key);
            CharString* s = (k == null) ? null : *Module1.FindStringInList((level == null) ? &character->level_strings : &level->strings, k);
            return (s == null) ? "" : new string(s->text);
        }

        /// <summary>
        /// Reads from the character-wide list.
        /// </summary>
        public String GetPerLevelString(string key)
        {
            return GetPerLevelString(key, null);
        }

        public void SetPerLevelString(string key, CharLevel* level, string value)
        {
            // Both a null character and a null key are ignored silently.
            if (character != null && key != null)
                Module1.SetStringInList(table, (level == null) ? &character->level_strings : &level->strings, key, value, false);
        }

        // ---------- User edits ----------

        /// <summary>
        /// Adds amount to a stat from the given level on (the latest level when null), with a note;
        /// the edit is a rule on that level's hit-die element.
        /// </summary>
        public void UserEditStatAdd(string stat, CharLevel* level, int amount, string note)
        {
            // If there is no level to fall back on, or no stat name, nothing is recorded.
            if (level == null)
                level = LatestLevel();
            if (level == null || stat == null)
                return;
            InternalRule* rule = Module1.AllocInternalRule(this);
            // If the rule cannot be allocated, the edit is dropped without reporting an error.
            if (rule == null)
                return;
            // STATIC_INT is the rule type that WriteCharacter looks for on each level's hit die
            // when it writes useredit tags. The amount is stored as text, for example -2 becomes
            // "-2".
            rule->rule_type = RulestextOption.STATIC_INT;
            Module1.SetStringTableFromString(&rule->name, stat, table);
            Module1.SetStringTableFromString(&rule->setTextValue, amount.ToString(), table);
            Module1.SetStringTableFromString(&rule->comment, note, table);
            Module1.AddRule(level, rule);
        }

        // ---------- The character file ----------

        /// <summary>
        /// Loads a .dnd4e file. The workspace is reset first, and reset again when the file cannot
        /// be read or does not match the rules (the reason is in Error()). A light load reads only
        /// the levels, the elements taken, the text strings and the per-level strings, without
        /// remaking the choices.
        /// </summary>
        private Boolean LoadInternal(string filename, UInt32 mode)
        {
            // If this first reset fails, the method returns early and leaves error_text as it was.
            if (!Reset())
                return false;
            error_text = "";
            // The engine's parser needs an unmanaged copy of the name. That copy is freed after
            // parsing, on every path.
            char* fname = Module1.StrdupManaged(filename);
            D20XML.XMLParse* p = Module1.LoadXmlFile(fname);
            // ReadCharacter returns null on success and an error message otherwise.
            string error = (p == null) ? "Cannot read the character file " + filename : ReadCharacter(p, mode == LOAD_LIGHT);
            if (p != null)
            {
                if (error != null)
                    error = filename + ", line " + p->line + ": " + error;
                Module1.DestroyXmlParser(p, 1);
            }
            Module1.free(fname);
            if (error != null)
            {
                // A file that was only partly read would leave a mixed character, so the workspace
                // is cleared again. error_text is set after that reset.
                Reset();
                error_text = error;
                return false;
            }
            // The journal and notes are rebuilt only when the load succeeds.
            JournalEntry.Update(this);
            CharacterNote.Update(this);
            return true;
        }

        /// <summary>
        /// Holds one choice pick from the file, identified by level number and granter name. The
        /// elements are stored as IntPtr because pointer types cannot be type arguments of
        /// List&lt;T&gt;.
        /// </summary>
        private struct SavedChoice
        {
            public int level;
            public string name;
            public IntPtr element;
            public IntPtr lose;
        }

        /// <summary>
        /// A missing id attribute returns null and records no error. Only the first unknown element
        /// is recorded, because error is written only while it is still null.
        /// </summary>
        private RulesElement* FileElement(D20XML.Tag* tag, string idAttribute, ref string error)
        {
            string id = Module1.TagAttribute(tag, idAttribute), name = Module1.TagAttribute(tag, RULE.NAME);
            // The name and type attributes describe the element of the internal-id attribute.
            D20Type* type = (idAttribute == RULE.INTERNAL_ID) ? TypeByName(Module1.TagAttribute(tag, RULE.TYPE)) : null;
            RulesElement* elem = FindRulesElement(id, type);
            // A custom element made in an earlier session is made again from its name.
            if (elem == null && id != null && id.StartsWith("ID_CUSTOM_") && type != null && name != null)
            {
                char* n = Module1.StrdupManaged(name);
                elem = Module1.CreateCustomElement(this, n, type, null, null);
                Module1.free(n);
            }
            if (elem == null && id != null && error == null)
                error = "the file names " + id + ", which the rules do not hold";
            return elem;
        }

        /// <summary>
        /// The first tag must be the start of the character element, and its game system must match
        /// RulesSystem().
        /// </summary>
        private string ReadCharacter(D20XML.XMLParse* p, bool light)
        {
            D20XML.Tag* tag = Module1.ParseTag(p);
            if (tag == null || Module1.TagName(tag) != RULE.D20CHARACTER)
            {
                if (tag != null)
                    Module1.FreeTag(tag, 1);
                return "not a character file";
            }
            string system = Module1.TagAttribute(tag, RULE.GAME_SYSTEM);
            Module1.FreeTag(tag, 1);
            if (system != RulesSystem())
                return "the character is for the game system \"" + system + "\", not \"" + RulesSystem() + "\"";

            // level points to the level tag that is currently open, or is null outside one, so
            // field tags outside a level go to the character-wide list. The two flags mark whether
            // the tally or the campaign element is open.
            string error = null;
            CharLevel* level = null;
            bool inTally = false, inCampaign = false;
            List<SavedChoice> choices = new List<SavedChoice>();
            while (error == null && (tag = Module1.ParseTag(p)) != null)
            {
                string name = Module1.TagName(tag);
                string key = Module1.TagAttribute(tag, RULE.NAME), value = Module1.TagAttribute(tag, RULE.VALUE);
                int number;
                // An end tag clears the state its start tag set. For example, once the tally
                // closes, later rules-element tags are no longer read as tally entries.
                if (tag->is_end != 0)
                {
                    if (name == RULE.D20CHARACTER)
                    {
                        Module1.FreeTag(tag, 1);
                        break;
                    }
                    level = (name == RULE.LEVEL) ? null : level;
                    inTally &= name != RULE.RULES_ELEMENT_TALLY;
                    inCampaign &= name != RULE.CAMPAIGN;
                }
                else if (name == RULE.SCORE)
                {
                    // A score name that is not listed, or a value that is not a number, is
                    // skipped.
                    int i = Array.IndexOf(Module1.ScoreNames, key);
                    if (i >= 0 && int.TryParse(value, out number))
                        character->score[i] = number;
                }
                else if (name == RULE.LEVEL)
                {
                    // Levels are added in file order. The tag's number attribute is not read, so
                    // the level tags must appear in ascending order.
                    level = Module1.AddCharLevel(this, character);
                }
                else if (name == RULE.USEREDIT && level != null && int.TryParse(value, out number))
                    UserEditStatAdd(key, level, number, Module1.TagAttribute(tag, RULE.NOTE));
                else if (name == RULE.FIELD)
                    SetPerLevelString(key, level, value ?? "");
                else if (name == "textstring")
                    SetTextString(key, value ?? "");
                else if (name == RULE.RULES_ELEMENT && level != null && Module1.TagAttribute(tag, RULE.GRANTER_NAME) != null)
                {
                    // A rules element inside a level that carries a granter name is a choice pick.
                    // It is saved for replay, because its slot may not exist until Update has run.
                    SavedChoice c;
                    c.level = level->level_num;
                    c.name = Module1.TagAttribute(tag, RULE.GRANTER_NAME);
                    c.element = (IntPtr)FileElement(tag, RULE.INTERNAL_ID, ref error);
                    c.lose = (IntPtr)FileElement(tag, RULE.REPLACES, ref error);
                    choices.Add(c);
                }
                else if (name == RULE.RULES_ELEMENT_TALLY)
                    inTally = true;
                else if (name == RULE.RULES_ELEMENT && inTally)
                {
                    // A light load adds tally elements directly. A full load only checks that they
                    // exist, because it rebuilds the character through RemakeChoices.
                    RulesElement* elem = FileElement(tag, RULE.INTERNAL_ID, ref error);
                    if (light && elem != null && int.TryParse(Module1.TagAttribute(tag, RULE.LEVEL), out number))
                        Module1.AddTakenElement(character, elem, GetLevel((uint)number));
                }
                else if (name == RULE.GRANTS)
                {
                    // Grants go into the grab bag on both light and full loads.
                    RulesElement* elem = FileElement(tag, RULE.INTERNAL_ID, ref error);
                    if (elem != null)
                        AddGrabbagElement(elem);
                }
                else if (name == RULE.LOOT && !light)
                {
                    // A count or equip count that cannot be parsed becomes 0, because TryParse
                    // writes 0 when it fails.
                    CharLoot* item = null;
                    int count, equip;
                    int.TryParse(Module1.TagAttribute(tag, RULE.COUNT), out count);
                    int.TryParse(Module1.TagAttribute(tag, RULE.EQUIP_COUNT), out equip);
                    RulesElement* @base = FileElement(tag, RULE.INTERNAL_ID, ref error);
                    // A missing enchant attribute gives a null enchant and no error.
                    RulesElement* enchant = FileElement(tag, "enchant", ref error);
                    if (@base != null)
                        item = AddLoot(@base, enchant, count, equip);
                    double weight;
                    if (item != null)
                    {
                        // An unreadable weight is stored as -1. The silver flag is set only by
                        // "true", while the power card stays on unless the file says "false". So
                        // items without these attributes load as not silver and with their card
                        // shown.
                        item->weight = double.TryParse(Module1.TagAttribute(tag, RULE.WEIGHT), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out weight) ? weight : -1;
                        item->is_silver = (byte)(Module1.TagAttribute(tag, "silver") == "true" ? 1 : 0);
                        item->show_power_card = (byte)(Module1.TagAttribute(tag, "power-card") == "false" ? 0 : 1);
                        Module1.SetStringTableFromString(&item->augment_of, Module1.TagAttribute(tag, "augment-of"), table);
                    }
                }
                else if (name == RULE.CAMPAIGN)
                {
                    // The campaign's name comes from its name attribute. The restricted and
                    // houserule tags that follow are read only while the campaign element is open.
                    CampaignSetting.name = key;
                    inCampaign = true;
                }
                else if (inCampaign && (name == "restricted" || name == "houserule"))
                {
                    RulesElement* elem = FileElement(tag, RULE.INTERNAL_ID, ref error);
                    if (name == "restricted")
                        CampaignSetting.RestrictElement(elem);
                    else if (elem != null)
                        CampaignSetting.AddHouserule(elem);
                }
                // Every tag is freed after it is handled. The closing character tag is freed
                // before the break above.
                Module1.FreeTag(tag, 1);
            }
            // After the break at the closing character tag, tag is not null. Only running out of
            // input ends the loop with a null tag.
            if (error == null && tag == null)
                error = "the file ends before </" + RULE.D20CHARACTER + ">";
            // Picks are replayed only on a full load, and only if no error occurred.
            if (error == null && !light)
                RemakeChoices(choices);
            return error;
        }

        /// <summary>
        /// The choices are made again in the order the update offers them: each open choice takes
        /// the first unused saved pick of the same name at the same level, until none is left.
        /// </summary>
        private void RemakeChoices(List<SavedChoice> saved)
        {
            // Each pass runs Update, so that choices opened by earlier picks become visible. For
            // example, pass 1 fills the class choice, and pass 2 fills the class-feature choices
            // the update then offers. The loop stops when a pass makes no progress, when no picks
            // are left, or after 100 passes. Any saved picks still unmatched are dropped.
            bool progress = true;
            for (int pass = 0; progress && saved.Count > 0 && pass < 100; pass++)
            {
                progress = false;
                Update();
                for (D20Choice* c = character->choices; c != null; c = c->next)
                {
                    CharLevel* level = Module1.GetChoiceSlotLevel(c);
                    // Choices that are already filled, and choices that belong to no level, are
                    // left alone.
                    if (Module1.ResolveChosenElement(c) != null || level == null)
                        continue;
                    string name = Module1.GetStringTableValue(&c->name);
                    // Takes the first match in file order, so two choices with the same name at
                    // the same level receive their picks in the order they were saved.
                    int i = saved.FindIndex(s => s.level == level->level_num && s.name == name);
                    if (i < 0)
                        continue;
                    // The lost element is set before the chosen one.
                    if (saved[i].lose != IntPtr.Zero)
                        Module1.SetChoiceLostElement(c, (RulesElement*)saved[i].lose);
                    if (saved[i].element != IntPtr.Zero)
                        Module1.SetChoiceElement(c, (RulesElement*)saved[i].element);
                    saved.RemoveAt(i);
                    progress = true;
                }
            }
        }

        /// <summary>
        /// Writes the character to a .dnd4e file; false, with the reason in Error(), when the file
        /// cannot be written.
        /// </summary>
        public Boolean Save(string filename)
        {
            // With no character, the method returns false and leaves error_text unchanged.
            if (character == null)
                return false;
            try
            {
                // Overwrites the file, in UTF-8 without a byte-order mark.
                using (StreamWriter writer = new StreamWriter(filename, false, new UTF8Encoding(false)))
                {
                    // The handle lets the unmanaged _iobuf carry the managed writer. The finally
                    // block frees the handle even when writing throws. The catch below turns that
                    // exception into error_text.
                    GCHandle handle = GCHandle.Alloc(writer);
                    try
                    {
                        _iobuf file;
                        file.writer = GCHandle.ToIntPtr(handle);
                        WriteCharacter(&file);
                    }
                    finally
                    {
                        handle.Free();
                    }
                }
            }
            catch (Exception e)
            {
                error_text = "Cannot write " + filename + ": " + e.Message;
                return false;
            }
            error_text = "";
            return true;
        }

        /// <summary>
        /// The order matters to ReadCharacter: levels must come before the tally, and the level
        /// tags must be in ascending order, since the reader ignores their numbers.
        /// </summary>
        private void WriteCharacter(_iobuf* fp)
        {
            Func<string, string, string> attr = Module1.XmlAttr;
            Module1.WriteText(fp, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<" + RULE.D20CHARACTER + attr(RULE.GAME_SYSTEM, RulesSystem()) + ">\n");
            Module1.WriteText(fp, " <" + RULE.ABILITYSCORES + ">\n");
            // Writes each score's base value, not its total.
            for (uint i = 0; i < character->score_count; i++)
                Module1.WriteText(fp, "  <" + RULE.SCORE + attr(RULE.NAME, score_name(i)) + attr(RULE.VALUE, score_base(i).ToString()) + "/>\n");
            Module1.WriteText(fp, " </" + RULE.ABILITYSCORES + ">\n");
            for (CharLevel* level = character->levels; level != null; level = level->next)
            {
                Module1.WriteText(fp, " <" + RULE.LEVEL + attr(RULE.NUMBER, level->level_num.ToString()) + ">\n");
                // Only STATIC_INT rules on the hit die are written, which are the rules
                // UserEditStatAdd creates.
                for (InternalRule* rule = Module1.GetCharElementRules(level->hit_die)->rules; rule != null; rule = rule->next)
                {
                    if (rule->rule_type == RulestextOption.STATIC_INT)
                        Module1.WriteText(fp, "  <" + RULE.USEREDIT + attr(RULE.NAME, Module1.GetStringTableValue(&rule->name)) + attr(RULE.VALUE, Module1.GetStringTableValue(&rule->setTextValue)) + attr(RULE.NOTE, Module1.GetStringTableValue(&rule->comment)) + "/>\n");
                }
                for (CharString* s = level->strings; s != null; s = s->next)
                    Module1.WriteText(fp, "  <" + RULE.FIELD + attr(RULE.NAME, new string(s->key.text)) + attr(RULE.VALUE, new string(s->text)) + "/>\n");
                // Scans the whole choice list for every level. It writes only the choices that
                // belong to this level and that have a chosen element, a lost element, or both.
                for (D20Choice* c = character->choices; c != null; c = c->next)
                {
                    RulesElement* chosen = Module1.ResolveChosenElement(c);
                    RulesElement* lose = (c->lose == null) ? null : Module1.GetCharElementRules(c->lose);
                    if (Module1.GetChoiceSlotLevel(c) != level || (chosen == null && lose == null))
                        continue;
                    Module1.WriteText(fp, "  <" + RULE.RULES_ELEMENT + ((chosen == null) ? "" : Module1.ElementAttrs(chosen, RULE.INTERNAL_ID)) +
                        attr(RULE.GRANTER_NAME, Module1.GetStringTableValue(&c->name)) +
                        ((lose == null) ? "" : attr(RULE.REPLACES, Module1.GetStringTableValue(&lose->MR_ID))) + "/>\n");
                }
                Module1.WriteText(fp, " </" + RULE.LEVEL + ">\n");
            }
            Module1.WriteText(fp, " <" + RULE.RULES_ELEMENT_TALLY + ">\n");
            // Elements without an internal id are skipped. The level attribute is what a light
            // load passes to GetLevel.
            for (CharElement* e = character->elements; e != null; e = e->next)
            {
                RulesElement* rules = Module1.GetCharElementRules(e);
                if (rules != null && rules->MR_ID.text != null)
                    Module1.WriteText(fp, "  <" + RULE.RULES_ELEMENT + Module1.ElementAttrs(rules, RULE.INTERNAL_ID) + attr(RULE.LEVEL, rules->level.ToString()) + "/>\n");
            }
            Module1.WriteText(fp, " </" + RULE.RULES_ELEMENT_TALLY + ">\n");
            // Grants are the grab bag's DYNAMIC_IFACE rules. Each rule's name holds the element's
            // internal id.
            for (InternalRule* rule = Module1.GetCharElementRules(character->grabbag)->rules; rule != null; rule = rule->next)
            {
                if (rule->rule_type == RulestextOption.DYNAMIC_IFACE)
                    Module1.WriteText(fp, " <" + RULE.GRANTS + attr(RULE.TYPE, (rule->type == null) ? "" : new string(rule->type->name)) + attr(RULE.INTERNAL_ID, Module1.GetStringTableValue(&rule->name)) + "/>\n");
            }
            for (CharLoot* loot = character->loot; loot != null; loot = loot->next)
            {
                RulesElement* @base = Module1.GetCharElementRules(loot->base_elem);
                RulesElement* enchant = CharLootEnchant(loot);
                // The weight is written with the invariant culture, to match the invariant parse
                // in ReadCharacter.
                Module1.WriteText(fp, " <" + RULE.LOOT + Module1.ElementAttrs(@base, RULE.INTERNAL_ID) +
                    ((enchant == null) ? "" : attr("enchant", RulesElementID(enchant))) +
                    attr(RULE.COUNT, loot->count.ToString()) + attr(RULE.EQUIP_COUNT, loot->equip_count.ToString()) +
                    attr(RULE.WEIGHT, loot->weight.ToString(System.Globalization.CultureInfo.InvariantCulture)) +
                    attr("silver", (loot->is_silver != 0) ? "true" : "false") + attr("power-card", (loot->show_power_card != 0) ? "true" : "false") +
                    ((loot->augment_of.text == null) ? "" : attr("augment-of", Module1.GetStringTableValue(&loot->augment_of))) + "/>\n");
            }
            // Character-wide fields are written outside any level tag, so they load back into the
            // character-wide list.
            for (CharString* s = character->level_strings; s != null; s = s->next)
                Module1.WriteText(fp, " <" + RULE.FIELD + attr(RULE.NAME, new string(s->key.text)) + attr(RULE.VALUE, new string(s->text)) + "/>\n");
            for (CharString* s = character->text_strings; s != null; s = s->next)
                Module1.WriteText(fp, " <textstring" + attr(RULE.NAME, new string(s->key.text)) + attr(RULE.VALUE, new string(s->text)) + "/>\n");
            // The campaign is written only when a campaign is set, indented one space.
            if (CampaignSetting != null)
                CampaignSetting.ToXML(fp, character, table, 1);
            Module1.WriteText(fp, "</" + RULE.D20CHARACTER + ">\n");
        }
    }
}
