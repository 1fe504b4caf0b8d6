using System;
using System.Collections.Generic;
using D20RulesEngine;

// The update pipeline: the character's element tree is applied level by level (grants make child
// elements, selects make choices), then the stat adds of every live element are collected, and the
// stats are summed from them when asked.
internal unsafe partial class Module1
{
	// The workspace of the last update: the choice functions that get no workspace check
	// prerequisites against it.
	[ThreadStatic] internal static D20Workspace active_ws;

	// The rule and level that GetOrCreateChildSlot is making child slots for.
	[ThreadStatic] static InternalRule* applying_rule;
	[ThreadStatic] static CharLevel* applying_level;

	// Set once ResolveOptions has filled the score rows of this update: legality is judged only
	// then, in the pass after it, when the whole tree of the pass before is in.
	[ThreadStatic] static bool scores_resolved;

	static string Text(StringTableStr* s)
	{
		return (s->text == null) ? null : new string(s->text);
	}

	static bool IsSelectRule(InternalRule* rule)
	{
		return rule->rule_type == RulestextOption.RESOLVE_REQUIRESFEAT2 || rule->rule_type == RulestextOption.RESOLVE_REFERRAL;
	}

	// ---------- Resets at the start of an update ----------

	internal static void ResetStatBonuses(D20Character* character)
	{
		for (D20Stat* stat = character->stats; stat != null; stat = stat->next)
		{
			while (stat->adds != null)
			{
				D20StatAdd* add = stat->adds;
				stat->adds = add->next;
				free(add);
			}
		}
	}

	// The per-level score rows are refilled, and the element list is rebuilt by the level walk,
	// so elements of levels that are no longer shown drop out of it.
	internal static void ResetLevelStats(D20Character* character)
	{
		for (int i = 0; i < (D20Character.MaxLevel + 1) * 6; i++)
			character->level_scores[i] = 0;
		character->elements = null;
		scores_resolved = false;
	}

	internal static void ResetChoiceState(D20Character* character)
	{
		for (D20Choice* ch = character->choices; ch != null; ch = ch->next)
			ch->chosen = (ResolveChosenElement(ch) != null) ? 1 : 0;
	}

	// Stat values are computed when they are asked for, so there is no cache to clear.
	internal static void ResetStatCache(D20Character* character)
	{
	}

	// Every element of a type table is untaken until the level walk adds it again.
	internal static void MarkTypeDbElementsUntaken(RulesTypeDB* tdb)
	{
		for (int i = 0; i < tdb->count; i++)
		{
			tdb->elements[i]->level = 0;
			tdb->elements[i]->element = null;
		}
	}

	// Each element tree starts the update as correct; the walk marks what fails.
	internal static void MarkElementTreeCorrect(D20Workspace ws, CharElement* tree)
	{
		if (tree == null)
			return;
		tree->correct = 1;
		for (CharElement* c = tree->children; c != null; c = c->sibling)
			MarkElementTreeCorrect(ws, c);
	}

	// ---------- Stats ----------

	internal static D20Stat* FindStat(D20Character* character, StringTableStruct* table, char* name, bool create)
	{
		StringTableStr s;
		SetStringTableFromChars(&s, name, table);
		if (s.text == null)
			return null;
		StringTableEntryStruct* entry = GetStringTableEntry(&s);
		if (entry->stat_name != null || !create)
			return entry->stat_name;
		D20Stat* stat = (D20Stat*)malloc(sizeof(D20Stat));
		if (stat == null)
			return null;
		memset(stat, 0, sizeof(D20Stat));
		stat->name = s;
		stat->next = character->stats;
		character->stats = stat;
		entry->stat_name = stat;
		return stat;
	}

	internal static D20Stat* FindStat(D20Workspace ws, string name, bool create)
	{
		char* p = StrdupManaged(name);
		D20Stat* stat = FindStat(ws.character, ws.table, p, create);
		free(p);
		return stat;
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool SetScoreBase(D20Character* character, StringTableStruct* table, char* name, int value)
	{
		D20Stat* stat = FindStat(character, table, name, true);
		if (stat == null)
			return false;
		stat->@base = value;
		return true;
	}

	// While a character is not the workspace's current one, its stats leave the string table.
	internal static void LinkCharStats(D20Character* character, bool link)
	{
		for (D20Stat* stat = character->stats; stat != null; stat = stat->next)
		{
			StringTableEntryStruct* entry = GetStringTableEntry(&stat->name);
			if (link)
				entry->stat_name = stat;
			else if (entry->stat_name == stat)
				entry->stat_name = null;
		}
	}

	internal static void FreeCharStats(D20Character* character)
	{
		ResetStatBonuses(character);
		LinkCharStats(character, false);
		while (character->stats != null)
		{
			D20Stat* stat = character->stats;
			character->stats = stat->next;
			free(stat);
		}
	}

	static D20StatAdd* NewStatAdd(D20Workspace ws, char* statName, CharElement* element, CharLevel* level)
	{
		D20Stat* stat = FindStat(ws.character, ws.table, statName, true);
		if (stat == null)
			return null;
		D20StatAdd* add = (D20StatAdd*)malloc(sizeof(D20StatAdd));
		if (add == null)
			return null;
		memset(add, 0, sizeof(D20StatAdd));
		add->stat = stat;
		add->element = element;
		add->level = level;
		D20StatAdd** link = &stat->adds;
		while (*link != null)
			link = &(*link)->next;
		*link = add;
		return add;
	}

	// An untyped add of a computed value (loot weight and the like), kept until the next update.
	internal static void AddStatValue(D20Workspace ws, char* stat, int value)
	{
		D20StatAdd* add = NewStatAdd(ws, stat, null, null);
		if (add != null)
			add->addend = value;
	}

	// A statadd rule (or user edit) becomes a stat add. Its value text is "N", "+N", "Stat" (the
	// linked stat), "abilmod(Stat)" (its ability modifier) or "N*" before either of the last two.
	static void AddRuleStat(D20Workspace ws, InternalRule* rule, CharElement* element, CharLevel* level)
	{
		string value = Text(&rule->setTextValue);
		if (rule->name.text == null || value == null)
			return;
		D20StatAdd* add = NewStatAdd(ws, rule->name.text, element, level);
		if (add == null)
			return;
		value = value.Trim();
		int n;
		if (int.TryParse(value, out n))
		{
			add->addend = n;
		}
		else
		{
			add->addend = 1;
			int star = value.IndexOf('*');
			if (star > 0 && int.TryParse(value.Substring(0, star).Trim(), out n))
			{
				add->addend = n;
				value = value.Substring(star + 1).Trim();
			}
			if (value.StartsWith("abilmod(", StringComparison.OrdinalIgnoreCase) && value.EndsWith(")"))
			{
				add->addend_is_abilmod = 1;
				value = value.Substring(8, value.Length - 9).Trim();
			}
			add->derived_stat = FindStat(ws, value, true);
		}
		CopyStringTableRef(&add->type, &rule->setTextField);
		CopyStringTableRef(&add->condition, &rule->arg);
		CopyStringTableRef(&add->requires, &rule->requires);
		add->atlevel_min = rule->atlevel_min;
		add->atlevel_max = rule->atlevel_max;
	}

	// The statadd rules of one element (used for equipped loot as well as the element tree).
	internal static void ApplyElementStats(D20Workspace ws, CharElement* e, CharLevel* level)
	{
		RulesElement* r = (e == null) ? null : GetCharElementRules(e);
		if (r == null || e->replaced != 0)
			return;
		for (InternalRule* rule = r->rules; rule != null; rule = rule->next)
		{
			if (rule->rule_type == RulestextOption.STATIC_INT)
				AddRuleStat(ws, rule, e, level);
		}
	}

	// Elements are taken at the level of their tree; the grabbag counts as the first level.
	internal static uint GetElementTakenLevel(D20Character* character, CharElement* elem)
	{
		if (elem->level != null)
			return (uint)elem->level->level_num;
		return (character->levels != null) ? (uint)character->levels->level_num : 1u;
	}

	// A comma list of element IDs or names; each must be on the character, or not when it starts
	// with '!'.
	static bool RequiresMet(D20Workspace ws, StringTableStr* requires)
	{
		string text = Text(requires);
		if (string.IsNullOrEmpty(text))
			return true;
		foreach (string part in text.Split(','))
		{
			string item = part.Trim();
			bool negate = item.StartsWith("!");
			if (negate)
				item = item.Substring(1).Trim();
			if (item.Length == 0)
				continue;
			RulesElement* elem = ws.FindRulesElement(item, null);
			bool have = elem != null && elem->level != 0;
			if (have == negate)
				return false;
		}
		return true;
	}

	static int LevelNumber(D20Workspace ws, CharLevel* level)
	{
		return (level != null) ? level->level_num : (int)ws.Level();
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool StatAddAppliesAtLevel(D20Workspace ws, CharLevel* level, D20StatAdd* add)
	{
		if ((add->atlevel_min != 0 || add->atlevel_max != 0) && !IsLevelInRange(add->atlevel_min, add->atlevel_max, LevelNumber(ws, level)))
			return false;
		if (level != null && add->level != null && add->level->level_num > level->level_num)
			return false;
		if (add->element != null && add->element->replaced != 0)
			return false;
		return RequiresMet(ws, &add->requires);
	}

	// The bonuses of a stat after stacking: a typed bonus counts once per type (the largest), an
	// untyped one always counts. Untyped bonuses are named by what they add: the linked stat's name,
	// "Ability" for an ability modifier, "" for a plain number. Conditional adds are left out.
	internal static List<KeyValuePair<string, int>> StatBonuses(D20Workspace ws, CharLevel* level, D20Stat* stat)
	{
		var bonuses = new List<KeyValuePair<string, int>>();
		if (stat == null || stat->busy != 0)
			return bonuses;
		stat->busy = 1;
		if (stat->@base != 0)
			bonuses.Add(new KeyValuePair<string, int>("", stat->@base));
		for (D20StatAdd* add = stat->adds; add != null; add = add->next)
		{
			if ((add->condition.text != null && *add->condition.text != 0) || !StatAddAppliesAtLevel(ws, level, add))
				continue;
			int value = ComputeStatAddValue(ws, level, add, null);
			string name = Text(&add->type);
			bool typed = !string.IsNullOrEmpty(name);
			if (!typed)
				name = (add->derived_stat == null) ? "" : (add->addend_is_abilmod != 0) ? "Ability" : new string(add->derived_stat->name.text);
			int i = bonuses.FindIndex(b => string.Equals(b.Key, name, StringComparison.OrdinalIgnoreCase));
			if (i < 0)
				bonuses.Add(new KeyValuePair<string, int>(name, value));
			else if (!typed)
				bonuses[i] = new KeyValuePair<string, int>(bonuses[i].Key, bonuses[i].Value + value);
			else if (value > bonuses[i].Value)
				bonuses[i] = new KeyValuePair<string, int>(bonuses[i].Key, value);
		}
		stat->busy = 0;
		return bonuses;
	}

	internal static int ComputeStatValue(D20Workspace ws, CharLevel* level, D20Stat* stat, std.BonusList* type_max)
	{
		int total = 0;
		foreach (var bonus in StatBonuses(ws, level, stat))
			total += bonus.Value;
		return total;
	}

	// The value of a linked stat.
	internal static int ComputeLinkedStatValue(D20Workspace ws, CharLevel* level, D20Stat* stat, std.BonusList* type_max)
	{
		return ComputeStatValue(ws, level, stat, null);
	}

	// Point-buy cost of a score, counted from 8: 8 = 0, 9 = 1, 10 = 2, ... 13 = 5, 14 = 7, 15 = 9,
	// 16 = 11, 17 = 14, 18 = 18; anything else is not allowed (-1).
	internal static int GetPointBuyCost(int score)
	{
		int[] cost = { 0, 1, 2, 3, 4, 5, 7, 9, 11, 14, 18 };
		return (score < 8 || score > 18) ? -1 : cost[score - 8];
	}

	// ---------- The element tree ----------

	// Makes (or finds again) the next child slot of `me` for the rule being applied: a slot the
	// rule made before is moved to the cursor, so choices made in it are kept; otherwise a new one
	// is made there.
	internal static CharElement* GetOrCreateChildSlot(D20Character* character, CharElement* me, CharElement*** child, RulestextOption option)
	{
		CharElement** link = *child;
		CharElement** scan = link;
		while (*scan != null && (*scan)->rule != applying_rule)
			scan = &(*scan)->sibling;
		CharElement* c = *scan;
		if (c != null)
		{
			*scan = c->sibling;
		}
		else
		{
			c = (CharElement*)malloc(sizeof(CharElement));
			if (c == null)
				return null;
			memset(c, 0, sizeof(CharElement));
			InitCharElement(c, character, null, applying_level);
			c->parent = me;
			c->rule = applying_rule;
		}
		c->sibling = *link;
		*link = c;
		*child = &c->sibling;
		return c;
	}

	// Removes `lose` from the tree under `tree`.
	internal static void RemoveFromElementTree(CharElement* tree, CharElement* lose)
	{
		if (tree == null)
			return;
		for (CharElement** link = &tree->children; *link != null; link = &(*link)->sibling)
		{
			if (*link == lose)
			{
				*link = lose->sibling;
				return;
			}
			RemoveFromElementTree(*link, lose);
		}
	}

	// Frees the children of an element (and theirs).
	internal static void FreeElementChildren(CharElement* element)
	{
		while (element->children != null)
		{
			CharElement* c = element->children;
			element->children = c->sibling;
			DestroyCharElement(c, 1u);
		}
	}

	static bool IsListed(D20Character* character, CharElement* e)
	{
		for (CharElement* c = character->elements; c != null; c = c->next)
		{
			if (c == e)
				return true;
		}
		return false;
	}

	// Destroys an element: its rules element stops pointing at it, it leaves the character's lists,
	// its children (each through DestroyCharElement) and choice are released; flag 1 frees it.
	internal static void* DestroyCharElement(CharElement* element, uint flags)
	{
		RulesElement* r = GetCharElementRules(element);
		if (r != null && r->element == element)
			r->element = null;
		UnlinkCharElement(element);
		if ((flags & 1u) != 0u)
			free(element);
		return element;
	}

	// Releases the element's choice.
	internal static void ReleaseElementChoice(CharElement* element, D20Choice** list)
	{
		D20Choice* ch = *list;
		if (ch == null)
			return;
		if (ch->prev != null)
			ch->prev->next = ch->next;
		else if (element->owner != null && element->owner->choices == ch)
			element->owner->choices = ch->next;
		if (ch->next != null)
			ch->next->prev = ch->prev;
		DestroyChoice(ch, 1);
		*list = null;
	}

	// A taken element points back at its character element.
	internal static void SetRulesBackPointer(D20Character* character, CharElement* elem)
	{
		if (GetCharElementRules(elem) != null)
			GetCharElementRules(elem)->element = elem;
	}

	static D20Choice* NewChoice(D20Workspace ws, CharElement* slot, CharElement* parent, InternalRule* rule)
	{
		D20Choice* ch = (D20Choice*)malloc(sizeof(D20Choice));
		if (ch == null)
			return null;
		memset(ch, 0, sizeof(D20Choice));
		string arg = Text(&rule->arg);
		InitChoice(ch, ws.character, slot, parent, rule, arg != null && arg.Trim().Equals("optional", StringComparison.OrdinalIgnoreCase));
		ch->type_db = FindTypeDB(ws.db, rule->type);
		CopyStringTableRef(&ch->category, (rule->setTextValue.text != null) ? &rule->setTextValue : &rule->primary);
		InitCategory(&ch->match.category, ws.table, ws.db, ch->category.text);
		return ch;
	}

	// Gives a child slot the element its rule grants or its choice holds.
	static void SetupChild(D20Workspace ws, CharElement* parent, CharElement* c, InternalRule* rule, bool unselect)
	{
		if (!IsSelectRule(rule))
		{
			SetCharElementRules(c, FindElementByIdOrName(ws, (rule->rule_type == RulestextOption.PowerSwap) ? rule->new_power_name.text : rule->name.text, rule->type));
			return;
		}
		if (c->choice == null)
			c->choice = NewChoice(ws, c, parent, rule);
		D20Choice* ch = c->choice;
		if (ch == null)
			return;
		// A replace rule's choice loses the named element as soon as the character has it.
		if (ch->lose == null && rule->rule_type == RulestextOption.RESOLVE_REFERRAL && rule->name.text != null)
		{
			RulesElement* lose = FindElementByIdOrName(ws, rule->name.text, rule->type);
			if (lose != null && lose->element != null)
				SetChoiceLostElement(ch, lose);
		}
		// The unselecting pass (the second) drops a selection that another choice already holds.
		if (unselect)
			RefreshChoice(ch, ws);
		SetCharElementRules(c, ResolveChosenElement(ch));
		if (ResolveChosenElement(ch) == null)
		{
			if (!unselect && !ch->optional)
				ws.character->complete = 0;
		}
		else if (scores_resolved && !IsLegalChoice(ch))
		{
			c->correct = 0;
			ws.character->legal = 0;
		}
	}

	// On the character in this update (a dropped element still counts).
	static bool IsTaken(RulesElement* elem)
	{
		return elem != null && elem->element != null;
	}

	static bool RuleAppliesNow(D20Workspace ws, InternalRule* rule)
	{
		if ((rule->atlevel_min != 0 || rule->atlevel_max != 0) && !IsLevelInRange(rule->atlevel_min, rule->atlevel_max, (int)ws.Level()))
			return false;
		return RequiresMet(ws, &rule->requires);
	}

	static void ApplyElement(D20Workspace ws, CharElement* e, CharLevel* level, bool unselect)
	{
		RulesElement* r = GetCharElementRules(e);
		if (e->applied != r)
		{
			FreeElementChildren(e);
			e->applied = r;
		}
		if (r == null)
			return;
		if (e->level == null)
			e->level = level;
		e->owner = ws.character;
		TryAddElement(ws.character, e);

		// The second pass checks prerequisites, once the first has made the whole tree and
		// ResolveOptions has filled the score rows.
		if (scores_resolved)
		{
			bool ok;
			EvaluateLegality(ws, e->level, r, &ok);
			if (!ok)
			{
				e->correct = 0;
				ws.character->legal = 0;
			}
		}

		CharElement** cursor = &e->children;
		for (InternalRule* rule = r->rules; rule != null; rule = rule->next)
		{
			// A power swap gives the new power while the character has the one it replaces.
			bool swap = rule->rule_type == RulestextOption.PowerSwap;
			bool grant = rule->rule_type == RulestextOption.DYNAMIC_IFACE || rule->rule_type == RulestextOption.RESOLVE_REQUIRESFEAT1;
			if (!grant && !swap && !IsSelectRule(rule))
				continue;
			if (!RuleAppliesNow(ws, rule))
				continue;
			if (swap && !IsTaken(FindElementByIdOrName(ws, rule->name.text, rule->type)))
				continue;
			CharElement** start = cursor;
			applying_rule = rule;
			applying_level = e->level;
			if (rule->rule_type == RulestextOption.DYNAMIC_IFACE || swap)
				GetOrCreateChildSlot(ws.character, e, &cursor, rule->rule_type);
			else
				ApplyRuleChildren(ws, e, rule, &cursor);
			for (CharElement** link = start; link != cursor; link = &(*link)->sibling)
				SetupChild(ws, e, *link, rule, unselect);
		}
		// Slots whose rule no longer applies go, with their choices.
		while (*cursor != null)
		{
			CharElement* stale = *cursor;
			*cursor = stale->sibling;
			DestroyCharElement(stale, 1u);
		}
		for (CharElement* c = e->children; c != null; c = c->sibling)
			ApplyElement(ws, c, e->level, unselect);
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool UpdateElementAtLevel(D20Workspace ws, CharElement* e, CharLevel* level, bool unselect)
	{
		active_ws = ws;
		if (e != null)
			ApplyElement(ws, e, level, unselect);
		return true;
	}

	// ---------- After each pass: collect what the live elements add ----------

	static void MarkReplaced(CharElement* e)
	{
		e->replaced = 1;
		for (CharElement* c = e->children; c != null; c = c->sibling)
			MarkReplaced(c);
	}

	// A dropped or replaced element adds nothing, and neither does what it brought.
	static void CollectTree(D20Workspace ws, CharElement* e, bool drops)
	{
		if (e == null || e->replaced != 0)
			return;
		RulesElement* r = GetCharElementRules(e);
		if (r != null)
		{
			for (InternalRule* rule = r->rules; rule != null; rule = rule->next)
			{
				if (!RuleAppliesNow(ws, rule))
					continue;
				if (drops)
				{
					if (rule->rule_type == RulestextOption.Drop || rule->rule_type == RulestextOption.PowerSwap)
					{
						RulesElement* target = FindElementByIdOrName(ws, rule->name.text, rule->type);
						if (target != null && target->element != null)
							MarkReplaced(target->element);
					}
					continue;
				}
				if (rule->rule_type == RulestextOption.STATIC_INT)
				{
					AddRuleStat(ws, rule, e, e->level);
				}
				else if (rule->rule_type == RulestextOption.TextString)
				{
					string key = Text((rule->name.text != null) ? &rule->name : &rule->setTextField);
					string value = Text(&rule->setTextValue) ?? "";
					if (key != null && ws.GetTextString(key) != value)
						ws.SetTextString(key, value);
				}
				else if (rule->rule_type == RulestextOption.MaxLevelModify && rule->name.text != null)
				{
					RulesElement* target = FindElementByIdOrName(ws, rule->name.text, rule->type);
					if (target != null)
						SetCharacterElementOverride(ws, target, &rule->setTextField, &rule->setTextValue);
				}
			}
		}
		for (CharElement* c = e->children; c != null; c = c->sibling)
			CollectTree(ws, c, drops);
	}

	static void CollectAll(D20Workspace ws, bool drops)
	{
		D20Character* ch = ws.character;
		for (CharLevel* level = ch->levels; level != ch->current_level; level = level->next)
		{
			if (level == ch->levels)
				CollectTree(ws, ch->grabbag, drops);
			CollectTree(ws, level->hit_die, drops);
			CollectTree(ws, level->skill_points, drops);
		}
	}

	// Rebuilds the stat adds from the element tree: drops and replacements first, so that what
	// they remove adds nothing.
	internal static void RefreshOptionsEngine(OptionsEngine* engine, D20Workspace ws)
	{
		ResetStatBonuses(ws.character);
		CollectAll(ws, true);
		for (D20Choice* ch = ws.character->choices; ch != null; ch = ch->next)
		{
			if (ch->lose != null && ResolveChosenElement(ch) != null && IsChoiceActive(ch, ws) && IsListed(ws.character, ch->lose))
				MarkReplaced(ch->lose);
		}
		// What is dropped or replaced leaves the character's element list too.
		for (CharElement** link = &ws.character->elements; *link != null; )
		{
			if ((*link)->replaced != 0)
			{
				if (GetCharElementRules(*link) != null)
					GetCharElementRules(*link)->level = 0;
				*link = (*link)->next;
			}
			else
				link = &(*link)->next;
		}
		CollectAll(ws, false);
	}

	// Fills the per-level score rows (row 0 = the scores now) that prerequisites read.
	internal static void ResolveOptions(D20Character* character, D20Workspace ws)
	{
		uint n = Math.Min(character->score_count, 6u);
		for (CharLevel* level = character->levels; level != character->current_level; level = level->next)
		{
			if (level->level_num < 0 || level->level_num > D20Character.MaxLevel)
				continue;
			for (uint i = 0; i < n; i++)
				character->level_scores[level->level_num * 6 + i] = ComputeStatValue(ws, level, FindStat(character, ws.table, character->score_name[i], false), null);
		}
		for (uint i = 0; i < n; i++)
			character->level_scores[i] = ComputeStatValue(ws, null, FindStat(character, ws.table, character->score_name[i], false), null);
		scores_resolved = true;
	}

	// ---------- Choices ----------

	// The chosen element: set directly (existing or custom choices), else the option at the index.
	internal static RulesElement* ResolveChosenElement(D20Choice* ch)
	{
		if (ch->element != null)
			return ch->element;
		if (ch->index < 0 || ch->type_db == null || ch->index >= ch->type_db->count)
			return null;
		return ch->type_db->elements[ch->index];
	}

	internal static void StoreChoiceElement(D20Choice* ch, RulesElement* elem)
	{
		ch->element = elem;
		SyncChoiceSlot(ch);
	}

	internal static CharLevel* GetChoiceSlotLevel(D20Choice* ch)
	{
		return (ch->chelem != null) ? ch->chelem->level : null;
	}

	internal static RulesElement* GetChosenElement(D20Choice* ch)
	{
		return ResolveChosenElement(ch);
	}

	internal static CharLevel* GetChoiceLevel(D20Choice* ch)
	{
		return GetChoiceSlotLevel(ch);
	}

	// The selection is about to change.
	internal static void MarkChoiceOwnerDirty(D20Choice* ch)
	{
		if (ch->chelem != null && ch->chelem->owner != null)
			MarkCharacterDirty(ch->chelem->owner);
	}

	// The selection was stored: the slot takes the chosen element.
	internal static void SyncChoiceSlot(D20Choice* ch)
	{
		ch->chosen = (ResolveChosenElement(ch) != null) ? 1 : 0;
		if (ch->chelem != null)
			SetCharElementRules(ch->chelem, ResolveChosenElement(ch));
	}

	// True when `elem` is already taken on the character by an element other than `self`.
	internal static bool IsElementTakenByOther(D20Workspace ws, uint level, CharElement* list, CharElement* self, RulesElement* elem)
	{
		return elem != null && elem->element != null && elem->element != self && elem->level != 0 && (uint)elem->level <= level;
	}

	internal static RulesElement* GetResolvedElement(D20Workspace ws, RulesElement* elem)
	{
		return elem;
	}

	internal static D20Choice* FindChoiceInCharacter(D20Choice* choice, D20Character* character)
	{
		for (D20Choice* ch = character->choices; ch != null; ch = ch->next)
		{
			if (ch == choice)
				return ch;
		}
		return null;
	}

	// A choice counts while its slot belongs to a level that is shown.
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsChoiceActive(D20Choice* ch, D20Workspace ws)
	{
		CharLevel* mine = GetChoiceSlotLevel(ch);
		for (CharLevel* level = ws.character->levels; level != ws.character->current_level; level = level->next)
		{
			if (level == mine)
				return true;
		}
		return mine == null;
	}

	internal static RulesElement* ChoiceOption(D20Choice* ch, uint index)
	{
		return (ch->type_db == null || index >= (uint)ch->type_db->count) ? null : ch->type_db->elements[index];
	}

	// Taken on the character by something other than this choice.
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsChoiceSelected(D20Choice* ch, uint index)
	{
		RulesElement* elem = ChoiceOption(ch, index);
		return elem != null && elem != ResolveChosenElement(ch) && elem->level != 0;
	}

	// The element belongs to every category item of the choice (none of those marked '!').
	static bool MatchesCategory(D20Choice* ch, RulesElement* elem)
	{
		Category* cat = &ch->match.category;
		for (int i = 0; i < cat->count; i++)
		{
			bool has = ElementHasCategory(elem, (RulesElement*)cat->items[i]);
			if (has == ((cat->flags[i] & 2) != 0))
				return false;
		}
		return true;
	}

	static bool IsOptionLegal(D20Choice* ch, RulesElement* elem)
	{
		if (elem == null || !MatchesCategory(ch, elem))
			return false;
		D20Workspace ws = active_ws;
		if (ws == null)
			return true;
		if (!IsElementAllowedByCampaign(ws, elem))
			return false;
		bool ok;
		EvaluateLegality(ws, GetChoiceSlotLevel(ch), elem, &ok);
		return ok;
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsChoiceLegal(D20Choice* ch, uint index)
	{
		return IsOptionLegal(ch, ChoiceOption(ch, index));
	}

	// An empty choice is not illegal (only incomplete); a custom element is taken as legal.
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsLegalChoice(D20Choice* ch)
	{
		RulesElement* elem = ResolveChosenElement(ch);
		if (elem == null || ch->existing != 0 || elem->custom != 0)
			return true;
		return IsOptionLegal(ch, elem);
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsChoiceMade(D20Choice* ch, D20Character* character)
	{
		return ResolveChosenElement(ch) != null;
	}

	// A choice that a user edit made: its parent is a level's hit-die element.
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsUserEditChoice(D20Choice* ch)
	{
		return ch->parent != null && ch->parent->level != null && ch->parent->level->hit_die == ch->parent;
	}

	// Only a user edit's choice can be removed: its rule leaves the level's edits, and its slot goes.
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool RemoveChoice(D20Choice* ch, D20Workspace ws)
	{
		if (!IsUserEditChoice(ch))
			return false;
		CharElement* parent = ch->parent;
		CharElement* slot = ch->chelem;
		InternalRule* rule = ch->rule;
		for (InternalRule** link = &GetCharElementRules(parent)->rules; *link != null; link = &(*link)->next)
		{
			if (*link == rule)
			{
				*link = rule->next;
				break;
			}
		}
		RemoveFromElementTree(parent, slot);
		DestroyCharElement(slot, 1u);
		FreeInternalRule(rule);
		MarkCharacterDirty(ws.character);
		return true;
	}

	internal static void SetChoiceLostElement(D20Choice* ch, RulesElement* elem)
	{
		ch->lose = (elem == null) ? null : elem->element;
		ch->lose_count = (ch->lose != null) ? 1 : 0;
		if (ch->chelem != null && ch->chelem->owner != null)
			MarkCharacterDirty(ch->chelem->owner);
	}

	// Chooses the option of that name or ID (any case); an empty text clears the choice.
	internal static void SetChoiceText(D20Choice* ch, D20Workspace ws, string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			SetChoiceElement(ch, null);
			return;
		}
		RulesElement* elem = (ch->type_db == null) ? null : ws.FindRulesElement(text, ch->type_db->type);
		if (elem != null)
			SetChoiceElement(ch, elem);
	}

	internal static RulesElement* CreateCustomChoice(D20Choice* ch, D20Workspace ws, string name, string url)
	{
		char* n = StrdupManaged(name);
		char* u = (url == null) ? null : StrdupManaged(url);
		RulesElement* elem = CreateCustomElement(ws, n, ch->rule->type, null, u);
		free(n);
		if (u != null)
			free(u);
		if (elem != null)
			SetChoiceElement(ch, elem);
		return elem;
	}

	// A custom (user-made) element, added to its type's table (so it is listed and offered with the
	// others) and found by its name or by its ID "ID_CUSTOM_<type>_<name>".
	internal static RulesElement* CreateCustomElement(D20Workspace ws, char* name, D20Type* type, char* category, char* url)
	{
		string text = new string(name);
		RulesElement* elem = NewRulesElement(ws.db, ws.table, type, text, "ID_CUSTOM_" + new string(type->name) + "_" + text);
		if (elem == null)
			return null;
		SetStringTableFromChars(&elem->category, category, ws.table);
		SetStringTableFromChars(&elem->url, url, ws.table);
		elem->custom = 1;
		LinkElementToTable(ws, elem);
		return elem;
	}

	// The index of the one legal option not taken elsewhere; -1 when there is none or more than one.
	internal static int SingleLegalOption(D20Choice* ch)
	{
		int found = -1;
		for (uint i = 0; ch->type_db != null && i < (uint)ch->type_db->count; i++)
		{
			if (!IsChoiceLegal(ch, i) || IsChoiceSelected(ch, i))
				continue;
			if (found >= 0)
				return -1;
			found = (int)i;
		}
		return found;
	}

	// Auto-completes a choice that has exactly one legal option not taken elsewhere.
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool TryAutoCompleteChoice(D20Choice* ch, D20Workspace ws, bool strict)
	{
		int found = SingleLegalOption(ch);
		if (found < 0)
			return false;
		SetChoiceIndex(ch, found);
		return true;
	}

	// ---------- Small queries the present code calls ----------

	// The list (comma separated) holds the item, compared without case.
	internal static bool CommaListContainsItem(char* list, char* item)
	{
		string wanted = new string(item).Trim();
		foreach (string part in new string(list).Split(','))
		{
			if (string.Equals(part.Trim(), wanted, StringComparison.OrdinalIgnoreCase))
				return true;
		}
		return false;
	}

	// The campaign does not restrict the element.
	internal static bool IsElementAllowedByCampaign(D20Workspace ws, RulesElement* elem)
	{
		return elem->restricted == 0 || ws.UseAllContent;
	}

	internal static bool IsCategoryMatchNonEmpty(CategoryMatch* match)
	{
		return !IsCategoryMatchEmpty(match);
	}

	// The character has an element of that name.
	internal static bool CharacterHasElementNamed(D20Workspace ws, RulesElement* elem, char* name)
	{
		StringTableStr s;
		SetStringTableFromChars(&s, name, ws.table);
		return FindCharElementByName(ws.character, ws.table, &s, null) != null;
	}
}
