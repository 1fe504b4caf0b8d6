/*
 * Wraps a native, pointer-based character model and rules database in a managed API for a UI
 * shell. Both constructors clear the fields and call init, and most work is gated by HasRights,
 * which needs both acquired rights and a loaded database. UpdateInternal rebuilds the character:
 * it resets derived state, processes elements, sets score bases, walks the levels before the
 * displayed one in two option passes, and then tallies loot and refreshes selections. History
 * moves the displayed level and updates only when it changes, while Level and ActualLevel read
 * through LatestLevel. The other members are mostly thin accessors over RulesElement,
 * InternalRule, Prereq, D20StatAdd and CharLoot data, with string-table text copied into managed
 * strings.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace D20RulesEngine
{
    public unsafe partial class D20Workspace
    {
        //********** Beginning of public interface. **********

        // Weapon selection flags.

        public static UInt32 NONE         = 0;
        /// <summary>
        /// The flags are distinct bits (1, 2, 4), so they can be OR-ed together; for example
        /// PREFER_RANGE | UNARMED is 6. They are passed through DefaultPower to FindDefaultPower,
        /// and the PowerStats overload with no flags passes NONE.
        /// </summary>
        public static UInt32 PREFER_MELEE = 1;
        public static UInt32 PREFER_RANGE = 2;
        public static UInt32 UNARMED      = 4;

        // Load modes.

        public static UInt32 LOAD_NONE  = 0;
        /// <summary>
        /// Load passes LOAD_NONE to LoadInternal, and LoadLight passes LOAD_LIGHT.
        /// </summary>
        public static UInt32 LOAD_LIGHT = 1;

        // The last level before the displayed one, or the final level if no
        // level is displayed.
        public CharLevel* LatestLevel()
        {
            // The walk stops at the node whose next is current_level. With levels 1→2→3 and the
            // level-3 node current, it returns the level-2 node. With no current level, only the
            // last node has a null next, so the last node is returned. If the first node is
            // current, no node points to it, so the walk runs off the end and returns null. An
            // empty list also gives null.
            CharLevel* level = character->levels;
            while (level != (CharLevel*)0 && level->next != character->current_level)
                level = level->next;

            return level;
        }

        /// <summary>
        /// Returns false at once when HasRights fails, and also when element processing or any
        /// score base fails. In those cases the workspace's complete and legal fields keep the
        /// values from the previous update, because they are copied only at the end.
        /// </summary>
        private Boolean UpdateInternal(Boolean auto_opt)
        {
            bool already_updating;
            uint i;

            if (!HasRights())
                return false;

            // We optimistically say that all is complete and legal.
            character->complete = 1;
            character->legal = 1;
            // complete and legal start at 1, and the later steps can only clear them.
            // update_counter is rebuilt by the loop below.
            character->update_counter = 0;

            // Set all of the [from] stat bonuses to 0.  We compute them during
            // the update process.
            Module1.ResetStatBonuses(character);

            // already_updating also guards the two level loops further down. Here it stays true,
            // so this loop just counts the levels before current_level, or every level when none
            // is displayed. With three levels and the third one displayed, the counter ends at 2.
            already_updating = true;
            for (CharLevel* level = character->levels; already_updating && level != character->current_level; level = level->next)
            {
                character->update_counter++;
            }

            // These resets run before ProcessAllElements, so that element processing starts from
            // cleared level stats, elements, choice, loot and stat-cache state. The rules
            // database's taken marks are cleared as well.
            Module1.ResetLevelStats(character);
            Module1.ClearAllElements(character);
            Module1.MarkRulesDbElementsUntaken(db);
            Module1.ResetChoiceState(character);
            Module1.ResetLootState(character);
            Module1.ResetStatCache(character);

            if (!Module1.ProcessAllElements(this))
                return false;

            // Set the score bases.
            for (i = 0; i < character->score_count; i++)
            {
                // score_name and score are parallel arrays of score_count entries. The first base
                // that fails to set aborts the whole update.
                if (!Module1.SetScoreBase(character, table, character->score_name[i], character->score[i]))
                    return false;
            }

            // Score legality doesn't depend on levels or lists, so we can compute
            // that here.
            if (!Module1.HasQualifyingAbility(&character->scores))
                character->legal = 0;
            // The options engine is refreshed once before the passes and again after each pass, so
            // every pass works from current options.
            Module1.RefreshOptionsEngine(&character->options_engine, this);

            // There are two update passes in the options engine; 1 for unselecting
            // things and 0 for updating things.
            for (i = 0; i < 2; i++)
            {
                // Pass i == 1 passes true to UpdateElementAtLevel for the grabbag and hit-die
                // elements, and pass i == 0 passes false. Skill points always get false. The use
                // count is zeroed per pass so that counts from the two passes do not add up.
                character->all_use_count = 0;

                // The loop condition also tests already_updating. If the first pass broke out on a
                // failure, the second pass walks no levels, and the failure is carried through to
                // the return value.
                for (CharLevel* level = character->levels;
                    already_updating && level != character->current_level; level = level->next)
                {
                    int t;

                    // A non-empty InternalRule chain on a level's hit-die element is the chain
                    // that the UserEdit methods walk. Such a chain marks the whole character
                    // illegal and flags that rules element as a houserule. An empty chain resets
                    // the flag to 0, so deleting every edit clears it on the next update.
                    if (Module1.GetCharElementRules(level->hit_die)->rules != null)
                        character->legal = 0;

                    t = 0;
                    if (Module1.GetCharElementRules(level->hit_die)->rules != null)
                        t = 1;

                    Module1.GetCharElementRules(level->hit_die)->houserule = (sbyte)t;
                    // The grabbag element is updated only once per pass, at the first level and
                    // before that level's hit die.
                    if (level == character->levels)
                    {
                        already_updating = Module1.UpdateElementAtLevel(this, character->grabbag, level, i == 1);
                        if (!already_updating)
                            break;
                    }
                    already_updating = Module1.UpdateElementAtLevel(this, level->hit_die, level, i == 1);
                    if (!already_updating)
                        break;
                    already_updating = Module1.UpdateElementAtLevel(this, level->skill_points, level, false);
                    if (!already_updating)
                        break;
                }

                // With no_legality_check set, the update ends after the first pass. Options are
                // not resolved, loot and selections are skipped, and complete and legal are not
                // copied.
                if (character->no_legality_check != 0)
                    return already_updating;

                Module1.RefreshOptionsEngine(&character->options_engine, this);
                Module1.ResolveOptions(character, this);
            }

            // These actions establish what the gear is, not how it's used.
            if (already_updating)
                already_updating = TallyLoot() && Module1.ProcessLoot(this);
            if (already_updating)
                already_updating = UpdateSelections(auto_opt);

            // This is the only place in this method where the managed flags are copied from the
            // character.
            complete = character->complete != 0;
            legal = character->legal != 0;

            return already_updating;
        }

        /// <summary>
        /// Every field is set to a known value before init runs. complete and legal start as true
        /// until the first update copies them from the character.
        /// </summary>
        public D20Workspace(string system, PROGRESS prog_cb)
        {
            table = null;
            db = null;
            character = null;
            failed = false;
            CampaignSetting = null;
            complete = legal = true;
            UseAllContent = false;
            init(system, prog_cb);
        }

        /// <summary>
        /// Same as the two-argument constructor, but passes a null progress callback to init.
        /// </summary>
        public D20Workspace(string system)
        {
            table = null;
            db = null;
            character = null;
            failed = false;
            CampaignSetting = null;
            complete = legal = true;
            UseAllContent = false;
            init(system, null);
        }

        // Public methods.

        public static void Initialize()
        {
        }

        // This needs to be called, or the handle to the rules database will be
        // leaked.
        unsafe public void Delete()
        {
            // Resources are released in order: the campaign, then the character, then the rules
            // database, then the string table. The character is freed before the db it refers to,
            // and each step is taken only when its field is non-null.
            Module1.SetRights(rights);

            if (CampaignSetting != null)
                CampaignSetting.Dispose();
            CampaignSetting = null;

            if (character != null)
                Module1.FreeCharacter(this, character);
            if (db != null)
                Module1.FreeRulesDB(this, db);
            if (table != null)
                Module1.FreeStringTable(table);
        }

        public Boolean Failed()
        {
            return failed;
        }

        // True if this workspace can tell whether this user has rights; all
        // that's required in that case is calling InitDatabase.  Otherwise,
        // the frontend must ask whether this user has rights, then call
        // AcquireRights, and possibly call InitDatabase.
        public Boolean RightsNeeded()
        {
            // The result is false here, so the frontend takes the path of asking for rights and
            // calling AcquireRights.
            return false;
        }

        public Boolean AcquireRights(string username, string password)
        {
            // The result is stored so that HasRights and RightsAcquired report it later.
            rights = Module1.AuthenticateUser(username, password);
            return rights;
        }

        public void ReleaseRights()
        {
            // The current rights are handed to SetRights before the field is replaced by the
            // default grant.
            Module1.SetRights(rights);
            rights = Module1.DefaultRightsGranted();
        }

        public Boolean RightsAcquired()
        {
            return rights;
        }

        public Boolean HasRights()
        {
            // Both parts are needed, so acquired rights alone do not allow History or an update
            // until the database is loaded.
            return (rights && db_loaded) ? true : false;
        }

        public Boolean InitDatabase()
        {
            return InitDatabase(null);
        }

        public String RulesSystem()
        {
            // Copies the native null-terminated rules_system text into a new managed string.
            return new String(rules_system);
        }

        // Get a character level by its 1-based number.
        public CharLevel* GetLevel(uint level_num)
        {
            CharLevel* brief;

            // The number is 1-based. For level_num 3, the loop moves two steps from the head. A
            // number past the end of the list runs onto a null node and returns null.
            if (level_num < 1)
                return null;

            for (brief = character->levels;
                brief != null && level_num > 1;
                brief = brief->next)
            {
                level_num--;
            }

            return brief;
        }

        // Get count of scores.
        public uint num_scores()
        {
            return character->score_count;
        }

        // Get score by index.
        public string score_name(uint index)
        {
            char* n;

            // With a null pointer, new String(char*) yields an empty string, so an out-of-range
            // index returns "" rather than throwing.
            if (index >= character->score_count)
                n = null; // null char
            else
                n = (char*)character->score_name[index];
            return new String(n);
        }

        public uint score_base(uint index)
        {
            int n;

            // An out-of-range index returns 0. A stored negative score wraps to a large value when
            // cast to uint.
            if (index >= character->score_count)
                n = 0;
            else
                n = character->score[index];
            return (uint)n;
        }

        public int score_mod(uint index)
        {
            // The modifier comes from score_value, not from score_base, so it reflects the score
            // after the update rather than the base the user entered.
            return (int)Module1.AbilityModifier((int)score_value(index));
        }

        // Set a score by index to value.
        public void set_score(uint index, uint value)
        {
            // The getters range-check index, but this setter does not, so callers must keep index
            // below num_scores(). The new value takes effect on the next update, when score bases
            // are set.
            character->score[index] = (int)value;
        }

        // Are the scores legal?
        public Boolean legal_scores()
        {
            return Module1.HasQualifyingAbility(&character->scores);
        }

        public int AbilityMod(int value)
        {
            return Module1.AbilityModifier(value);
        }

        public int score_pointvalue()
        {
            return Module1.ComputeAbilityTotal(&character->scores);
        }

        public Boolean blank_scores()
        {
            return Module1.HasZeroAbility(&character->scores);
        }

        // Get the character level of the 'latest' level if it exists.
        // ASSUMES character != null.
        public uint Level()
        {
            CharLevel* l_level;

            // Returns the level_num of the level just before the displayed one, or of the final
            // level when none is displayed. When no such level exists, the result is 0.
            l_level = LatestLevel();

            if (l_level != null)
                return (uint)l_level->level_num;
            else
                return 0;
        }

        public uint ActualLevel()
        {
            uint l, t;

            // Saves the displayed level, shows every level to read the final level number, and
            // then restores. Each History call can trigger a full Update when the level changes.
            // When l is 0, History(0) leaves current_level null instead of restoring a first-level
            // view.
            l = Level();
            History(-1);
            t = Level();
            History((int)l);

            return t;
        }

        public Boolean History(int level)
        {
            CharLevel* old_cached;
            CharLevel* brief;

            // A workspace with no character reports success without doing anything.
            if (character == null)
                return true;

            old_cached = character->current_level;

            if (!HasRights())
                return false;

            // current_level is cleared before the walk. A walk that runs past the end therefore
            // returns false with no level displayed and without an Update.
            character->current_level = null;

            // The level argument counts steps from the head. History(2) on levels 1→2→3 makes the
            // third node current, so LatestLevel and Level report level 2. Zero or any negative
            // value leaves current_level null, which means every level is shown.
            if (level >= 1)
            {
                brief = character->levels;
                if (level == 0)
                    return false;
                while (level-- > 0)
                {
                    brief = brief->next;
                    if (brief == null)
                        return false; // Couldn't find that level.
                }
                character->current_level = brief;
            }

            // Don't recompute if we don't need to
            if (old_cached == character->current_level)
                return true;

            // Update runs only when the displayed level actually changed, and its result becomes
            // the result of History.
            return Update();
        }

        public CharElement* RulesToCharElement(RulesElement* elem)
        {

            // This is a linear scan that returns the first character element whose rules element
            // is elem, or null if none matches.
            CharElement* chel = character->elements;
            for (; chel != null; chel = chel->next)
            {
                if (Module1.GetCharElementRules(chel) == elem)
                    return chel;
            }

            return null;
        }

        // Follow the chain to its parent.
        public CharElement* CharElementParent(CharElement* ch_elem)
        {
            return ch_elem->parent;
        }

        public M_D20Choice CharElementChoice(CharElement* ch_elem)
        {
            // Each call wraps the native choice in a new M_D20Choice.
            if (ch_elem->choice == null)
            {
                return null;
            }
            else
            {
                return new M_D20Choice(ch_elem->choice);
            }
        }

        public Boolean IsCharElementChoice(CharElement* ch_elem)
        {
            return ch_elem->choice != null;
        }

        public String RulesElementName(RulesElement* elem)
        {
            return new String(Module1.GetStringTableText(&elem->name));
        }

        // ASSUMES elem EXISTS.
        public String RulesElementName(CharElement* elem)
        {
            // A character element with no rules element yields "" instead of dereferencing null.
            if (Module1.GetCharElementRules(elem) == null)
                return "";
            else
                return new String(Module1.GetStringTableText(&Module1.GetCharElementRules(elem)->name));
        }

        public uint RulesElementIndex(RulesElement* elem)
        {
            return elem->table_index;
        }

        // Passing null for prev means to start with the first.
        public CharElement* IterateCharElements(CharElement* prev, D20Type* type)
        {
            // To walk the list, pass null first, then each result back in, until null comes back.
            // With a type, elements that have no rules element or a different type are skipped.
            // For the power type, hidden powers are skipped too. With a null type, every element
            // is returned.
            if (prev == null)
                prev = character->elements;
            else
                prev = prev->next;
            if (type != null)
                while (prev != null && (Module1.GetCharElementRules(prev) == null ||
                    Module1.GetCharElementRules(prev)->type != type ||
                    type == db->type_power && Module1.IsHiddenPower(Module1.GetCharElementRules(prev))))
                    prev = prev->next;
            return prev;
        }

        public Boolean CharElementLegal(CharElement* chelem)
        {
            return chelem->correct != 0;
        }

        // ASSUMES chelem EXISTS
        public Boolean IsSpellbook(CharElement* chelem)
        {
            return Module1.IsSpellbookElement(chelem);
        }

        // True if the given rules element is selected on the character, false
        // otherwise.
        public Boolean HasRulesElement(RulesElement* elem)
        {
            // A null level is passed, so the check is not tied to a particular level.
            return Module1.CanTakeElementAtLevel(character, elem, null);
        }

        public Boolean RulesElementCustom(RulesElement* elem)
        {
            return elem->custom != 0;
        }

        public Boolean RulesElementHouserule(RulesElement* elem)
        {
            return elem->houserule != 0;
        }

        public RulesElement* RulesElementNext(RulesElement* prev)
        {
            // A null prev yields null, so a walk can simply stop when null comes back.
            return (prev != null) ? prev->next : null;
        }

        // True if elem depends on prereq.
        public Boolean IsPrereq(RulesElement* elem, RulesElement* prereq)
        {
            return Module1.ElementDependsOn(this, elem, prereq);
        }

        public String RulesElementCategory(RulesElement* elem)
        {
            return new String(Module1.GetStringTableText(&elem->category));
        }

        // Straight access to specific rule data, first the count.
        public int RulesElementSpecificCount(RulesElement* elem)
        {
            return elem->specific_count;
        }

        public String RulesElementSpecificField(RulesElement* elem, int count)
        {
            char* f;

            // A negative or too-large index gives a null pointer, which new String turns into "".
            if (count < 0 || count >= elem->specific_count)
                f = null;
            else
                f = Module1.GetStringTableText(&elem->specific_fields[count]);

            return new String(f);
        }

        public String RulesElementSpecificValue(RulesElement* elem, int count)
        {
            char* v;

            if (count < 0 || count >= elem->specific_count)
                v = null;
            else
                v = Module1.GetStringTableText(&elem->specific_values[count]);

            return new String(v);
        }

        // Get the count of augmented-power versions to be used.
        public uint PowerAugmentCount(RulesElement* power)
        {
            // Counts the comma-separated entries of the _AugmentVersions field. "a,b,c" gives 3,
            // and a missing or empty field gives 0. Split keeps empty entries, so "a,,b" still
            // counts 3.
            string sValue = null; char[] delim = null;
            sValue = RulesElementField(power, "_AugmentVersions");

            return (String.IsNullOrEmpty(sValue) ? 0 : (uint)(sValue.Split(delim = new char[] { ',' }).Length));
        }

        // Get 0-indexed version of power.
        public RulesElement* AugmentPowerVersion(RulesElement* power, uint version)
        {
            // version is 0-based. With "x,y", version 1 looks up "y", and version 2 returns null.
            // Entries are not trimmed, and each one is looked up by FindRulesElement with no type
            // restriction.
            string sValue = null; char[] delim = null;
            string[] values = null;

            sValue = RulesElementField(power, "_AugmentVersions");

            if (String.IsNullOrEmpty(sValue))
                return null;

            values = sValue.Split(delim = new char[] { ',' });
            if (version >= values.Length)
                return null;

            return FindRulesElement(values[version], null);
        }

        // Get 0-indexed version of power.
        public RulesElement* CharAugmentPowerVersion(RulesElement* power, uint version)
        {
            // Returns exactly what AugmentPowerVersion returns for the same arguments.
            return AugmentPowerVersion(power, version);
        }

        // Exposing rules element type information.
        public D20Type* RulesElement_type(RulesElement* elem)
        {
            return elem->type;
        }

        // Facility for special casing basic attacks.
        public Boolean IsBasicAttack(RulesElement* elem)
        {
            // A null element, or one whose type is not the power type, is never treated as a basic
            // attack.
            if (elem == null || elem->type != db->type_power)
                return false;

            return Module1.IsBasicAttackPower(this, elem);
        }

        // True if this is a paragon path.
        public Boolean IsParagon(RulesElement* elem)
        {
            return Module1.IsParagonPath(db, elem);
        }

        // True if this is an epic destiny.
        public Boolean IsEpic(RulesElement* elem)
        {
            return Module1.IsEpicDestiny(db, elem);
        }

        // ID and Short Description for rules elements.
        public String RulesElementID(RulesElement* elem)
        {
            return new String(Module1.GetStringTableText(&elem->MR_ID));
        }

        public String RulesElementFMPID(CharElement* elem)
        {
            return RulesElementFMPID(Module1.GetCharElementRules(elem));
        }


        public String RulesElementShortDesc(RulesElement* elem)
        {
            return new String(Module1.GetStringTableText(&elem->short_description));
        }

        public String RulesElementPrereqs(RulesElement* elem)
        {
            return new String(Module1.GetStringTableText(&elem->prerequisites));
        }

        public String RulesElementIntPrereqs(RulesElement* elem)
        {
            return new String(Module1.GetStringTableText(&elem->prereq_text));
        }

        public String RulesElementDescription(RulesElement* elem)
        {
            // Unlike the other text accessors, the description is expanded by ExpandDescription
            // rather than copied raw.
            return Module1.ExpandDescription(this, Module1.GetStringTableText(&elem->description));
        }

        // Access to internal semantics.
        public Prereq* RulesElement_internal_prereqs(RulesElement* elem)
        {
            return elem->internal_prereqs;
        }

        public InternalRule* RulesElement_rules(RulesElement* elem)
        {
            return elem->rules;
        }

        public InternalRule* InternalRule_next(InternalRule* rule)
        {
            return rule->next;
        }

        public RulestextOption InternalRule_rule_type(InternalRule* rule)
        {
            return rule->rule_type;
        }

        public Boolean InternalRuleIsModifyPrev(InternalRule* rule)
        {
            // A MaxLevelModify rule counts as modifying the previous rule only when it has neither
            // a name nor an argument.
            if (rule->rule_type == RulestextOption.MaxLevelModify &&
                Module1.GetStringTableText(&rule->name) == null &&
                Module1.GetStringTableText(&rule->arg) == null)
                return true;

            return false;
        }

        public String InternalRuleGetField(InternalRule* rule)
        {
            char* c;

            // A missing field gives null here, whereas InternalRule_name gives "", so callers can
            // tell an absent field from an empty one.
            c = Module1.GetStringTableText(&rule->setTextField);
            if (c == null)
                return null;
            else
                return new String(c);
        }

        public String InternalRuleGetValue(InternalRule* rule)
        {
            char* c;

            c = Module1.GetStringTableText(&rule->setTextValue);
            if (c == null)
                return null;
            else
                return new String(c);
        }

        // Internal rule accessors.
        public String InternalRule_name(InternalRule* rule)
        {
            return new String(Module1.GetStringTableText(&rule->name));
        }


        // Internal rule accessors.
        public D20Type* InternalRule_type(InternalRule* rule)
        {
            return rule->type;
        }

        public Boolean InternalRuleIsRetrain(InternalRule* rule)
        {
            return rule->retrain != 0;
        }

        public int InternalRuleAtLevelMin(InternalRule* rule)
        {
            return rule->atlevel_min;
        }

        public int InternalRuleAtLevelMax(InternalRule* rule)
        {
            return rule->atlevel_max;
        }

        public String InternalRule_default(InternalRule* rule)
        {
            // A missing default gives null rather than an empty string, and InternalRuleRequires
            // works the same way.
            return (Module1.GetStringTableText(&rule->indefaults) != null) ? new String(Module1.GetStringTableText(&rule->indefaults)) : null;
        }

        public String InternalRuleRequires(InternalRule* rule)
        {
            return (Module1.GetStringTableText(&rule->requires) != null) ? new String(Module1.GetStringTableText(&rule->requires)) : null;
        }

        public String InternalRulePowerswap(InternalRule* rule)
        {
            // Returns text only for PowerSwap rules that have a new power name. Every other rule
            // type gives null.
            return (rule->rule_type == RulestextOption.PowerSwap && Module1.GetStringTableText(&rule->new_power_name) != null) ? new String(Module1.GetStringTableText(&rule->new_power_name)) : null;
        }

        // Complex prereqs are exported for the UI shell, which computes the
        // prereq text from them.
        public Prereq* Prereq_left(Prereq* pre)
        {
            return pre->left;
        }

        public Prereq* Prereq_right(Prereq* pre)
        {
            return pre->right;
        }

        public RulesElement* Prereq_element(Prereq* pre)
        {
            return pre->element;
        }

        public uint Prereq_levelMin(Prereq* pre)
        {
            return pre->levelMin;
        }

        // Character statistics.
        public int StockStatHalfLevel()
        {
            // Each stock stat reads one named character stat through GetCharStat, so these
            // accessors differ only in the name they pass.
            return GetCharStat("HALF-LEVEL");
        }

        public int StockStatWeight()
        {
            return GetCharStat("Weight");
        }

        public int StockStatSTR()
        {
            return GetCharStat("Strength");
        }

        public int StockStatXPNeeded()
        {
            return GetCharStat("XP Needed");
        }

        public int StockStatArmorPenalty()
        {
            return GetCharStat("Armor Penalty");
        }

        public int StockStatBaseActionPoints()
        {
            return GetCharStat("_BaseActionPoints");
        }

        public int StockStatStrLoadAdjust()
        {
            return GetCharStat("StrLoadAdjust");
        }

        public int GetCharStat(StringTableStr* name)
        {
            // Returns 0 when the name has no text or its table entry has no stat. Otherwise the
            // value is computed with null level and context arguments.
            if (Module1.GetStringTableText(name) == null)
                return 0;

            D20Stat* sname = Module1.GetStringTableEntry(name)->stat_name;
            return (sname == null) ? 0 : Module1.ComputeStatValue(this, null, sname, null);
        }

        // True if this applies to the current character.
        public Boolean StatAddApplies(D20StatAdd* add)
        {
            // Tested with a null level, so the check applies to the character as a whole.
            return Module1.StatAddAppliesAtLevel(this, null, add);
        }

        // Who does this coordinate with?
        public CharElement* StatAddSource(D20StatAdd* add)
        {
            return add->element;
        }

        public String StatAddType(D20StatAdd* add)
        {
            return new String(Module1.GetStringTableText(&add->type));
        }

        public String StatAddCondition(D20StatAdd* add)
        {
            return new String(Module1.GetStringTableText(&add->condition));
        }

        public int StatAddValue(D20StatAdd* add)
        {
            return add->addend;
        }

        public int StatAddComputeValue(D20StatAdd* add)
        {
            // StatAddValue returns the raw addend, whereas this computes the effective value,
            // which can differ when the addend is linked to another stat or to an ability
            // modifier.
            return Module1.ComputeStatAddValue(this, null, add, null);
        }

        // If this addend references another modifier on the character by type,
        // this is it.  Otherwise, it's int addend.
        public D20Stat* StatAddLinked(D20StatAdd* add)
        {
            return add->derived_stat;
        }

        public Boolean StatAddAbilMod(D20StatAdd* add)
        {
            return add->addend_is_abilmod != 0;
        }

        public Boolean Update()
        {
            // Update and AutoUpdate differ only in the flag passed to DoUpdate.
            return DoUpdate(false);
        }

        public Boolean AutoUpdate()
        {
            return DoUpdate(true);
        }

        // Completely optional methods for people who want an extended bit of
        // choices handling.

        // Get the next automatically made choice.
        public M_D20Choice M_NextAutoChoice()
        {
            // Starts from the beginning of the choices (null prev) with false as the second
            // argument, and wraps the result.
            D20Choice *unm_choice = NextAutoChoice(null, false);
            return (unm_choice == null) ? null : new M_D20Choice(unm_choice);
        }

        // Passing null for prev means to start with the first.
        public M_D20Choice IterateCharChoices(M_D20Choice prev, D20Type* type)
        {
            // These managed iterators unwrap prev to its native choice and wrap each result in a
            // new M_D20Choice. A null result ends the walk.
            D20Choice* choice = IterateCharChoices((prev == null) ? null : prev.wrapped,
                type);
            return (choice == null) ? null : new M_D20Choice(choice);
        }

        // Passing null for prev means to start with the first.
        public M_D20Choice IterateReplaceChoices(M_D20Choice prev)
        {
            D20Choice* choice = IterateReplaceChoices((prev == null) ? null : prev.wrapped);
            return (choice == null) ? null : new M_D20Choice(choice);
        }

        public M_D20Choice IterateExistingChoices(M_D20Choice prev)
        {
            D20Choice* choice = IterateExistingChoices((prev == null) ? null : prev.wrapped);
            return (choice == null) ? null : new M_D20Choice(choice);
        }
        // Passing null for prev means to start with the first.
        public D20Choice* IterateExistingChoices(D20Choice* prev)
        {
            // Only choices that are active and have been made are returned. Inactive or unchosen
            // ones are skipped.
            if (prev == null)
                prev = character->choices;
            else
                prev = prev->next;
            while (prev != null &&
                    (Module1.IsChoiceActive(prev, this) == false || prev->chosen == 0))
                prev = prev->next;
            return prev;
        }

        // Passing null for prev means to start with the first.
        public M_D20Choice IterateNeededChoices(M_D20Choice prev, D20Type* type, Boolean illegal)
        {
            D20Choice* choice = IterateNeededChoices((prev == null) ? null : prev.wrapped,
                    type, illegal);
            return (choice == null) ? null : new M_D20Choice(choice);
        }

        // Passing null for prev means to start with the first.
        public D20Choice* IterateNeededChoices(D20Choice* prev, D20Type* type, Boolean illegal)
        {
            // Forwards to the four-argument overload with false as the final argument.
            return IterateNeededChoices(prev, type, illegal, false);
        }

        public Boolean ShouldChooseDeity()
        {
            // Classes are checked first, then hybrid classes. The first loop leaves chitem null
            // when it runs out, so the second loop starts again from the head.
            CharElement* chitem = null;
            while ((chitem = IterateCharElements(chitem, StockTypeClass())) != null)
            {
                if (Module1.IsClassFeatureChoice(this, Module1.GetCharElementRules(chitem)))
                    return true;
            }

            while ((chitem = IterateCharElements(chitem, StockTypeHybridClass())) != null)
            {
                if (Module1.IsClassFeatureChoice(this, Module1.GetCharElementRules(chitem)))
                    return true;
            }

            return false;
        }

        public Boolean IsBaseItem(RulesElement* @base)
        {
            // Only the weapon and armor types count as base items.
            return @base->type == db->type_weapon || @base->type == db->type_armor;
        }

        public Boolean IsLoot(RulesElement* elem)
        {
            return Module1.IsTrackedDType(this, elem);
        }

        public Boolean IsImplement(RulesElement* item)
        {
            return Module1.FindImplement(this, item) != null;

        }

        public Boolean IsImplement(CharLoot* item)
        {
            return IsImplement(Module1.GetCharElementRules(item->base_elem));
        }



        // Passing null for prev means to start with the first.
        public CharLoot* IterateCharLoot(CharLoot* prev)
        {

            // Walks the cloot_tmp list, not character->loot.
            if (prev == null)
                return character->cloot_tmp;
            else
                return prev->next;
        }

        public CharLoot* FindLoot(CharLootID lootID)
        {
            return Module1.FindLootInList(this, lootID, character->cloot_tmp);
        }

        public CharLoot* FindLoot(RulesElement* base_elem, RulesElement* enchant_elem)
        {
            CharLoot* loot;

            // Returns the first entry in cloot_tmp whose base and enchant rules elements both
            // equal the arguments.
            for (loot = character->cloot_tmp; loot != null; loot = loot->next)
            {
                if (Module1.GetCharElementRules(loot->base_elem) == base_elem && Module1.GetCharElementRules(loot->enchant_elem) == enchant_elem)
                    return loot;
            }

            return null;
        }

        // Searches the current loot first, then the character's other loot list.
        public CharLoot* FindWeapon(CharLootID lootID)
        {
            // The lookup tries cloot_tmp first and then character->loot, so an entry in cloot_tmp
            // wins when both lists hold the ID.
            CharLoot* loot = Module1.FindLootInList(this, lootID, character->cloot_tmp);
            if (loot == null)
                loot = Module1.FindLootInList(this, lootID, character->loot);
            return loot;
        }

        // Returns the base element of the loot.
        public RulesElement* CharLootBase(CharLoot* loot)
        {
            return Module1.GetCharElementRules(loot->base_elem);
        }

        // Resolve the name of the base element with the enchant element.
        public String CharLootName(RulesElement* @base, RulesElement* enchant)
        {
            return Module1.GetLootNameOrDefault(this, @base, enchant);
        }

        public String CharLootName(CharLoot* loot)
        {
            return Module1.GetLootName(this, loot);
        }

        // A negative weight means the computed weight is used.
        public void SetCharLootWeight(CharLoot* loot, double newWeight)
        {
            // Zero or a negative weight is stored as -1, which CharLootWeight reads as "compute
            // from the base and enchant". For example, setting 0 makes later reads return the
            // computed weight.
            if (newWeight <= 0)
                newWeight = -1;

            loot->weight = newWeight;
            // Each loot setter calls UpdateLootRecord right after changing the field.
            Module1.UpdateLootRecord(this, loot);
        }

        public void SetCharLootSilver(CharLoot* loot, Boolean silver)
        {
            loot->is_silver = (byte)(silver ? 1 : 0);
            Module1.UpdateLootRecord(this, loot);
        }

        public Boolean CharLootSilver(CharLoot* loot)
        {
            return loot->is_silver != 0;
        }

        public Boolean CharLootShowPowerCard(CharLoot* loot)
        {
            return loot->show_power_card != 0;
        }

        public void SetCharLootShowPowerCard(CharLoot* loot, Boolean show)
        {
            loot->show_power_card = (byte)(show ? 1 : 0);
            Module1.UpdateLootRecord(this, loot);
        }

        // The count and equip_count of the loot.
        public int CharLootCount(CharLoot* loot)
        {
            return loot->count;
        }

        public int CharLootEquip(CharLoot* loot)
        {
            return loot->equip_count;
        }

        public double CharLootWeight(CharLoot* loot)
        {
            // Any stored weight of 0 or more is returned as is. A negative weight falls back to
            // LootWeight of the base and enchant elements.
            return (loot->weight >= 0) ?
                     loot->weight :
                     LootWeight(CharLootBase(loot), CharLootEnchant(loot));
        }

        public CharLoot* CharLootAugment(CharLoot* loot)
        {
            // augment_of holds an ID in XML form. It is parsed with CharLootID.FromXML and then
            // looked up in cloot_tmp, and null is returned when the text is absent or parses to
            // null.
            if (Module1.GetStringTableText(&loot->augment_of) == null)
            {
                return null;
            }
            else
            {
                CharLootID t = CharLootID.FromXML(new String(Module1.GetStringTableText(&loot->augment_of)));
                return (t == null) ? null : FindLoot(t);
            }
        }

        public String CharLootSlot(CharLoot* loot)
        {
            return Module1.GetLootSlot(this, loot);
        }

        public String CharLootNote(CharLoot* loot)
        {
            // For a custom base element, the note is its description, or "" when there is none.
            // For any other loot, the note is the text string stored under the key from
            // GetLootNoteKey.
            RulesElement* relem = (loot != null && loot->base_elem != null) ? Module1.GetCharElementRules(loot->base_elem) : null;

            if (relem != null && relem->custom != 0)
            {
                if (Module1.GetStringTableText(&relem->description) == null)
                    return "";
                else
                    return new String(Module1.GetStringTableText(&relem->description));
            }
            else
            {
                string textValueString = Module1.GetLootNoteKey(this, loot);

                return GetTextString(textValueString);
            }
        }

        public Boolean CharLootHouserule(CharLoot* loot)
        {
            return loot->base_houserule != 0;
        }

        public Boolean CharLootHouseruleEquipped(CharLoot* loot)
        {
            return loot->houserule_equipped != 0;
        }

        // Look at the body_slot output and if its nonempty, it's equippable.
        public Boolean CanEquipLoot(CharLoot* loot)
        {
            // Loot is equippable only when its item slot text is non-empty.
            return !string.IsNullOrEmpty(CharLootItemSlot(loot));
        }

        public CharLoot* CustomLoot(StringTableStr* custom_name, StringTableStr* url, int count, int equip_count)
        {
            // A null name, or one whose first UTF-16 unit is the terminator, is rejected.
            if (Module1.GetStringTableText(custom_name) == null || *(ushort*)Module1.GetStringTableText(custom_name) == 0)
                return null;

            CharLoot* loot;
            RulesElement* magic = null;

            for (loot = character->cloot_tmp; loot != null; loot = loot->next)
            {
                // The name compare ignores case, so an existing custom base named "Sword" is
                // reused for "sword" instead of a second element being created.
                if (Module1._wcsicmp(Module1.GetStringTableText(&Module1.GetCharElementRules(loot->base_elem)->name), Module1.GetStringTableText(custom_name)) == 0)
                {
                    magic = Module1.GetCharElementRules(loot->base_elem);
                    break;
                }
            }

            // When no match is found, a new magic-item custom element is created with the given
            // name and url. If creation fails, the result is null.
            if (magic == null)
                magic = Module1.CreateCustomElement(this, Module1.GetStringTableText(custom_name),
                                              db->type_magicitem, null, Module1.GetStringTableText(url));
            if (magic == null)
                return null;
            return AddLoot(magic, null, count, equip_count);
        }

        public CharLoot* CustomRitual(StringTableStr* custom_name, StringTableStr* url)
        {
            if (Module1.GetStringTableText(custom_name) == null || *(ushort*)Module1.GetStringTableText(custom_name) == 0)
                return null;

            // Unlike CustomLoot, no existing element is reused. Each call creates a new ritual
            // element, which is added as one item with none equipped.
            RulesElement* ritual =
                Module1.CreateCustomElement(this, Module1.GetStringTableText(custom_name), db->type_ritual, null, Module1.GetStringTableText(url));
            return (ritual == null) ? null : AddLoot(ritual, null, 1, 0);
        }

        public void AutoEquip(Boolean pay)
        {
            // The _INTERNAL_MainHandWeapon text is read before EquipStartingWeapons runs and
            // written back afterward when it was non-empty, so an earlier main-hand choice
            // survives auto-equipping. An empty value leaves whatever the equipping set.
            string mainhand = null;
            Module1.ApplyPendingLoot(this, pay);

            // Give any needed loot to the character.
            Module1.AddOrPayForLoot(this, pay, FindRulesElement("Adventurer's Kit", db->type_gear), null, 1);

            mainhand = GetTextString("_INTERNAL_MainHandWeapon");

            Module1.EquipStartingWeapons(this, pay);

            if (!string.IsNullOrEmpty(mainhand))
            {
                SetTextString("_INTERNAL_MainHandWeapon", mainhand);
            }
        }

        public Boolean IsStaff(CharLoot* loot)
        {
            RulesElement* windex = Module1.GetCharElementRules(loot->base_elem);
            return IsStaff(windex);
        }



        public D20PowerStats PowerStats(CharLoot* weapon, RulesElement* power)
        {
            // Uses the NONE weapon flags.
            return PowerStats(weapon, power, NONE);
        }

        public CharLoot* DefaultWeapon(RulesElement* power)
        {
            return Module1.FindDefaultWeapon(this, power);
        }

        public RulesElement* DefaultPower(CharLoot* weapon)
        {
            return DefaultPower(weapon, NONE);
        }

        public RulesElement* DefaultPower(CharLoot* weapon, UInt32 flags)
        {
            return Module1.FindDefaultPower(this, weapon, flags);
        }

        // Get Pet Ability score.
        public uint BeastAbilityScore(uint index)
        {
            return Module1.ComputeBeastAbilityScore(this, index);
        }

        // Does the character have a pet?
        public Boolean HasBeast()
        {
            return Module1.HasCharacterElements(this);
        }

        // Get the attack bonus from the pet.
        public uint BeastAttackBonus()
        {
            return Module1.ComputeBeastAttackBonus(this);
        }

        // Get the hit points of the pet.
        public uint BeastHitPoints()
        {
            return Module1.ComputeBeastHitPoints(this);
        }

        // Get healing surges of the pet.
        public uint BeastHealingSurges()
        {
            return Module1.ComputeBeastHealingSurges(this);
        }

        public Boolean UserEditDropRulesElement(RulesElement* element, string comment)
        {
            Boolean ok = false;
            return ok;
        }

        // Number of user edits.
        public uint UserEditCount()
        {
            // Counts the InternalRule entries on the hit-die element of the latest level. A null
            // level gives 0.
            return UserEditCount(LatestLevel());
        }

        public uint UserEditCount(CharLevel* level)
        {
            InternalRule* ops;
            uint i = 0;

            if (level == null)
                return 0;

            for (ops = Module1.GetCharElementRules(level->hit_die)->rules; ops != null; ops = ops->next)
                i++;

            return i;
        }

        public String GetUserEditComment(uint count)
        {
            return GetUserEditComment(LatestLevel(), count);
        }

        public String GetUserEditComment(CharLevel* level, uint count)
        {
            InternalRule* ops;

            if (level == null)
                return "";

            // count is a 0-based index into the chain. On a chain of two rules, count 2 walks to
            // null and returns "".
            for (ops = Module1.GetCharElementRules(level->hit_die)->rules; count > 0; ops = ops->next)
            {
                if (ops == null)
                    return "";
                count--;
            }

            if (ops == null)
                return "";

            return new String(Module1.GetStringTableText(&ops->comment));
        }

        // Get rid of user edit number count.
        public Boolean DeleteUserEdit(uint count)
        {
            return DeleteUserEdit(LatestLevel(), count);
        }

        public Boolean DeleteUserEdit(CharLevel* level, uint count)
        {
            // Unlinks the count-th rule (0-based) and frees it. For A→B→C and count 1, prev ends
            // at A, B is unlinked so that A→C, and then B is freed. With count 0, prev stays null
            // and the head pointer moves instead. Legality and the houserule flag change only on
            // the next update.
            InternalRule* ops, prev = null;

            if (level == null)
                return false;

            for (ops = Module1.GetCharElementRules(level->hit_die)->rules; count > 0; ops = ops->next)
            {
                if (ops == null)
                    return false;

                count--;
                prev = ops;
            }

            if (ops == null)
                return false;

            if (prev == null)
                Module1.GetCharElementRules(level->hit_die)->rules = ops->next;
            else
                prev->next = ops->next;

            Module1.FreeInternalRule(ops);

            return true;
        }

        public Boolean IsStatUserEdit(CharLevel* level, uint count)
        {
            InternalRule* ops;

            if (level == null)
                return false;

            for (ops = Module1.GetCharElementRules(level->hit_die)->rules; count > 0; ops = ops->next)
            {
                if (ops == null)
                    return false;

                count--;
            }

            if (ops == null)
                return false;

            // Only STATIC_INT rules count as stat edits. GetStatUserEdit reads the same kind of
            // rule.
            return ops->rule_type == RulestextOption.STATIC_INT;
        }

        public Boolean GetStatUserEdit(CharLevel* level, uint count, ref string amount, ref string name)
        {
            InternalRule* ops;

            if (level == null)
                return false;

            for (ops = Module1.GetCharElementRules(level->hit_die)->rules; count > 0; ops = ops->next)
            {
                if (ops == null)
                    return false;

                count--;
            }

            if (ops == null)
                return false;

            // amount and name are filled in only for a STATIC_INT rule. In every other case they
            // are left untouched and false is returned.
            if (ops->rule_type == RulestextOption.STATIC_INT)
            {
                amount = Module1.GetStringTableValue(&ops->setTextValue);
                name = Module1.GetStringTableValue(&ops->name);

                return true;
            }

            return false;
        }

        // Add an element which is noted in the grabbag section.
        public void AddGrabbagElement(RulesElement* elem)
        {
            InternalRule* newhead;

            // Elements with no ID cannot be recorded and are ignored.
            if (Module1.GetStringTableText(&elem->MR_ID) == null)
                return;

            // An entry matches on both ID and type, so the same element is never added twice.
            if (HasGrabbagElement(elem))
                return;

            newhead = Module1.AllocInternalRule(this);
            if (newhead == null)
                return;

            // The new rule is pushed at the head of the grabbag chain, so the newest entry comes
            // first. The grabbag is applied at the first level during each update pass.
            newhead->rule_type = RulestextOption.DYNAMIC_IFACE;

            Module1.CopyStringTableRef(&newhead->name, &elem->MR_ID);
            newhead->type = elem->type;

            newhead->next = Module1.GetCharElementRules(character->grabbag)->rules;
            Module1.GetCharElementRules(character->grabbag)->rules = newhead;
        }

        public Boolean HasGrabbagElement(RulesElement* elem)
        {
            // This is a linear scan of the grabbag rules. It matches only DYNAMIC_IFACE entries
            // whose name equals the element's ID and whose type is the same.
            for (InternalRule* ops = Module1.GetCharElementRules(character->grabbag)->rules; ops != null; ops = ops->next)
            {
                if (ops->rule_type == RulestextOption.DYNAMIC_IFACE &&
                     Module1.StringTableRefEquals(&elem->MR_ID, &ops->name) &&
                     elem->type == ops->type)
                {
                    return true;
                }
            }

            return false;
        }

        public Boolean Reset()
        {
            // Once a failure has been recorded, Reset keeps refusing, because failed is never
            // cleared here.
            if (failed)
                return false;
            if (CampaignSetting != null)
                CampaignSetting.Dispose();
            // The campaign is replaced before the character is freed and recreated.
            CampaignSetting = new Campaign(this);
            Module1.FreeCharacter(this, character);
            character = Module1.CreateCharacter(this);
            if (character == null)
            {
                // A failed CreateCharacter marks the whole workspace as failed and leaves
                // character null.
                failed = true;
                return false;
            }
            complete = legal=true;

            // The journal and note collections are refreshed from the new blank character.
            JournalEntry.Update(this);
            CharacterNote.Update(this);

            return true;
        }

        // ASSUMES failed == 0.
        public Boolean Load(string filename)
        {
            // Calls LoadInternal with LOAD_NONE and returns its result.
            return LoadInternal(filename, LOAD_NONE);
        }

        public Boolean LoadLight(string filename)
        {
            return LoadInternal(filename, LOAD_LIGHT);
        }

        public CharSave Preserve()
        {
            CharElement* chlem;
            CharSave csave = null;

            // History(-1) first shows every level. Then the campaign and the character are
            // unlinked, and both are handed to the new CharSave.
            History(-1);
            CampaignSetting.Unlink(this);

            Module1.UnlinkCharacter(character);
            csave = new CharSave(character, CampaignSetting);
            // Each rules element's back-pointer to its character element is cleared, so the rules
            // database no longer refers to the saved character.
            for (chlem = character->elements; chlem != null; chlem = chlem->next)
            {
                if (Module1.GetCharElementRules(chlem) != null)
                    Module1.GetCharElementRules(chlem)->element = null;
            }

            // The workspace gives up both objects. Members that dereference character cannot be
            // used again until Restore or Reset.
            character = null;
            CampaignSetting = null;
            return csave;
        }

        // We don't touch the database or the symbol table.
        public void Restore(CharSave cs)
        {
            // Shows every level on the outgoing character and frees it before adopting the saved
            // one. The database and string table are left as they are.
            History(-1);

            Module1.FreeCharacter(this, character);

            character = cs.character;
            Module1.RelinkCharacter(character);

            if (CampaignSetting != null)
            {
                CampaignSetting.Dispose();
            }
            // The saved campaign replaces the current one, which is disposed first, and is then
            // relinked to this workspace.
            CampaignSetting = cs.setting;
            cs.setting.Relink(this);


            // The CharSave is disposed only if it implements IDisposable.
            IDisposable void_cs = cs as IDisposable;
            if (void_cs != null)
            {
                void_cs.Dispose();
            }
        }
        // Exported types, since the wrapping is in terms of rules element,
        // and the plumbing can't afford to guess what a rules element is.
        public D20Type* StockTypeLevel()
        {
            // Each StockType method returns one type pointer held by the rules database, so these
            // results are valid only while db is loaded.
            return db->type_level;
        }

        public D20Type* StockTypeFeat()
        {
            return db->type_feat;
        }

        public D20Type* StockTypeClass()
        {
            return db->type_class;
        }

        public D20Type* StockTypeHybridClass()
        {
            return db->type_hybridclass;
        }

        public D20Type* StockTypeClassBuild()
        {
            return db->type_classbuild;
        }

        public D20Type* StockTypeClassFeature()
        {
            return db->type_classfeature;
        }

        public D20Type* StockTypeParagonPath()
        {
            return db->type_paragonpath;
        }

        public D20Type* StockTypeEpicDestiny()
        {
            return db->type_epicdestiny;
        }

        public D20Type* StockTypeRace()
        {
            return db->type_race;
        }

        public D20Type* StockTypeRacialTrait()
        {
            return db->type_racialtrait;
        }

        public D20Type* StockTypeRaceAbilityBonus()
        {
            // The race ability bonus type is db->type_flexbonus.
            return db->type_flexbonus;
        }

        public D20Type* StockTypeSkill()
        {
            return db->type_skill;
        }

        public D20Type* StockTypeSkillUsage()
        {
            return db->type_skillusage;
        }

        public D20Type* StockTypeSkillTraining()
        {
            return db->type_skilltrain;
        }

        public D20Type* StockTypePower()
        {
            return db->type_power;
        }

        public D20Type* StockTypeReplace()
        {
            return db->type_replace;
        }

        public D20Type* StockTypeInformation()
        {
            return db->type_information;
        }

        public D20Type* StockTypeDeity()
        {
            return db->type_deity;
        }

        public D20Type* StockTypeAbilityScore()
        {
            return db->type_score;
        }

        public D20Type* StockTypeAbilityIncrease()
        {
            return db->type_abilinc;
        }

        public D20Type* StockTypeRitual()
        {
            return db->type_ritual;
        }

        public D20Type* StockTypeRitualScroll()
        {
            return db->type_ritscroll;
        }

        public D20Type* StockTypeLanguage()
        {
            return db->type_language;
        }

        public D20Type* StockTypeVision()
        {
            return db->type_vision;
        }

        public D20Type* StockTypeAlignment()
        {
            return db->type_alignment;
        }

        public D20Type* StockTypeGender()
        {
            return db->type_gender;
        }

        public D20Type* StockTypeSize()
        {
            return db->type_size;
        }

        public D20Type* StockTypeProficiency()
        {
            return db->type_prof;
        }

        public D20Type* StockTypeArmor()
        {
            return db->type_armor;
        }

        public D20Type* StockTypeGear()
        {
            return db->type_gear;
        }

        public D20Type* StockTypeWeapon()
        {
            return db->type_weapon;
        }

        public D20Type* StockTypeMagicItem()
        {
            return db->type_magicitem;
        }

        public D20Type* StockTypeItemSet()
        {
            return db->type_itemset;
        }

        public D20Type* StockTypeItemSetBenefit()
        {
            return db->type_itemsetbenefit;
        }

        public D20Type* StockTypeCampaign()
        {
            return db->type_campaign;
        }

        public D20Type* StockTypeBackground()
        {
            return db->type_background;
        }

        public D20Type* StockTypeCompanion()
        {
            return db->type_companion;
        }

        public D20Type* StockTypeFamiliar()
        {
            return db->type_familiar;
        }

        public D20Type* StockTypeGodFragment()
        {
            return db->type_godfragment;
        }

        public String D20TypeName(D20Type* type)
        {
            // Copies the native type name into a managed string.
            return new String(type->name);
        }

        // Make the first open choice of the given type, preferring the rules
        // element whose ID is idPrefix followed by arg.
        private void MakeChoice(D20Type* type, string idPrefix, string arg)
        {
            M_D20Choice choice = null;
            RulesElement* elem;
            string id = null;

            // Only the first open choice of the given type is considered. When there is none, the
            // method returns without doing anything.
            choice = IterateCharChoices(choice, type);
            if (choice == null)
                return;

            // A two-character "CL" or "RC" prefix is removed from arg. For example, idPrefix "P_"
            // with arg "CLabc" gives "P_abc". arg must not be null.
            if (arg.StartsWith("CL") || arg.StartsWith("RC"))
                arg = arg.Substring(2);

            id = string.Concat(idPrefix, arg);
            elem = FindRulesElement(id, type);
            // When no element has the built ID, the stripped arg is passed to Choose instead.
            if (elem != null)
                choice.Choose(elem);
            else
                choice.Choose(this, arg);
        }

        //********** End of public interface. **********

        // ********** B E G I N N I N G   O F   I N T E R N A L   S T U F F *************

        public int version;

        // The table that all STRING types are resolved from.
        public StringTableStruct* table;

        // The rules database.
        public RulesDB* db;

        /// <summary>
        /// Set by AcquireRights and reset by ReleaseRights. HasRights also requires db_loaded.
        /// </summary>
        public Boolean rights; // Does this user have database rights?

        // The model off of which the UI files work.
        public D20Character* character;

        /// <summary>
        /// Read by RulesSystem, which copies it into a managed string.
        /// </summary>
        public char* rules_system; // Ruleset we're using.

        /// <summary>
        /// Set when Reset cannot create a character. While it is set, Reset returns false at once.
        /// </summary>
        private bool failed; // Is this workspace nonoperational?

        // Is the rules database loaded?
        private bool db_loaded;

        public Campaign CampaignSetting;

        /// <summary>
        /// These fields are set true by the constructors and Reset, and are overwritten only at the
        /// end of a full UpdateInternal.
        /// </summary>
        public Boolean complete;//Copied from character.complete, do not set directly
        public Boolean legal; //Copied from character.legal, do not set directly
        public Boolean UseAllContent;
        public ObservableCollection<JournalEntry> journalEntries;
        public ObservableCollection<CharacterNote> characterNotes;


        // ********** E N D   O F   I N T E R N A L   S T U F F *************
    }
}
