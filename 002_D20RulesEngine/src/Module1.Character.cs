using D20RulesEngine;
using System.IO;
using System.Runtime.InteropServices;

// The character: creating and freeing it, its levels, text strings, and detaching it from the
// shared rules database and string table while it is preserved.
internal unsafe partial class Module1
{
	/// <summary>
	/// A blank character: the six scores (0 = not set), no levels, and the grabbag element whose
	/// private rules element holds the grabbag rules. Null when memory runs out.
	/// </summary>
	internal static D20Character* CreateCharacter(D20Workspace ws)
	{
		D20Character* ch = (D20Character*)malloc(sizeof(D20Character));
		if (ch == null)
			return null;
		memset(ch, 0, sizeof(D20Character));
		ch->scores.count = ScoreNames.Length;
		for (int i = 0; i < ScoreNames.Length; i++)
			ch->scores.name[i] = (ulong)InternString(ws.table, ScoreNames[i]);
		ch->complete = 1;
		ch->legal = 1;
		ch->grabbag = NewPrivateElement(ws, ch, null, "Grabbag");
		if (ch->grabbag == null)
		{
			free(ch);
			return null;
		}
		return ch;
	}

	/// <summary>
	/// A character element with a rules element of its own (not in the database): the grabbag
	/// and each level's hit die, whose rules are the grabbag rules and the user edits.
	/// </summary>
	internal static CharElement* NewPrivateElement(D20Workspace ws, D20Character* ch, CharLevel* level, string name)
	{
		RulesElement* rules = (RulesElement*)malloc(sizeof(RulesElement));
		CharElement* elem = (CharElement*)malloc(sizeof(CharElement));
		if (rules == null || elem == null)
		{
			free(rules);
			free(elem);
			return null;
		}
		memset(rules, 0, sizeof(RulesElement));
		memset(elem, 0, sizeof(CharElement));
		SetStringTableFromString(&rules->name, name, ws.table);
		rules->type = (ws.db == null) ? null : ws.db->type_information;
		return InitCharElement(elem, ch, rules, level);
	}

	/// <summary>
	/// Appends a level with its hit-die element and its skill-point element, the rules file's
	/// level element named by the level's number.
	/// </summary>
	internal static CharLevel* AddCharLevel(D20Workspace ws, D20Character* ch)
	{
		CharLevel** link = &ch->levels;
		int num = 1;
		while (*link != null)
		{
			num = (*link)->level_num + 1;
			link = &(*link)->next;
		}
		if (num > D20Character.MaxLevel)
			return null;
		CharLevel* level = (CharLevel*)malloc(sizeof(CharLevel));
		if (level == null)
			return null;
		memset(level, 0, sizeof(CharLevel));
		level->level_num = num;
		level->hit_die = NewPrivateElement(ws, ch, level, "Level " + num + " User Edits");
		CharElement* sp = (CharElement*)malloc(sizeof(CharElement));
		if (level->hit_die == null || sp == null)
		{
			free(sp);
			free(level);
			return null;
		}
		memset(sp, 0, sizeof(CharElement));
		level->skill_points = InitCharElement(sp, ch, ws.FindRulesElement(num.ToString(), (ws.db == null) ? null : ws.db->type_level), level);
		*link = level;
		ch->level_num = num;
		return level;
	}

	/// <summary>
	/// An element taken at a level, read from a file without the update that would make it: it
	/// hangs below the grabbag and joins the character's elements.
	/// </summary>
	internal static void AddTakenElement(D20Character* ch, RulesElement* elem, CharLevel* level)
	{
		CharElement* e = (CharElement*)malloc(sizeof(CharElement));
		if (e == null)
			return;
		memset(e, 0, sizeof(CharElement));
		InitCharElement(e, ch, elem, level);
		e->parent = ch->grabbag;
		e->sibling = ch->grabbag->children;
		ch->grabbag->children = e;
		TryAddElement(ch, e);
	}

	/// <summary>
	/// Frees a tree of character elements; a private rules element goes with its element.
	/// </summary>
	internal static void FreeCharElementTree(CharElement* root, bool privateRules)
	{
		if (root == null)
			return;
		RulesElement* rules = GetCharElementRules(root);
		DestroyCharElement(root, 1u);
		if (privateRules && rules != null)
			FreeRulesElement(rules);
	}

	internal static void FreeStringList(CharString* list, bool linked)
	{
		while (list != null)
		{
			CharString* next = list->next;
			if (linked)
			{
				FreeCharString(list);
			}
			else
			{
				free(list->text);
				free(list);
			}
			list = next;
		}
	}

	/// <summary>
	/// Frees the character and everything it owns; null is allowed. The rules elements it took
	/// no longer point back at it.
	/// </summary>
	internal static void FreeCharacter(D20Workspace ws, D20Character* ch)
	{
		if (ch == null)
			return;
		for (CharElement* e = ch->elements; e != null; e = e->next)
		{
			RulesElement* rules = GetCharElementRules(e);
			if (rules != null && rules->element == e)
			{
				rules->element = null;
				rules->level = 0;
			}
		}
		// Each root is taken out of the character before it is freed, as freeing the next one
		// searches the roots still there.
		ch->current_level = null;
		CharElement* root = ch->grabbag;
		ch->grabbag = null;
		FreeCharElementTree(root, true);
		for (CharLevel* level = ch->levels; level != null; level = level->next)
		{
			root = level->hit_die;
			level->hit_die = null;
			FreeCharElementTree(root, true);
			root = level->skill_points;
			level->skill_points = null;
			FreeCharElementTree(root, false);
		}
		while (ch->levels != null)
		{
			CharLevel* next = ch->levels->next;
			FreeStringList(ch->levels->strings, false);
			free(ch->levels);
			ch->levels = next;
		}
		while (ch->choices != null)
		{
			D20Choice* next = ch->choices->next;
			DestroyChoice(ch->choices, 1);
			ch->choices = next;
		}
		ResetLootState(ch);
		while (ch->loot != null)
		{
			CharLoot* next = ch->loot->next;
			FreeCharLoot(ch->loot);
			ch->loot = next;
		}
		while (ch->mods != null)
		{
			RulesElementMod* next = ch->mods->next;
			free(ch->mods);
			ch->mods = next;
		}
		FreeCharStats(ch);
		FreeStringList(ch->text_strings, true);
		FreeStringList(ch->level_strings, false);
		free(ch);
	}

	/// <summary>
	/// Detaches a preserved character from the shared database and string table: the levels at
	/// which it took elements, its text strings and its stats. RelinkCharacter puts them back.
	/// </summary>
	internal static void UnlinkCharacter(D20Character* ch)
	{
		for (CharElement* e = ch->elements; e != null; e = e->next)
		{
			if (GetCharElementRules(e) != null)
			{
				e->saved_level = GetCharElementRules(e)->level;
				GetCharElementRules(e)->level = 0;
			}
		}
		for (CharString* s = ch->text_strings; s != null; s = s->next)
			GetStringTableEntry(&s->key)->text_string = null;
		LinkCharStats(ch, false);
	}

	internal static void RelinkCharacter(D20Character* ch)
	{
		for (CharElement* e = ch->elements; e != null; e = e->next)
		{
			if (GetCharElementRules(e) != null)
			{
				GetCharElementRules(e)->level = e->saved_level;
				GetCharElementRules(e)->element = e;
			}
		}
		for (CharString* s = ch->text_strings; s != null; s = s->next)
			GetStringTableEntry(&s->key)->text_string = s;
		LinkCharStats(ch, true);
	}

	/// <summary>
	/// The string of that key in a list of per-level strings (keys are table strings, so the
	/// match ignores case).
	/// </summary>
	internal static CharString** FindStringInList(CharString** list, char* key)
	{
		while (*list != null && (*list)->key.text != key)
			list = &(*list)->next;
		return list;
	}

	/// <summary>
	/// Sets, replaces or (value null) removes a string of the list. A linked list is the
	/// character's text strings, whose table entries point at them.
	/// </summary>
	internal static void SetStringInList(StringTableStruct* table, CharString** list, string key, string value, bool linked)
	{
		char* k = InternString(table, key);
		CharString** link = FindStringInList(list, k);
		CharString* s = *link;
		if (value == null)
		{
			if (s != null)
			{
				*link = s->next;
				s->next = null;
				if (linked)
					FreeCharString(s);
				else
					FreeStringList(s, false);
			}
			return;
		}
		char* text = StrdupManaged(value);
		if (s == null)
		{
			s = (CharString*)malloc(sizeof(CharString));
			memset(s, 0, sizeof(CharString));
			s->key.text = k;
			*link = s;
			if (linked)
				GetStringTableEntry(&s->key)->text_string = s;
		}
		free(s->text);
		s->text = text;
	}

	/// <summary>
	/// Writes text to a file opened by the workspace's Save.
	/// </summary>
	internal static void WriteText(_iobuf* fp, string text)
	{
		((TextWriter)GCHandle.FromIntPtr(fp->writer).Target).Write(text);
	}

	internal static string ElementAttrs(RulesElement* elem, string idAttribute)
	{
		return XmlAttr(RULE.NAME, GetStringTableValue(&elem->name)) +
			XmlAttr(RULE.TYPE, (elem->type == null) ? "" : new string(elem->type->name)) +
			XmlAttr(idAttribute, GetStringTableValue(&elem->MR_ID));
	}

	internal static string XmlAttr(string name, string value)
	{
		return " " + name + "=\"" + System.Security.SecurityElement.Escape(value ?? "") + "\"";
	}
}
