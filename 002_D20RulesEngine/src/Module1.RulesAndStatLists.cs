/*
 * Provides pointer-level helpers for a character rules engine. They scan comma-separated
 * wide-character lists, test rules elements against the workspace database's types and the
 * character's level gates, and walk the character's linked lists of elements, choices and field
 * overrides. Other helpers free or clear rules data, and three collectors turn user edits, custom
 * elements and loot notes into CharacterNote entries on the workspace. The remaining methods wrap
 * a linked list of StatMax pointers reached through fixed byte offsets: a sentinel node pointer, a
 * count, and iterators holding a node pointer that are checked against their container before use.
 */
using System;
using D20RulesEngine;

internal partial class Module1
{
    /// <summary>
    /// Rule type codes matched against InternalRule.rule_type in ApplyRuleChildren; any other rule
    /// type falls through the switch and yields true.
    /// </summary>
    private const int RuleTypeRequiresFeat = 3;
    private const int RuleTypeRepeatedReferral = 4;
    private const int RuleTypeReferral = 5;

    /// <summary>
    /// Returns true if any comma-separated item of hasList satisfies CommaListContainsItem against list; leading
    /// whitespace of each item is skipped, and an empty or all-whitespace remainder yields false.
    /// </summary>
    internal static unsafe bool MatchesAnyCommaItem(char* list, char* hasList)
    {
        // Each pass handles one item and then advances hasList past its comma, so for " a, b" the
        // first pass tests "a" and the second tests "b" after skipping its leading space. Trailing
        // spaces are not trimmed, so "a ,b" first tests "a ".
        while (true)
        {
            while (iswspace((ushort)(*hasList)) != 0)
            {
                hasList = hasList + 1;
            }
            if (*hasList == 0)
            {
                return false;
            }
            // The comma is overwritten with a terminator so the single item can be compared as its
            // own string, then put back; the input buffer must be writable and is left
            // unchanged on return.
            char* p = FindCharInString(hasList, ',');
            if (p == null)
            {
                // For the last item no comma remains, so the rest of the string is compared
                // without writing to the buffer.
                return CommaListContainsItem(list, hasList);
            }
            *p = '\0';
            bool flag1 = CommaListContainsItem(list, hasList);
            *p = ',';
            if (flag1)
            {
                return true;
            }
            // Resume just after the restored comma; an empty trailing item, as in "a,", ends the
            // scan with false.
            hasList = p + 1;
        }
    }

    /// <summary>
    /// Same walk as MatchesAnyCommaItem, but an item matches when it occurs anywhere inside list
    /// (case-insensitive substring), not by CommaListContainsItem.
    /// </summary>
    internal static unsafe bool ContainsAnyCommaItem(char* list, char* hasList)
    {
        // An item needs only to occur somewhere inside list, so an item "fire" matches a list
        // reading "Firebolt, Cold" even though no entry equals it.
        while (true)
        {
            while (iswspace((ushort)(*hasList)) != 0)
            {
                hasList = hasList + 1;
            }
            if (*hasList == 0)
            {
                return false;
            }
            char* p = FindCharInString(hasList, ',');
            if (p == null)
            {
                return stristr(list, hasList) != null;
            }
            *p = '\0';
            // The comma is briefly replaced by a terminator here too, so hasList must be writable.
            bool flag1 = stristr(list, hasList) != null;
            *p = ',';
            if (flag1)
            {
                return true;
            }
            hasList = p + 1;
        }
    }

    /// <summary>
    /// Membership is decided by pointer identity: category must be elem itself or one of the
    /// pointers in elem's categories array, so two distinct elements with equal names do not match.
    /// </summary>
    internal static unsafe bool ElementHasCategory(RulesElement* elem, RulesElement* category)
    {
        // An element always counts as belonging to itself, even when its category_count is zero.
        if (elem == category)
        {
            return true;
        }
        // The count must not exceed the category slots stored in the element.
        uint count = (uint)elem->category_count;
        for (uint num = 0; num < count; num++)
        {
            RulesElement* obj = (RulesElement*)elem->categories[num];
            if (category == obj)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Decides whether elem qualifies as a power granted through a level-type parent at the given
    /// level, gated by the character's level_gate; a null parent never qualifies.
    /// </summary>
    internal static unsafe bool IsMatchingParentRule(D20Workspace ws, CharElement* parent, CharLevel* level, RulesElement* elem, CategoryMatch* match)
    {
        // The element's type must equal the database's type_power before
        // the parent is looked at at all.
        if (elem->type != ws.db->type_power)
        {
            return false;
        }
        if (parent == null)
        {
            return false;
        }
        RulesElement* rulesElement = GetCharElementRules(parent);
        // Besides the parent's type check, the element must be takeable at this level and pass
        // both IsElementAllowedByCampaign and IsCategoryMatchNonEmpty on the match.
        return rulesElement->type == ws.db->type_level
            && CanTakeElementAtLevel(ws.character, ws.character->level_gate, level)
            && IsElementAllowedByCampaign(ws, elem)
            && IsCategoryMatchNonEmpty(match);
    }

    /// <summary>
    /// Counterpart of IsMatchingParentRule for powers granted through the character's class, gated
    /// by class_gate instead of level_gate. A non-power element or a null parent returns false
    /// before any gate is evaluated.
    /// </summary>
    internal static unsafe bool IsMatchingClassRule(D20Workspace ws, CharElement* parent, CharLevel* level, RulesElement* elem, CategoryMatch* match)
    {
        if (elem->type != ws.db->type_power)
        {
            return false;
        }
        if (parent == null)
        {
            return false;
        }
        RulesElement* rulesElement = GetCharElementRules(parent);
        // Unlike the parent-rule test, the parent's rules element must be the exact pointer stored
        // in the character's class_elem, and no IsCategoryMatchNonEmpty check on the match is made.
        return rulesElement == ws.character->class_elem
            && CanTakeElementAtLevel(ws.character, ws.character->class_gate, level)
            && IsElementAllowedByCampaign(ws, elem);
    }

    internal static unsafe bool IsDbTypeWithFlag(D20Workspace ws, RulesElement* elem)
    {
        // Types are compared as pointers to the database's own D20Type entries, so a different
        // D20Type object with the same name would not match.
        D20Type* rulesType = elem->type;
        // Only the two database types type_paragonpath and type_race are considered; the
        // element's houserule must also be set.
        if (rulesType == ws.db->type_paragonpath || rulesType == ws.db->type_race)
        {
            if (elem->houserule != 0)
            {
                return true;
            }
        }
        return false;
    }

    internal static unsafe bool IsElementEnabled(D20Workspace ws, RulesElement* elem)
    {
        // A nonzero restricted field returns at once, so houserule and type_db are not examined.
        if (elem->restricted != 0)
        {
            return true;
        }
        // restricted alone enables the element; otherwise houserule must be set and the element's
        // type_db must be the database's extra_types.
        return elem->houserule != 0 && elem->type_db == ws.db->extra_types;
    }

    internal static unsafe bool HasElementName(D20Workspace ws, RulesElement* elem)
    {
        // Passes both elem and its name text to CharacterHasElementNamed, which makes the
        // decision.
        return CharacterHasElementNamed(ws, elem, GetStringTableText(&elem->name));
    }

    /// <summary>
    /// Passes offset to AdjustChoiceOffset for each choice that belongs to db and whose offset lies
    /// in the inclusive range start..end. With start 2 and end 4, choices at offsets 2, 3 and 4 are
    /// adjusted, those at 1 or 5 are not, and choices of other type databases are skipped.
    /// </summary>
    internal static unsafe void ShiftChoicesByOffset(D20Workspace ws, RulesTypeDB* db, int start, int end, int offset)
    {
        for (D20Choice* choice = ws.character->choices; choice != null; choice = choice->next)
        {
            if (choice->type_db != db)
            {
                continue;
            }
            if (GetChoiceOffset(choice) >= start && GetChoiceOffset(choice) <= end)
            {
                AdjustChoiceOffset(choice, offset);
            }
        }
    }

    /// <summary>
    /// Releases only the rule block itself; it is the matching release for the malloc in
    /// AllocInternalRule.
    /// </summary>
    internal static unsafe void FreeInternalRule(InternalRule* rule)
    {
        free((void*)rule);
    }

    internal static unsafe void FreeRulesElement(RulesElement* elem)
    {
        // The two buffers specific_fields and specific_values are freed before FreeElementRules runs and
        // before the element itself, since they are reached through the element.
        if (elem->specific_fields != null)
        {
            free(elem->specific_fields);
        }
        if (elem->specific_values != null)
        {
            free(elem->specific_values);
        }
        // FreeElementRules still needs the element, so the element's own memory is freed only
        // after it, as the last step.
        FreeElementRules(elem);
        free((void*)elem);
    }

    internal static unsafe void FreeD20Type(D20Type* type)
    {
        if (type == null)
        {
            return;
        }
        // Recurses into both child links, left and right, before freeing the node, so the whole
        // tree below this node is released; a null node ends the recursion.
        FreeD20Type(type->left);
        FreeD20Type(type->right);
        free((void*)type);
    }

    /// <summary>
    /// Releases the block's prerequisite group, then deletes the block only when bit 0 of t is set.
    /// With t of 1 the memory is deleted; with t of 0 or 2 only the contents are released. The same
    /// pointer is returned either way, and after a deleting call it must not be dereferenced.
    /// </summary>
    internal static unsafe void* DeletePrereqBlock(PrereqBlock* p, uint t)
    {
        ReleasePrereqGroup(p);
        if ((t & 1) != 0)
        {
            delete((void*)p);
        }
        void* voidPointer = (void*)p;
        return voidPointer;
    }

    internal static unsafe void ClearTypeDbEntries(RulesTypeDB* db)
    {
        uint count = (uint)db->count;
        for (uint num = 0; num < count; num++)
        {
        }
    }

    internal static unsafe void ClearRulesDbTypes(RulesDB* db)
    {
        // The type databases form a singly linked list through their next field; the extra
        // database, extra_types, is handled separately and may be null.
        for (RulesTypeDB* tdb = db->types; tdb != null; tdb = tdb->next)
        {
            ClearTypeDbEntries(tdb);
        }
        if (db->extra_types != null)
        {
            ClearTypeDbEntries(db->extra_types);
        }
    }

    /// <summary>
    /// Same traversal as ClearRulesDbTypes, but it frees each type database's elements with
    /// FreeTypeDbElements; extra_types is handled last and only when present.
    /// </summary>
    internal static unsafe void ReleaseRulesDbTypes(RulesDB* db)
    {
        for (RulesTypeDB* tdb = db->types; tdb != null; tdb = tdb->next)
        {
            FreeTypeDbElements(tdb);
        }
        if (db->extra_types != null)
        {
            FreeTypeDbElements(db->extra_types);
        }
    }

    /// <summary>
    /// FreeInternalRule is the matching release for the returned block.
    /// </summary>
    internal static unsafe InternalRule* AllocInternalRule(D20Workspace ws)
    {
        // The rule block is zero-filled, then its type is set to 8 (STATIC_INT).
        // Returns null if allocation fails.
        InternalRule* rule = (InternalRule*)malloc(sizeof(InternalRule));
        if (rule != null)
        {
            memset((void*)rule, 0, sizeof(InternalRule));
            rule->rule_type = RulestextOption.STATIC_INT;
        }
        return rule;
    }

    /// <summary>
    /// Looks up a type by a null-terminated name, using the full length from wcslen.
    /// ParseTypeWithCategory calls the same LookupTypeByName with an explicit, possibly shorter
    /// length.
    /// </summary>
    internal static unsafe D20Type* FindD20TypeByName(D20Workspace ws, char* type)
    {
        D20Type* d20TypePointer = LookupTypeByName(ws, type, wcslen(type));
        return d20TypePointer;
    }

    /// <summary>
    /// Clears all thirteen string table references held by the element and returns the same pointer
    /// so the call can be chained. The element's own memory is not freed here.
    /// </summary>
    internal static unsafe RulesElement* ReleaseElementStrings(RulesElement* p)
    {
        ClearStringTableRef(&p->category);
        ClearStringTableRef(&p->short_description);
        ClearStringTableRef(&p->prerequisites);
        ClearStringTableRef(&p->prereq_text);
        ClearStringTableRef(&p->name);
        ClearStringTableRef(&p->MR_ID);
        ClearStringTableRef(&p->description);
        ClearStringTableRef(&p->source);
        ClearStringTableRef(&p->url);
        ClearStringTableRef(&p->text60);
        ClearStringTableRef(&p->text72);
        ClearStringTableRef(&p->text76);
        ClearStringTableRef(&p->text96);
        return p;
    }

    internal static unsafe void LinkElementToTable(D20Workspace ws, RulesElement* elem)
    {
        // Prepends the element to the chain kept in its name's table entry: its next link takes
        // the old head, then the entry points to it.
        StringTableEntryStruct* entry = GetStringTableEntry(&elem->name);
        // next must be set before the entry is updated: in the other order elem would link to
        // itself and the rest of the chain would be lost.
        elem->next = entry->elements;
        entry->elements = elem;
    }

    internal static unsafe bool ValidateStringTable(StringTableStruct* table, RulesDB* db)
    {
        return true;
    }

    /// <summary>
    /// Thin wrapper over the C runtime _time64, which returns the current time in seconds since the
    /// Unix epoch and also stores it through _Time when that pointer is non-null.
    /// </summary>
    internal static unsafe long GetUnixTime(long* _Time)
    {
        return _time64(_Time);
    }

    internal static unsafe CharElement* FindCharElementByName(D20Character* character, StringTableStruct* table, StringTableStr* table_name, D20Type* type)
    {
        // A reference with no text can match nothing, so the list walk is skipped and null is
        // returned.
        if (GetStringTableText(table_name) == null)
        {
            return null;
        }
        for (CharElement* chelem = character->elements; chelem != null; chelem = chelem->next)
        {
            // A character element matches when its rules element's name or MR_ID equals
            // table_name, and, when type is given, its type equals it. The first match in list
            // order wins.
            if (GetCharElementRules(chelem) != null
                && (StringTableRefEquals(&GetCharElementRules(chelem)->name, table_name)
                    || StringTableRefEquals(&GetCharElementRules(chelem)->MR_ID, table_name))
                && (type == null || GetCharElementRules(chelem)->type == type))
            {
                return chelem;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first override in the character's mods list that targets elem and has a field
    /// equal to field. It returns null when the character is null or nothing matches.
    /// SetCharacterElementOverride searches the same way before adding, so it creates at most one
    /// record per element and field.
    /// </summary>
    internal static unsafe RulesElementMod* FindRulesElementMod(D20Character* character, RulesElement* elem, StringTableStr* field)
    {
        if (character != null)
        {
            for (RulesElementMod* mod = character->mods; mod != null; mod = mod->next)
            {
                if (mod->element == elem && StringTableRefEquals(&mod->field, field))
                {
                    return mod;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Measures the token at start. A run of letters gives its length, a single non-letter counts
    /// as one character, and an empty string gives zero. For "Str+2" the result is 3; for "+2" it
    /// is 1.
    /// </summary>
    internal static unsafe uint GetIdentifierLength(char* start)
    {
        if (*start == 0)
        {
            return 0;
        }
        if (iswalpha((ushort)(*start)) == 0)
        {
            return 1;
        }
        // Only iswalpha letters extend the run, so digits end it: "Str2" gives 3.
        char* end = start;
        while (*end != 0 && iswalpha((ushort)(*end)) != 0)
        {
            end = end + 1;
        }
        return (uint)(end - start);
    }

    /// <summary>
    /// Finds the ability whose name has exactly len characters and matches start
    /// case-insensitively, and returns its index, or -1 when none does. The length check prevents
    /// prefix matches: with len 3, "str" matches "Str" but not "Strength".
    /// </summary>
    internal static unsafe int FindAbilityIndex(AbilityBlock* abilities, char* start, uint len)
    {
        uint count = (uint)abilities->count;
        for (uint i = 0; i < count; i++)
        {
            char* abilityName = (char*)abilities->name[i];
            if (wcslen(abilityName) == len && _wcsnicmp(abilityName, start, len) == 0)
            {
                return (int)i;
            }
        }
        return -1;
    }

    /// <summary>
    /// index and element are set before MarkChoiceOwnerDirty and SyncChoiceSlot run, so both calls
    /// see the new values.
    /// </summary>
    internal static unsafe void InitChoiceForElement(D20Choice* p, RulesElement* elem)
    {
        p->index = -1;
        p->element = elem;
        MarkChoiceOwnerDirty(p);
        SyncChoiceSlot(p);
    }

    /// <summary>
    /// Drops the first five characters. A title of exactly five characters gives an empty string,
    /// and a shorter one makes Substring throw ArgumentOutOfRangeException.
    /// </summary>
    internal static string StripFivePrefix(string originalTitle)
    {
        string str = originalTitle.Substring(5);
        return str;
    }

    /// <summary>
    /// Turns every user edit of each level into a "Stat Notes" note, walking levels upward from 1
    /// to MaxLevel.
    /// </summary>
    internal static unsafe void CollectUserEditNotes(D20Workspace ws)
    {
        string userEditComment = null;
        string str = null;
        string statValue = null;
        string statComment = null;
        for (uint levelNum = 1; levelNum <= D20Character.MaxLevel; levelNum++)
        {
            CharLevel* level = ws.GetLevel(levelNum);
            if (level == null)
            {
                // A missing level ends the whole collection, so no later level is visited.
                return;
            }
            // UserEditCount is called again on every pass rather than being cached.
            for (uint i = 0; i < ws.UserEditCount(level); i++)
            {
                userEditComment = ws.GetUserEditComment(level, i);
                if (string.IsNullOrEmpty(userEditComment))
                {
                    userEditComment = "<unlabeled>";
                }
                // When the edit carries no stat data, the note text is the literal "UserEdit".
                str = "UserEdit";
                if (ws.GetStatUserEdit(level, i, ref statValue, ref statComment))
                {
                    str = "";
                    // A plus sign is added only when the value has no sign: value "2" with comment
                    // "racial" gives "+2 racial", while "-1" with "penalty" stays "-1 penalty".
                    // statValue must be non-empty here, because indexing an empty string throws
                    // IndexOutOfRangeException.
                    if (statValue[0] != '+' && statValue[0] != '-')
                    {
                        str = "+";
                    }
                    str = string.Concat(str, string.Concat(string.Concat(statValue, " "), statComment));
                }
                ws.characterNotes.Add(new CharacterNote("Stat Notes", str, userEditComment));
            }
        }
    }

    /// <summary>
    /// Adds a "House Rules" note, made of the element's name and description, for each character
    /// element whose rules element RulesElementCustom reports as custom. Elements with no rules
    /// element are skipped.
    /// </summary>
    internal static unsafe void CollectHouseRuleNotes(D20Workspace ws)
    {
        RulesElement* rulesElementPointer;
        CharElement* chelem = null;
        while (true)
        {
            // Passing null starts the walk, and each call receives the previous element to produce
            // the next one; a null result ends it.
            chelem = ws.IterateCharElements(chelem, null);
            if (chelem == null)
            {
                break;
            }
            rulesElementPointer = ws.CharToRulesElement(chelem);
            if (rulesElementPointer == null)
            {
                continue;
            }
            if (!ws.RulesElementCustom(rulesElementPointer))
            {
                continue;
            }
            ws.characterNotes.Add(new CharacterNote("House Rules", ws.RulesElementName(rulesElementPointer), ws.RulesElementDescription(rulesElementPointer)));
        }
    }

    /// <summary>
    /// Adds an "Item Notes" note, titled with the loot's name, for each loot entry that has a count
    /// of at least one and a non-empty note.
    /// </summary>
    internal static unsafe void CollectItemNotes(D20Workspace ws)
    {
        CharLoot* loot;
        string str = null;
        loot = null;
        while (true)
        {
            loot = ws.IterateCharLoot(loot);
            if (loot == null)
            {
                break;
            }
            if (ws.CharLootCount(loot) < 1)
            {
                continue;
            }
            str = ws.CharLootNote(loot);
            if (string.IsNullOrEmpty(str))
            {
                continue;
            }
            ws.characterNotes.Add(new CharacterNote("Item Notes", ws.CharLootName(loot), str));
        }
    }

    internal static bool ContainsChannelDivinity(string text)
    {
        // The lowercase conversion makes the test case-insensitive; a null text throws
        // NullReferenceException.
        return text.ToLower().Contains("channel divinity");
    }

    internal static unsafe bool IsClassFeatureChoice(D20Workspace ws, RulesElement* elem)
    {
        bool flag;
        // _PARSED_CLASS_FEATURE is checked first, and Hybrid Talent Options only when the first
        // lacks the phrase; either field mentioning channel divinity gives true.
        if (ContainsChannelDivinity(ws.RulesElementField(elem, "_PARSED_CLASS_FEATURE")))
        {
            flag = true;
        }
        else if (ContainsChannelDivinity(ws.RulesElementField(elem, "Hybrid Talent Options")))
        {
            flag = true;
        }
        else
        {
            flag = false;
        }
        return flag;
    }

    internal static unsafe D20Choice* FindChoiceByName(D20Character* character, StringTableStruct* table, StringTableStr* name)
    {
        // Returns the first match in list order, or null. Every choice in the list must have a
        // non-null rule, since its name is read without a check.
        for (D20Choice* d20ChoicePointer1 = character->choices; d20ChoicePointer1 != null; d20ChoicePointer1 = d20ChoicePointer1->next)
        {
            // The choice's name is the name of its rule.
            if (StringTableRefEquals(&d20ChoicePointer1->rule->name, name))
            {
                return d20ChoicePointer1;
            }
        }
        return null;
    }

    /// <summary>
    /// Zero bounds are open: minLevel 0 becomes 1 and maxLevel 0 becomes MaxLevel. Both bounds are
    /// inclusive, so with min 0 and max 10, level 10 passes and level 11 fails.
    /// </summary>
    internal static bool IsLevelInRange(int minLevel, int maxLevel, int actualLevel)
    {
        if (minLevel == 0)
        {
            minLevel = 1;
        }
        if (maxLevel == 0)
        {
            maxLevel = D20Character.MaxLevel;
        }
        return actualLevel >= minLevel && actualLevel <= maxLevel;
    }

    /// <summary>
    /// Splits "type:category" within the first len characters. The part after the colon is stored
    /// through GetEntryString and the part before it is looked up as a type. For "power:Attack"
    /// with len 12, typeLength is 5, the category gets 12 - 5 - 1 = 6 characters, and the type
    /// lookup uses 5.
    /// </summary>
    internal static unsafe bool ParseTypeWithCategory(D20Workspace ws, char* str, uint len, D20Type** type, char** category)
    {
        *category = null;
        // FindCharInString scans the whole null-terminated string, not just len characters. A
        // colon at or past len is therefore ignored, leaving category null and the full len as the
        // type name.
        char* colon = FindCharInString(str, ':');
        if (colon != null)
        {
            uint typeLength = (uint)(colon - str);
            if (typeLength < len)
            {
                *category = GetEntryString(ws.table, colon + 1, len - typeLength - 1);
                // A failed category lookup fails the parse before any type lookup, so *type is
                // left unwritten.
                if (*category == null)
                {
                    return false;
                }
                len = typeLength;
            }
        }
        *type = LookupTypeByName(ws, str, len);
        return *type != null;
    }

    /// <summary>
    /// An existing override for elem and field has its value replaced in place, so repeated calls
    /// never create duplicates; a new record is allocated only when none exists.
    /// </summary>
    internal static unsafe bool SetCharacterElementOverride(D20Workspace ws, RulesElement* elem, StringTableStr* field, StringTableStr* newval)
    {
        RulesElementMod* mod;
        for (mod = ws.character->mods; mod != null; mod = mod->next)
        {
            if (mod->element == elem && StringTableRefEquals(&mod->field, field))
            {
                CopyStringTableRef(&mod->value, newval);
                return true;
            }
        }
        // A new record is pushed at the head of the character's override list; a failed
        // allocation returns false with nothing changed.
        mod = (RulesElementMod*)malloc(sizeof(RulesElementMod));
        if (mod == null)
        {
            return false;
        }
        mod->element = elem;
        CopyStringTableRef(&mod->field, field);
        CopyStringTableRef(&mod->value, newval);
        mod->next = ws.character->mods;
        ws.character->mods = mod;
        return true;
    }

    /// <summary>
    /// Follows replacement chains. When orig's element was replaced, it looks for a replacement
    /// choice whose lost element is orig's element and that resolves to a chosen element, then
    /// recurses on that choice, so A replaced by B replaced by C yields C. If no replacement
    /// qualifies, orig is returned.
    /// </summary>
    internal static unsafe D20Choice* ResolveReplacedChoice(D20Workspace ws, D20Choice* orig)
    {
        CharElement* charElementPointer = orig->chelem;
        // Only elements flagged as replaced are followed; otherwise the original choice
        // stands.
        if (charElementPointer->replaced == 0)
        {
            return orig;
        }
        D20Choice* d20ChoicePointer = null;
        while (true)
        {
            d20ChoicePointer = ws.IterateReplaceChoices(d20ChoicePointer);
            if (d20ChoicePointer == null)
            {
                break;
            }
            CharElement* charElementPointer1 = d20ChoicePointer->lose;
            RulesElement* rulesElementPointer = ResolveChosenElement(d20ChoicePointer);
            if (charElementPointer == charElementPointer1 && rulesElementPointer != null)
            {
                // The recursion stops at a choice whose element is not flagged replaced, or at one
                // for which no qualifying replacement exists.
                return ResolveReplacedChoice(ws, d20ChoicePointer);
            }
        }
        return orig;
    }

    /// <summary>
    /// Creates child slots according to the rule's type. A feat-requirement rule adds one
    /// RESOLVE_REQUIRESFEAT1 slot, a repeated referral adds count RESOLVE_REQUIRESFEAT2 slots, and
    /// a referral adds one RESOLVE_REFERRAL slot.
    /// </summary>
    internal static unsafe bool ApplyRuleChildren(D20Workspace ws, CharElement* me, InternalRule* rule, CharElement*** child)
    {
        int ruleType = (int)rule->rule_type;
        switch (ruleType)
        {
            case RuleTypeRequiresFeat:
                {
                    RulesElement* rulesElementPointer = FindElementByIdOrName(ws, GetStringTableText(&rule->name), rule->type);
                    // If the element named by the rule cannot be found by id or name, no slot is
                    // created and the rule fails.
                    if (rulesElementPointer == null)
                    {
                        return false;
                    }
                    CharElement* charElementPointer = GetOrCreateChildSlot(ws.character, me, child, RulestextOption.RESOLVE_REQUIRESFEAT1);
                    if (charElementPointer == null)
                    {
                        return false;
                    }
                    break;
                }
            case RuleTypeRepeatedReferral:
                {
                    int count = rule->count;
                    // The repeat count is the rule's count; a count of zero or less adds nothing and
                    // succeeds, and the first failing child stops the loop.
                    for (int num = 0; num < count; num++)
                    {
                        // With count 3, three slots are requested. If the second request fails,
                        // false is returned, and this method does not undo the slot already
                        // obtained.
                        if (GetOrCreateChildSlot(ws.character, me, child, RulestextOption.RESOLVE_REQUIRESFEAT2) == null)
                        {
                            return false;
                        }
                    }
                    break;
                }
            case RuleTypeReferral:
                {
                    if (GetOrCreateChildSlot(ws.character, me, child, RulestextOption.RESOLVE_REFERRAL) == null)
                    {
                        return false;
                    }
                    break;
                }
        }
        return true;
    }

    internal static unsafe char* FindLastChar(char* _Str, char _Ch)
    {
        // Wraps wcsrchr, which returns a pointer to the last occurrence of _Ch in the string, or
        // null when it is absent.
        char* charPointer = wcsrchr(_Str, _Ch);
        return charPointer;
    }

    internal static unsafe StatMax* ResetStatMax(StatMax* p)
    {
        // Clears the name reference, zeroes the value and the flag.
        ClearStringTableRef(&p->type);
        p->value = 0;
        p->has_value = 0;
        return p;
    }

    internal static unsafe void* DestroyStatList(std.BonusList* p, uint t)
    {
        // Calls eju on the list, then deletes the list memory only when bit 0 of t is set. As in
        // DeletePrereqBlock, the pointer is returned either way.
        eju(p);
        if ((t & 1) != 0)
        {
            delete((void*)p);
        }
        void* voidPointer = (void*)p;
        return voidPointer;
    }

    internal static unsafe int ComputeStatAddValue(D20Workspace ws, CharLevel* level, D20StatAdd* add, std.BonusList* type_max)
    {
        int num = add->addend;
        // With no stat reference in derived_stat, the base value addend is used as is.
        // Otherwise the stat value, or its ability modifier when addend_is_abilmod is set, is
        // multiplied by that base; for a modifier of 3 and a base of 2 the result is 6.
        if (add->derived_stat != null)
        {
            num = ComputeLinkedStatValue(ws, level, add->derived_stat, type_max);
            if (add->addend_is_abilmod != 0)
            {
                num = AbilityModifier(num);
                // When abilmod_min_one is set the modifier is raised to at least 1, so a modifier
                // of -1 gives 1.
                if (add->abilmod_min_one != 0 && num < 1)
                {
                    num = 1;
                }
            }
            // Here addend works as a multiplier: a stat value of 14 with addend 1 and no abilmod
            // flag gives 14.
            num = num * add->addend;
        }
        return num;
    }

    internal static unsafe bool IsEmptyListState(std.ListState* p)
    {
        // Reads the count word at byte offset 24, the same word ClearListNodes sets to zero, so a
        // freshly cleared list reports empty.
        return *(int*)((sbyte*)p + 24) == 0;
    }

    internal static unsafe std.BonusList.ListIterator* MakeBeginIterator(std.BonusList* p, std.BonusList.ListIterator* t)
    {
        // The begin iterator points at the node after the sentinel stored at byte offset 20. In an
        // empty list that link leads back to the sentinel, so begin equals end.
        InitIterator(t, *NodePointerSlot(*(std.ListNodeTypes._Node**)((sbyte*)p + 20)), p);
        std.BonusList.ListIterator* mwPointer = t;
        return mwPointer;
    }

    internal static unsafe std.BonusList.ListIterator* MakeEndIterator(std.BonusList* p, std.BonusList.ListIterator* t)
    {
        // The end iterator points at the sentinel itself, which AdvanceIterator will not step past
        // and GetIteratorValueSlot will not read.
        InitIterator(t, *(std.ListNodeTypes._Node**)((sbyte*)p + 20), p);
        std.BonusList.ListIterator* mwPointer = t;
        return mwPointer;
    }

    internal static unsafe std.BonusList.ListIterator* ClearIterator(std.BonusList.ListIterator* p)
    {
        // Clears the iterator through ResetIteratorState, which resets its base state and sets its
        // node pointer to null.
        ResetIteratorState((std.BonusList.ListIteratorBase*)p);
        return p;
    }

    internal static unsafe StatMax** GetIteratorValuePtr(std.BonusList.ListIterator* p)
    {
        // Returns the address of the StatMax pointer in the iterator's current node, after the
        // validity and end checks in GetIteratorValueSlot.
        StatMax** statMaxPointer = GetIteratorValueSlot((std.BonusList.ListIteratorBase*)p);
        return statMaxPointer;
    }

    internal static unsafe bool IteratorEquals(std.BonusList.ListIteratorBase* p, std.BonusList.ListIteratorBase* _Right)
    {
        // p must be valid, and the overload taking _Iterator_base_aux pointers must accept the
        // pair; otherwise _invalid_parameter_noinfo is called. Equality is then decided by the
        // node pointers at byte offset 4 of each iterator.
        if (!IteratorIsValid((std._Iterator_base_aux*)p) || !IteratorEquals((std._Iterator_base_aux*)p, (std._Iterator_base_aux*)_Right))
        {
            _invalid_parameter_noinfo();
        }
        return *(std.ListNodeTypes._Node**)((sbyte*)p + 4) == *(std.ListNodeTypes._Node**)((sbyte*)_Right + 4);
    }

    internal static unsafe bool IteratorNotEquals(std.BonusList.ListIteratorBase* p, std.BonusList.ListIteratorBase* _Right)
    {
        // Negation of IteratorEquals, so it runs the same parameter checks.
        return !IteratorEquals(p, _Right);
    }

    internal static unsafe void ClearStatList(std.BonusList* p)
    {
        // ClearListNodes needs the sentinel to find the end of the chain, so it runs first. The
        // sentinel's two link slots are then destroyed, the sentinel is deallocated, and the
        // stored sentinel pointer is set to null.
        ClearListNodes(p);
        DestroySlot((std.ListNodeMapping*)((sbyte*)p + 12), NodePointerSlot(*(std.ListNodeTypes._Node**)((sbyte*)p + 20)));
        DestroySlot((std.ListNodeMapping*)((sbyte*)p + 12), NodePointerSlotOffset(*(std.ListNodeTypes._Node**)((sbyte*)p + 20)));
        DeallocateNode((std.ListNodeAllocator*)((sbyte*)p + 8), *(std.ListNodeTypes._Node**)((sbyte*)p + 20), 1);
        *(std.ListNodeTypes._Node**)((sbyte*)p + 20) = null;
    }

    internal static unsafe std.BonusList.ListIterator* InitIterator(std.BonusList.ListIterator* p, std.ListNodeTypes._Node* _Pnode, std.BonusList* _Plist)
    {
        // Resets and binds the iterator through InitIteratorState, then returns it so the call can
        // be chained.
        InitIteratorState((std.BonusList.ListIteratorBase*)p, _Pnode, _Plist);
        return p;
    }

    internal static unsafe std.BonusList.ListIterator* AdvanceIteratorValue(std.BonusList.ListIterator* p)
    {
        AdvanceIterator((std.BonusList.ListIteratorBase*)p);
        std.BonusList.ListIterator* mwPointer = p;
        return mwPointer;
    }

    internal static unsafe std.BonusList.ListIteratorBase* ResetIteratorState(std.BonusList.ListIteratorBase* p)
    {
        // The base state is reset first; the node pointer at offset 4 is cleared afterwards.
        ResetIteratorWrapper((std.IteratorWrapper*)p);
        *(std.ListNodeTypes._Node**)((sbyte*)p + 4) = null;
        return p;
    }

    internal static unsafe StatMax** GetIteratorValueSlot(std.BonusList.ListIteratorBase* p)
    {
        if (!IteratorIsValid((std._Iterator_base_aux*)p))
        {
            _invalid_parameter_noinfo();
        }
        // An iterator whose node equals the pointer at offset 20 of the object dae returns for it
        // is at the sentinel and has no value, so that case is reported before the node is read.
        if (*(std.ListNodeTypes._Node**)((sbyte*)p + 4) == *(std.ListNodeTypes._Node**)((sbyte*)dae((std._Iterator_base_aux*)p) + 20))
        {
            _invalid_parameter_noinfo();
        }
        StatMax** statMaxPointer = GetNodeValueSlot(*(std.ListNodeTypes._Node**)((sbyte*)p + 4));
        return statMaxPointer;
    }

    internal static unsafe std.IteratorWrapper* ResetIteratorWrapper(std.IteratorWrapper* p)
    {
        // The reset passes down through ResetIteratorAdapter to InitIteratorBase.
        ResetIteratorAdapter((std.IteratorAdapter*)p);
        return p;
    }

    internal static unsafe std.IteratorAdapter* ResetIteratorAdapter(std.IteratorAdapter* p)
    {
        InitIteratorBase((std._Iterator_base_aux*)p);
        return p;
    }

    internal static unsafe StatMax** GetNodeValueSlot(std.ListNodeTypes._Node* _Pnode)
    {
        // A node's StatMax pointer sits at byte offset 8 of the node.
        StatMax** statMaxPointer = (StatMax**)((sbyte*)_Pnode + 8);
        return statMaxPointer;
    }

    internal static unsafe void ClearListNodes(std.BonusList* p)
    {
        // Saves the first real node, then detaches the chain before freeing it: both of the
        // sentinel's links point back at the sentinel and the count at offset 24 is zeroed. The
        // saved nodes are then freed one by one until the walk returns to the sentinel.
        std.ListNodeTypes._Node* nodePointer = *NodePointerSlot(*(std.ListNodeTypes._Node**)((sbyte*)p + 20));
        *NodePointerSlot(*(std.ListNodeTypes._Node**)((sbyte*)p + 20)) = *(std.ListNodeTypes._Node**)((sbyte*)p + 20);
        *NodePointerSlotOffset(*(std.ListNodeTypes._Node**)((sbyte*)p + 20)) = *(std.ListNodeTypes._Node**)((sbyte*)p + 20);
        *(int*)((sbyte*)p + 24) = 0;
        while (nodePointer != *(std.ListNodeTypes._Node**)((sbyte*)p + 20))
        {
            // The next link is read before the node is deallocated, because the node must not be
            // touched afterwards.
            std.ListNodeTypes._Node* nodePointer1 = *NodePointerSlot(nodePointer);
            DestroyListNode((std.ListNodeAllocator*)((sbyte*)p + 8), nodePointer);
            DeallocateNode((std.ListNodeAllocator*)((sbyte*)p + 8), nodePointer, 1);
            nodePointer = nodePointer1;
        }
    }

    internal static unsafe std.BonusList.ListIteratorBase* InitIteratorState(std.BonusList.ListIteratorBase* p, std.ListNodeTypes._Node* _Pnode, std.BonusList* _Plist)
    {
        // The node is stored before the null-container check, and a null _Plist is reported
        // through _invalid_parameter_noinfo before BindIteratorToContainer is reached.
        ResetIteratorWrapper((std.IteratorWrapper*)p);
        *(std.ListNodeTypes._Node**)((sbyte*)p + 4) = _Pnode;
        if (_Plist == null)
        {
            _invalid_parameter_noinfo();
        }
        BindIteratorToContainer((std._Iterator_base_aux*)p, (std._Container_base_aux*)_Plist);
        return p;
    }

    internal static unsafe std.BonusList.ListIteratorBase* AdvanceIterator(std.BonusList.ListIteratorBase* p)
    {
        // Moves to the node held in the current node's forward-link slot. A detached iterator, or
        // one already at the container's sentinel, is reported through _invalid_parameter_noinfo
        // first.
        if (!IteratorIsValid((std._Iterator_base_aux*)p))
        {
            _invalid_parameter_noinfo();
        }
        if (*(std.ListNodeTypes._Node**)((sbyte*)p + 4) == *(std.ListNodeTypes._Node**)((sbyte*)dae((std._Iterator_base_aux*)p) + 20))
        {
            _invalid_parameter_noinfo();
        }
        *(std.ListNodeTypes._Node**)((sbyte*)p + 4) = *NodePointerSlot(*(std.ListNodeTypes._Node**)((sbyte*)p + 4));
        std.BonusList.ListIteratorBase* mvPointer = p;
        return mvPointer;
    }

    internal static unsafe std.ListNodeTypes._Node* GetIteratorNode(std.BonusList.ListIteratorBase* p)
    {
        std.ListNodeTypes._Node* nodePointer = *(std.ListNodeTypes._Node**)((sbyte*)p + 4);
        return nodePointer;
    }

    internal static unsafe uint GetListMaxSize(std.BonusList* p)
    {
        // The limit comes from GetMaxCapacity, which returns a fixed constant.
        return GetMaxCapacity((std.AllocatorBase*)((sbyte*)p + 16));
    }

    internal static unsafe void AssignStatMaxPointer(std.AllocatorBase* p, StatMax** _Ptr, StatMax** _Val)
    {
        // Stores *_Val into the slot at _Ptr through AllocateStatMaxSlot.
        AllocateStatMaxSlot(_Ptr, _Val);
    }

    internal static unsafe void DestroyListNode(std.ListNodeAllocator* p, std.ListNodeTypes._Node* _Ptr)
    {
        // Node destruction does nothing, because DestroyNodeNoop is empty; in ClearListNodes,
        // memory is released only by the following DeallocateNode call.
        DestroyNodeNoop(_Ptr);
    }

    internal static unsafe uint GetMaxCapacity(std.AllocatorBase* p)
    {
        // The limit is a fixed constant, so the result does not depend on the list; the fallback
        // of 1 would apply only to a zero limit.
        uint maxCount = 0x3fffffff;
        uint num;
        if (0 < maxCount)
        {
            num = maxCount;
        }
        else
        {
            num = 1;
        }
        return num;
    }

    internal static unsafe void AllocateStatMaxSlot(StatMax** _Ptr, StatMax** _Val)
    {
        void* voidPointer = (void*)_Ptr;
        // PlacementNew builds the slot in memory that _Ptr already addresses, and *_Val is copied
        // in only when a non-null slot comes back.
        StatMax** statMaxPointer = (StatMax**)PlacementNew(4, voidPointer);
        if (statMaxPointer != null)
        {
            *statMaxPointer = *_Val;
        }
    }

    internal static unsafe void DestroyNodeNoop(std.ListNodeTypes._Node* _Ptr)
    {
    }

    internal static unsafe StringTableStruct* AllocStringTable()
    {
        // The table holds 65536 bucket roots, each set to null; returns null if allocation fails.
        StringTableStruct* stringTableStructPointer = (StringTableStruct*)malloc(sizeof(StringTableStruct));
        if (stringTableStructPointer != null)
        {
            // malloc leaves the memory uninitialized, so each of the BucketCount roots is set to
            // zero explicitly, making every bucket start empty.
            for (uint num = 0; num < StringTableStruct.BucketCount; num++)
            {
                stringTableStructPointer->roots[num] = 0;
            }
        }
        StringTableStruct* stringTableStructPointer1 = stringTableStructPointer;
        return stringTableStructPointer1;
    }
}
