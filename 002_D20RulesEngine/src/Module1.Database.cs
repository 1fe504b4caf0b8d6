using D20RulesEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

// The rules database: the XML reader's missing parts, string table entries, types, elements,
// categories and prerequisites, and the loader that builds a RulesDB from the rules file.
internal unsafe partial class Module1
{
	private const int PrereqsPerBlock = 64;

	/// <summary>
	/// A new table entry: the header, zeroed, followed by a NUL-terminated copy of the text.
	/// </summary>
	internal static StringTableEntryStruct* CreateEntry(StringTableStruct* table, char* str, uint length)
	{
		StringTableEntryStruct* entry = (StringTableEntryStruct*)malloc(sizeof(StringTableEntryStruct) + (length + 1) * 2);
		if (entry == null)
			return null;
		memset(entry, 0, sizeof(StringTableEntryStruct));
		char* text = (char*)(entry + 1);
		for (uint i = 0; i < length; i++)
			text[i] = str[i];
		text[length] = '\0';
		return entry;
	}

	/// <summary>
	/// A native copy of a managed string, released with free; null for null.
	/// </summary>
	internal static char* StrdupManaged(string s)
	{
		if (s == null)
			return null;
		char* copy = (char*)malloc((s.Length + 1) * 2);
		if (copy == null)
			return null;
		for (int i = 0; i < s.Length; i++)
			copy[i] = s[i];
		copy[s.Length] = '\0';
		return copy;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AppendGrowingChars(GrowingString* p, char* str, uint len)
	{
		if (p->borrowed != 0)
			return false;
		if (p->length + len + 1 > p->capacity)
		{
			uint capacity = (p->length + len + 1) * 2;
			char* buffer = (char*)realloc(p->buffer, capacity * 2);
			if (buffer == null)
				return false;
			p->buffer = buffer;
			p->capacity = capacity;
		}
		for (uint i = 0; i < len; i++)
			p->buffer[p->length++] = str[i];
		p->buffer[p->length] = '\0';
		return true;
	}

	internal static void AppendCharToGrowingString(GrowingString* p, char c)
	{
		AppendGrowingChars(p, &c, 1);
	}

	internal static void AppendNumberToGrowingString(GrowingString* p, int n)
	{
		fixed (char* s = n.ToString())
			AppendGrowingChars(p, s, (uint)n.ToString().Length);
	}

	internal static LineParse* InitLineParse(LineParse* p, char* input, uint len, char sep)
	{
		p->text = input;
		p->length = len;
		p->position = 0;
		p->sep = sep;
		return p;
	}

	// ---------- XML reader ----------

	/// <summary>
	/// Reads the whole file into the parser's buffer; null when it cannot be read.
	/// </summary>
	internal static D20XML.XMLParse* LoadXmlFile(char* filename)
	{
		string text;
		try
		{
			text = File.ReadAllText(new string(filename));
		}
		catch (Exception)
		{
			return null;
		}
		D20XML.XMLParse* p = (D20XML.XMLParse*)malloc(sizeof(D20XML.XMLParse));
		if (p == null)
			return null;
		InitParser(p, filename);
		p->buffer = StrdupManaged(text);
		p->length = text.Length;
		return p;
	}

	[return: MarshalAs(UnmanagedType.U2)]
	internal static char ReadChar(D20XML.XMLParse* p)
	{
		if (p->position >= p->length)
			return '\0';
		char c = p->buffer[p->position++];
		if (c == '\n')
			p->line++;
		return c;
	}

	/// <summary>
	/// Moves past the next '<' that opens a tag, skipping text, the XML declaration, processing
	/// instructions and comments; false at the end of the file.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool FindTagStart(D20XML.XMLParse* p)
	{
		while (true)
		{
			char c;
			while ((c = ReadChar(p)) != '<')
			{
				if (c == '\0')
					return false;
			}
			c = ReadChar(p);
			if (c != '?' && c != '!')
			{
				DecrementDepth(p);
				return true;
			}
			// Skip to the end of the declaration or comment ("-->" for a comment).
			bool comment = c == '!' && p->position < p->length && p->buffer[p->position] == '-';
			char before = '\0', last = '\0';
			while ((c = ReadChar(p)) != '>' || (comment && (before != '-' || last != '-')))
			{
				if (c == '\0')
					return false;
				before = last;
				last = c;
			}
		}
	}

	/// <summary>
	/// Reads a tag after its '<': name, attributes, and whether it ends or is empty. Null for a
	/// malformed tag.
	/// </summary>
	internal static D20XML.Tag* ReadTag(D20XML.XMLParse* p)
	{
		D20XML.Tag* tag = (D20XML.Tag*)malloc(sizeof(D20XML.Tag));
		if (tag == null)
			return null;
		InitTag(tag);
		tag->line = p->line;
		char c = ReadChar(p);
		if (c == '/')
		{
			tag->is_end = 1;
			c = ReadChar(p);
		}
		StringBuilder name = new StringBuilder();
		while (c != '\0' && c != '>' && c != '/' && iswspace(c) == 0)
		{
			name.Append(c);
			c = ReadChar(p);
		}
		tag->name = StrdupManaged(name.ToString());
		while (true)
		{
			if (iswspace(c) != 0)
				c = ReadNonWhitespace(p);
			if (c == '>')
				break;
			if (c == '/')
			{
				tag->is_empty = 1;
				c = ReadChar(p);
				continue;
			}
			StringBuilder attr = new StringBuilder();
			while (c != '\0' && c != '=' && iswspace(c) == 0)
			{
				attr.Append(c);
				c = ReadChar(p);
			}
			if (iswspace(c) != 0)
				c = ReadNonWhitespace(p);
			char quote = (c == '=') ? ReadNonWhitespace(p) : '\0';
			if (name.Length == 0 || attr.Length == 0 || (quote != '"' && quote != '\''))
			{
				FreeTag(tag, 1);
				return null;
			}
			StringBuilder value = new StringBuilder();
			while ((c = ReadChar(p)) != quote)
			{
				if (c == '\0')
				{
					FreeTag(tag, 1);
					return null;
				}
				value.Append(c);
			}
			D20XML.TagAttribute* a = (D20XML.TagAttribute*)malloc(sizeof(D20XML.TagAttribute));
			a->name = StrdupManaged(attr.ToString());
			a->value = StrdupManaged(System.Net.WebUtility.HtmlDecode(value.ToString()));
			a->next = tag->attributes;
			tag->attributes = a;
			c = ReadChar(p);
		}
		return tag;
	}

	internal static void ClearTag(D20XML.Tag* p)
	{
		ResetTag(&p->name, &p->attributes);
	}

	/// <summary>
	/// The text up to the next tag, entities decoded and trimmed.
	/// </summary>
	internal static string ReadXmlText(D20XML.XMLParse* p)
	{
		StringBuilder text = new StringBuilder();
		char c;
		while ((c = ReadChar(p)) != '<' && c != '\0')
			text.Append(c);
		if (c == '<')
			DecrementDepth(p);
		return System.Net.WebUtility.HtmlDecode(text.ToString()).Trim();
	}

	internal static string TagName(D20XML.Tag* tag)
	{
		return new string(tag->name);
	}

	internal static string TagAttribute(D20XML.Tag* tag, string name)
	{
		for (D20XML.TagAttribute* a = tag->attributes; a != null; a = a->next)
		{
			if (string.Equals(new string(a->name), name, StringComparison.OrdinalIgnoreCase))
				return new string(a->value);
		}
		return null;
	}

	// ---------- Types ----------

	/// <summary>
	/// Finds a type by name (case-insensitive) in the database's type tree; null if there is none.
	/// </summary>
	internal static D20Type* LookupTypeByName(D20Workspace ws, char* name, uint len)
	{
		return (ws.db == null) ? null : *FindTypeSlot(ws.db, name, len);
	}

	internal static D20Type** FindTypeSlot(RulesDB* db, char* name, uint len)
	{
		D20Type** slot = &db->type_tree;
		while (*slot != null)
		{
			int cmp = _wcsnicmp(name, (*slot)->name, len);
			if (cmp == 0 && (*slot)->name[len] == '\0')
				break;
			slot = (cmp < 0 || cmp == 0) ? &(*slot)->left : &(*slot)->right;
		}
		return slot;
	}

	/// <summary>
	/// The type of that name, created (with its element table) when it is new.
	/// </summary>
	internal static D20Type* MakeD20Type(RulesDB* db, StringTableStruct* table, char* name, uint len)
	{
		D20Type** slot = FindTypeSlot(db, name, len);
		if (*slot != null)
			return *slot;
		D20Type* type = (D20Type*)malloc(sizeof(D20Type));
		RulesTypeDB* tdb = (RulesTypeDB*)malloc(sizeof(RulesTypeDB));
		if (type == null || tdb == null)
			return null;
		memset(type, 0, sizeof(D20Type));
		memset(tdb, 0, sizeof(RulesTypeDB));
		type->name = GetEntryString(table, name, len);
		tdb->type = type;
		RulesTypeDB** last = &db->types;
		while (*last != null)
			last = &(*last)->next;
		*last = tdb;
		*slot = type;
		return type;
	}

	internal static D20Type* MakeD20Type(RulesDB* db, StringTableStruct* table, string name)
	{
		fixed (char* c = name)
			return MakeD20Type(db, table, c, (uint)name.Length);
	}

	internal static RulesTypeDB* FindTypeDB(RulesDB* db, D20Type* type)
	{
		RulesTypeDB* t = db->types;
		while (t != null && t->type != type)
			t = t->next;
		return t;
	}

	// ---------- Elements ----------

	/// <summary>
	/// A new, zeroed element of the type, added at the end of the type's table; table_index is
	/// its index there.
	/// </summary>
	internal static RulesElement* NewRulesElement(RulesDB* db, StringTableStruct* table, D20Type* type, string name, string id)
	{
		RulesTypeDB* tdb = FindTypeDB(db, type);
		RulesElement* elem = (RulesElement*)malloc(sizeof(RulesElement));
		if (tdb == null || elem == null)
			return null;
		memset(elem, 0, sizeof(RulesElement));
		if ((uint)tdb->count >= tdb->capacity)
		{
			uint capacity = tdb->capacity + 64;
			RulesElement** grown = (RulesElement**)realloc(tdb->elements, capacity * sizeof(RulesElement*));
			if (grown == null)
			{
				free(elem);
				return null;
			}
			tdb->elements = grown;
			tdb->capacity = capacity;
		}
		elem->type = type;
		elem->type_db = tdb;
		elem->table_index = (uint)tdb->count;
		tdb->elements[tdb->count++] = elem;
		SetStringTableFromString(&elem->name, name, table);
		SetStringTableFromString(&elem->MR_ID, id, table);
		return elem;
	}

	/// <summary>
	/// An element by internal id, else by name (both case-insensitive), of the type when one is
	/// given.
	/// </summary>
	internal static RulesElement* FindElementInDB(RulesDB* db, StringTableStruct* table, char* str, uint len, D20Type* type)
	{
		if (db == null || str == null)
			return null;
		StringTableStr key;
		key.text = LookupString(table, new string(str, 0, (int)len));
		if (key.text == null)
			return null;
		StringTableEntryStruct* entry = GetStringTableEntry(&key);
		for (int pass = 0; pass < 2; pass++)
		{
			for (RulesTypeDB* t = (pass == 0) ? db->types : db->extra_types; t != null; t = t->next)
			{
				for (int i = 0; i < t->count; i++)
				{
					if (GetStringTableText(&t->elements[i]->MR_ID) == key.text && (type == null || t->elements[i]->type == type))
						return t->elements[i];
				}
			}
		}
		for (RulesElement* e = entry->elements; e != null; e = e->next)
		{
			if (type == null || e->type == type)
				return e;
		}
		return null;
	}

	/// <summary>
	/// The table's copy of the string (case-insensitive), or null when the table does not hold it.
	/// </summary>
	internal static char* LookupString(StringTableStruct* table, string s)
	{
		char* copy = StrdupManaged(s);
		StringTableEntryStruct* entry = (copy == null) ? null : FindEntry(table, copy, (uint)s.Length);
		free(copy);
		return (entry == null) ? null : (char*)(entry + 1);
	}

	internal static RulesElement* FindElementByIdOrName(D20Workspace ws, char* name, D20Type* type)
	{
		return (name == null) ? null : FindElementInDB(ws.db, ws.table, name, wcslen(name), type);
	}

	/// <summary>
	/// Releases the element's rules.
	/// </summary>
	internal static void FreeElementRules(RulesElement* elem)
	{
		InternalRule* rule = elem->rules;
		while (rule != null)
		{
			InternalRule* next = rule->next;
			FreeInternalRule(rule);
			rule = next;
		}
		elem->rules = null;
	}

	/// <summary>
	/// Frees the elements of a type table and its array; the table itself stays.
	/// </summary>
	internal static void FreeTypeDbElements(RulesTypeDB* tdb)
	{
		for (int i = 0; i < tdb->count; i++)
			FreeRulesElement(tdb->elements[i]);
		free(tdb->elements);
		tdb->elements = null;
		tdb->count = 0;
		tdb->capacity = 0;
	}

	internal static void FreeRulesDB(D20Workspace ws, RulesDB* db)
	{
		ReleaseRulesDbTypes(db);
		for (int pass = 0; pass < 2; pass++)
		{
			RulesTypeDB* t = (pass == 0) ? db->types : db->extra_types;
			while (t != null)
			{
				RulesTypeDB* next = t->next;
				free(t);
				t = next;
			}
		}
		FreeD20Type(db->type_tree);
		while (db->prereqs != null)
		{
			PrereqBlock* prev = db->prereqs->prev;
			free(db->prereqs);
			db->prereqs = prev;
		}
		free(db);
		if (ws.db == db)
			ws.db = null;
	}

	// ---------- Categories ----------

	/// <summary>
	/// One trimmed item of a category list: "!" before it sets flag bit 2, a number sets the
	/// category's number ("+" after it sets plus), anything else is an element's id or name. A
	/// word that names no element becomes an element of type "Category".
	/// </summary>
	internal static void AddCategoryItem(Category* p, StringTableStruct* table, RulesDB* db, char* start, char* end)
	{
		int flags = 0;
		if (start < end && *start == '!')
		{
			flags = 2;
			start++;
		}
		if (start >= end)
			return;
		if (*start >= '0' && *start <= '9')
		{
			p->number = _wtoi(start);
			if (end[-1] == '+')
				p->plus = 1;
			return;
		}
		RulesElement* elem = FindElementInDB(db, table, start, (uint)(end - start), null);
		if (elem == null)
		{
			string word = new string(start, 0, (int)(end - start));
			elem = NewRulesElement(db, table, MakeD20Type(db, table, "Category"), word, word);
			if (elem == null)
				return;
			LinkElementToTable(null, elem);
		}
		AddCategoryElement(p, db, elem, flags);
	}

	// ---------- Prerequisites ----------

	/// <summary>
	/// A zeroed prerequisite node, allocated in blocks that are freed with the database.
	/// </summary>
	internal static Prereq* NewPrereq(RulesDB* db)
	{
		PrereqBlock* block = db->prereqs;
		if (block == null || block->count == PrereqsPerBlock)
		{
			block = (PrereqBlock*)malloc(sizeof(PrereqBlock) + PrereqsPerBlock * sizeof(Prereq));
			if (block == null)
				return null;
			InitPrereqGroup(block, db->prereqs);
			db->prereqs = block;
		}
		Prereq* node = (Prereq*)(block + 1) + block->count++;
		memset(node, 0, sizeof(Prereq));
		return node;
	}

	/// <summary>
	/// A leaf requiring the element (or, negated, its absence), joined by OR to prev when given.
	/// </summary>
	internal static Prereq* AddElementPrereq(D20Workspace ws, RulesElement* elem, bool negate, Prereq* prev, uint level)
	{
		Prereq* leaf = NewPrereq(ws.db);
		if (leaf == null)
			return prev;
		leaf->element = elem;
		leaf->negate = (byte)(negate ? 1 : 0);
		leaf->levelMin = level;
		return (prev == null) ? leaf : CreatePrereqNode(ws.db, prev, leaf, false);
	}

	internal static RulesElement* FindPrereqToken(D20Workspace ws, char* text, uint len)
	{
		return FindElementInDB(ws.db, ws.table, text, len, null);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CheckFirstPrereqToken(D20Workspace ws, char* text, uint len)
	{
		return FindPrereqToken(ws, text, len) != null;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CheckSecondPrereqToken(D20Workspace ws, char* text, uint len)
	{
		return FindPrereqToken(ws, text, len) != null;
	}

	/// <summary>
	/// Prerequisite text: terms separated by ',' must all hold, alternatives within a term are
	/// separated by " or ". A term is "Level N", an ability name and a minimum ("Wisdom 13"), an
	/// element's id or name (a leading '!' requires its absence), a name prefix of feats, or two
	/// element names ("A B", both required). Unknown terms are left out.
	/// </summary>
	internal static Prereq* BuildPrereqFromText(D20Workspace ws, RulesElement* elem, char* text, uint len, int depth)
	{
		string all = new string(text, 0, (int)len);
		Prereq* result = null;
		foreach (string term in all.Split(','))
		{
			Prereq* alternatives = null;
			foreach (string part in term.Split(new string[] { " or " }, StringSplitOptions.None))
			{
				Prereq* leaf = BuildPrereqTerm(ws, elem, part.Trim());
				if (leaf != null)
					alternatives = (alternatives == null) ? leaf : CreatePrereqNode(ws.db, alternatives, leaf, false);
			}
			if (alternatives != null)
				result = (result == null) ? alternatives : CreatePrereqNode(ws.db, result, alternatives, true);
		}
		return result;
	}

	internal static Prereq* BuildPrereqTerm(D20Workspace ws, RulesElement* elem, string term)
	{
		if (term.Length == 0)
			return null;
		string[] words = term.Split(' ');
		int number;
		if (words.Length == 2 && int.TryParse(words[1], out number))
		{
			if (string.Equals(words[0], "Level", StringComparison.OrdinalIgnoreCase))
				return AddLevelPrereq(ws.db, elem, null, (uint)number);
			int index = Array.FindIndex(ScoreNames, s => string.Equals(s, words[0], StringComparison.OrdinalIgnoreCase));
			if (index >= 0)
				return CreateAbilityPrereq(ws.db, elem, (uint)index, (uint)number);
		}
		bool negate = term[0] == '!';
		char* c = StrdupManaged(negate ? term.Substring(1) : term);
		try
		{
			RulesElement* required = FindElementByIdOrName(ws, c, null);
			if (required != null)
				return AddElementPrereq(ws, required, negate, null, 0);
			Prereq* byName = FindElementsByName(ws, c);
			return (byName != null) ? byName : ParsePrereqPair(ws, elem, c);
		}
		finally
		{
			free(c);
		}
	}

	/// <summary>
	/// The first element of the type named anywhere in the prerequisite tree.
	/// </summary>
	internal static RulesElement* FindPrereqElementOfType(Prereq* p, D20Type* type)
	{
		if (p == null)
			return null;
		if (p->element != null && p->element->type == type)
			return p->element;
		RulesElement* found = FindPrereqElementOfType(p->left, type);
		return (found != null) ? found : FindPrereqElementOfType(p->right, type);
	}

	// ---------- Element queries ----------

	/// <summary>
	/// A power that is part of another power ("_ParentPower") is shown on its parent's card, not
	/// in the power list.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsHiddenPower(RulesElement* elem)
	{
		return elem != null && SpecificValue(elem, "_ParentPower").Length > 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsBasicAttackPower(D20Workspace ws, RulesElement* elem)
	{
		return elem != null && ElementHasCategory(elem, ws.FindRulesElement("Basic Attack", null));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsParagonPath(RulesDB* db, RulesElement* elem)
	{
		return elem != null && elem->type == db->type_paragonpath;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsEpicDestiny(RulesDB* db, RulesElement* elem)
	{
		return elem != null && elem->type == db->type_epicdestiny;
	}

	/// <summary>
	/// An element whose rules element is a spellbook (by name).
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSpellbookElement(CharElement* chelem)
	{
		RulesElement* elem = GetCharElementRules(chelem);
		return elem != null && elem->name.text != null && new string(elem->name.text).IndexOf("Spellbook", StringComparison.OrdinalIgnoreCase) >= 0;
	}

	/// <summary>
	/// Prints a category match: its category's items and number.
	/// </summary>
	internal static void BuildCategoryMatchString(CategoryMatch* match, GrowingString* result, bool useNames)
	{
		BuildCategoryString(&match->category, result, useNames);
	}

	/// <summary>
	/// Sets the reference to the element's name.
	/// </summary>
	internal static StringTableStr* CopyElementNameRef(StringTableStr* p, D20Workspace ws, RulesElement* elem)
	{
		return CopyStringTableRef(p, &elem->name);
	}

	/// <summary>
	/// The text with $$CLASS and $$MULTICLASS replaced by the character's class and hybrid class;
	/// "" for no text.
	/// </summary>
	internal static string ExpandDescription(D20Workspace ws, char* text)
	{
		if (text == null)
			return "";
		string s = new string(text);
		if (ws.character != null && s.Contains("$$"))
		{
			s = s.Replace(RULE.MULTICLASSNAMEVAR, BasicName(ws, ws.db->type_hybridclass));
			s = s.Replace(RULE.CLASSNAMEVAR, BasicName(ws, ws.db->type_class));
		}
		return s;
	}

	internal static string BasicName(D20Workspace ws, D20Type* type)
	{
		CharElement* e = ws.IterateCharElements(null, type);
		return (e == null) ? "" : ws.RulesElementName(e);
	}

	/// <summary>
	/// The element's own value of a field: a specific field, or one of the element's built-in
	/// texts; "" when it has none.
	/// </summary>
	internal static string SpecificValue(RulesElement* elem, string field)
	{
		for (int i = 0; i < elem->specific_count; i++)
		{
			if (string.Equals(new string(GetStringTableText(&elem->specific_fields[i])), field, StringComparison.OrdinalIgnoreCase))
				return new string(GetStringTableText(&elem->specific_values[i]));
		}
		StringTableStr* text;
		switch (field.ToLowerInvariant())
		{
			case "name": text = &elem->name; break;
			case "internal-id": case "_internal_id": text = &elem->MR_ID; break;
			case "short description": case "short-desc": text = &elem->short_description; break;
			case "description": case "full text": text = &elem->description; break;
			case "category": case "_internal_category": text = &elem->category; break;
			case "prereqs": case "_internal_prereqs": text = &elem->prereq_text; break;
			case "prerequisite": case "print-prereqs": text = &elem->prerequisites; break;
			case "source": text = &elem->source; break;
			case "type": return (elem->type == null) ? "" : new string(elem->type->name);
			default: return "";
		}
		return (GetStringTableText(text) == null) ? "" : new string(GetStringTableText(text));
	}

	// ---------- Loader ----------

	internal static readonly string[] ScoreNames = { "Strength", "Constitution", "Dexterity", "Intelligence", "Wisdom", "Charisma" };

	/// <summary>
	/// Builds the rules database from the rules file. Null, with the reason in error, when the
	/// file is missing, malformed, or holds the rules of another game system.
	/// </summary>
	internal static RulesDB* LoadRulesDatabase(D20Workspace ws, string filename, PROGRESS progress, out string error)
	{
		char* fname = StrdupManaged(filename);
		D20XML.XMLParse* p = LoadXmlFile(fname);
		if (p == null)
		{
			free(fname);
			error = "Cannot read the rules file " + filename;
			return null;
		}
		RulesDB* db = (RulesDB*)malloc(sizeof(RulesDB));
		memset(db, 0, sizeof(RulesDB));
		ws.db = db;
		List<IntPtr> loaded = new List<IntPtr>();
		error = ReadRules(ws, p, progress, loaded);
		if (error == null)
		{
			// Categories and prerequisites may name elements that come later in the file, and
			// read the stock types (feats for a name prefix, levels for a number).
			SetStockTypes(ws, db);
			foreach (IntPtr e in loaded)
				ResolveElement(ws, (RulesElement*)e);
		}
		else
		{
			error = filename + ", line " + p->line + ": " + error;
			FreeRulesDB(ws, db);
			db = null;
		}
		DestroyXmlParser(p, 1);
		free(fname);
		ws.db = db;
		return db;
	}

	internal static string ReadRules(D20Workspace ws, D20XML.XMLParse* p, PROGRESS progress, List<IntPtr> loaded)
	{
		D20XML.Tag* tag = ParseTag(p);
		if (tag == null || TagName(tag) != RULE.D20RULES)
			return "not a rules file (no <" + RULE.D20RULES + ">)";
		string system = TagAttribute(tag, RULE.GAME_SYSTEM);
		FreeTag(tag, 1);
		if (system != ws.RulesSystem())
			return "the rules are for the game system \"" + system + "\", not \"" + ws.RulesSystem() + "\"";
		while ((tag = ParseTag(p)) != null)
		{
			string name = TagName(tag);
			bool end = tag->is_end != 0, empty = tag->is_empty != 0;
			string error = null;
			if (end && name == RULE.D20RULES)
			{
				FreeTag(tag, 1);
				return null;
			}
			if (end || name != RULE.RULES_ELEMENT)
				error = "unexpected <" + (end ? "/" : "") + name + ">";
			else
				error = ReadElement(ws, p, tag, empty, loaded);
			FreeTag(tag, 1);
			if (error != null)
				return error;
			if (progress != null)
				progress("Loading rules", (uint)p->position, (uint)p->length);
		}
		return "the file ends before </" + RULE.D20RULES + ">";
	}

	internal static string ReadElement(D20Workspace ws, D20XML.XMLParse* p, D20XML.Tag* start, bool empty, List<IntPtr> loaded)
	{
		string name = TagAttribute(start, RULE.NAME), typeName = TagAttribute(start, RULE.TYPE);
		if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(typeName))
			return "a rules element needs a name and a type";
		D20Type* type = MakeD20Type(ws.db, ws.table, typeName);
		string id = TagAttribute(start, RULE.INTERNAL_ID) ?? ("ID_" + typeName + "_" + name).ToUpperInvariant().Replace(' ', '_');
		RulesElement* elem = NewRulesElement(ws.db, ws.table, type, name, id);
		if (elem == null)
			return "out of memory";
		LinkElementToTable(ws, elem);
		loaded.Add((IntPtr)elem);
		SetStringTableFromString(&elem->source, TagAttribute(start, RULE.SOURCE), ws.table);
		List<string> fields = new List<string>(), values = new List<string>();
		InternalRule** last = &elem->rules;
		D20XML.Tag* tag;
		while (!empty)
		{
			if ((tag = ParseTag(p)) == null)
				return "the file ends inside " + name;
			string tagName = TagName(tag), text = null;
			bool end = tag->is_end != 0;
			if (!end && tag->is_empty == 0 && tagName != RULE.RULES)
				text = ReadXmlText(p);
			if (end && tagName == RULE.RULES_ELEMENT)
			{
				FreeTag(tag, 1);
				break;
			}
			StringTableStr* target = null;
			if (end || tagName == RULE.RULES)
			{
			}
			else if (tagName == RULE.CATEGORY)
				target = &elem->category;
			else if (tagName == RULE.PREREQS)
				target = &elem->prereq_text;
			else if (tagName == RULE.PRINT_PREREQS)
				target = &elem->prerequisites;
			else if (tagName == RULE.DESCRIPTION)
				target = &elem->description;
			else if (tagName == RULE.SHORT_DESC)
				target = &elem->short_description;
			else if (tagName == RULE.SPECIFIC)
			{
				fields.Add(TagAttribute(tag, RULE.NAME) ?? "");
				values.Add(text ?? "");
				if (string.Equals(fields[fields.Count - 1], RULE.SHORT_DESCRIPTION, StringComparison.OrdinalIgnoreCase))
					target = &elem->short_description;
			}
			else if (tagName != RULE.FLAVOR_TEXT)
			{
				InternalRule* rule = RuleFromTag(ws, tag);
				if (rule == null)
				{
					FreeTag(tag, 1);
					return "unknown rule <" + tagName + "> in " + name;
				}
				*last = rule;
				last = &rule->next;
			}
			if (target != null)
				SetStringTableFromString(target, text ?? "", ws.table);
			FreeTag(tag, 1);
		}
		elem->specific_count = fields.Count;
		elem->specific_fields = (StringTableStr*)malloc(sizeof(StringTableStr) * (fields.Count + 1));
		elem->specific_values = (StringTableStr*)malloc(sizeof(StringTableStr) * (fields.Count + 1));
		for (int i = 0; i < fields.Count; i++)
		{
			SetStringTableFromString(&elem->specific_fields[i], fields[i], ws.table);
			SetStringTableFromString(&elem->specific_values[i], values[i], ws.table);
		}
		return null;
	}

	/// <summary>
	/// One rule of an element's &lt;rules&gt;, in the landing the update reads (see
	/// engine-log): grant, select, statadd, textstring, modify, replace, drop, powerswap.
	/// </summary>
	internal static InternalRule* RuleFromTag(D20Workspace ws, D20XML.Tag* tag)
	{
		RulestextOption kind;
		switch (TagName(tag))
		{
			case "grant": kind = RulestextOption.RESOLVE_REQUIRESFEAT1; break;
			case "select": kind = RulestextOption.RESOLVE_REQUIRESFEAT2; break;
			case "replace": kind = RulestextOption.RESOLVE_REFERRAL; break;
			case "statadd": kind = RulestextOption.STATIC_INT; break;
			case "textstring": kind = RulestextOption.TextString; break;
			case "modify": kind = RulestextOption.MaxLevelModify; break;
			case "drop": kind = RulestextOption.Drop; break;
			case "powerswap": kind = RulestextOption.PowerSwap; break;
			default: return null;
		}
		InternalRule* rule = AllocInternalRule(ws);
		if (rule == null)
			return null;
		rule->rule_type = kind;
		StringTableStruct* table = ws.table;
		string typeName = TagAttribute(tag, RULE.TYPE), category = TagAttribute(tag, RULE.CATEGORY);
		if (typeName != null)
		{
			int colon = typeName.IndexOf(':');
			if (colon >= 0)
			{
				category = category ?? typeName.Substring(colon + 1);
				typeName = typeName.Substring(0, colon);
			}
			rule->type = MakeD20Type(ws.db, table, typeName);
		}
		SetStringTableFromString(&rule->name, TagAttribute(tag, RULE.NAME), table);
		SetStringTableFromString(&rule->comment, TagAttribute(tag, RULE.NOTE), table);
		SetStringTableFromString(&rule->requires, TagAttribute(tag, RULE.REQUIRES), table);
		SetStringTableFromString(&rule->setTextField, TagAttribute(tag, (kind == RulestextOption.STATIC_INT) ? RULE.BONUSTYPE : RULE.FIELD), table);
		SetStringTableFromString(&rule->setTextValue, (kind == RulestextOption.RESOLVE_REQUIRESFEAT2) ? category : TagAttribute(tag, RULE.VALUE), table);
		SetStringTableFromString(&rule->arg, (kind == RulestextOption.STATIC_INT) ? TagAttribute(tag, RULE.CONDITION) : (TagAttribute(tag, RULE.OPTIONAL) == "true" ? RULE.OPTIONAL : null), table);
		SetStringTableFromString(&rule->indefaults, TagAttribute(tag, "default"), table);
		SetStringTableFromString(&rule->new_power_name, TagAttribute(tag, RULE.POWERSWAP), table);
		SetStringTableFromString(&rule->secondary, TagAttribute(tag, RULE.WEARING) ?? TagAttribute(tag, RULE.NOT_WEARING), table);
		int n;
		rule->count = int.TryParse(TagAttribute(tag, RULE.NUMBER), out n) ? n : 1;
		rule->atlevel_min = int.TryParse(TagAttribute(tag, "level-min"), out n) ? n : 0;
		rule->atlevel_max = int.TryParse(TagAttribute(tag, "level-max"), out n) ? n : 0;
		rule->retrain = (byte)(TagAttribute(tag, RULE.RETRAIN) == "true" ? 1 : 0);
		rule->existing = (byte)(TagAttribute(tag, "existing") == "true" ? 1 : 0);
		return rule;
	}

	/// <summary>
	/// The second pass over an element: its categories and its prerequisite tree.
	/// </summary>
	internal static void ResolveElement(D20Workspace ws, RulesElement* elem)
	{
		Category category;
		InitCategory(&category, ws.table, ws.db, GetStringTableText(&elem->category));
		for (int i = 0; i < category.count && elem->category_count < RulesElement.MaxCategories; i++)
			elem->categories[elem->category_count++] = category.items[i];
		char* prereqs = GetStringTableText(&elem->prereq_text);
		if (prereqs != null)
			elem->internal_prereqs = BuildPrereqFromText(ws, elem, prereqs, wcslen(prereqs), 0);
	}

	/// <summary>
	/// Every type the workspace hands out exists, with or without elements in the file.
	/// </summary>
	internal static void SetStockTypes(D20Workspace ws, RulesDB* db)
	{
		StringTableStruct* t = ws.table;
		db->type_level = MakeD20Type(db, t, RULE.LEVEL);
		db->type_feat = MakeD20Type(db, t, RULE.FEAT);
		db->type_class = MakeD20Type(db, t, RULE.CLASS);
		db->type_hybridclass = MakeD20Type(db, t, RULE.HYBRID_CLASS);
		db->type_classbuild = MakeD20Type(db, t, RULE.CLASS_BUILD);
		db->type_classfeature = MakeD20Type(db, t, RULE.CLASS_FEATURE);
		db->type_paragonpath = MakeD20Type(db, t, RULE.PARAGON_PATH);
		db->type_epicdestiny = MakeD20Type(db, t, RULE.EPIC_DESTINY);
		db->type_race = MakeD20Type(db, t, RULE.RACE);
		db->type_racialtrait = MakeD20Type(db, t, RULE.RACIAL_TRAIT);
		db->type_flexbonus = MakeD20Type(db, t, RULE.RACE_ABILITY_BONUS);
		db->type_skill = MakeD20Type(db, t, RULE.SKILL);
		db->type_skillusage = MakeD20Type(db, t, RULE.SKILL_USAGE);
		db->type_skilltrain = MakeD20Type(db, t, RULE.SKILL_TRAINING);
		db->type_power = MakeD20Type(db, t, RULE.POWER);
		db->type_replace = MakeD20Type(db, t, "Replace");
		db->type_information = MakeD20Type(db, t, RULE.INFORMATION);
		db->type_deity = MakeD20Type(db, t, RULE.DEITY);
		db->type_score = MakeD20Type(db, t, RULE.ABILITY_SCORE);
		db->type_abilinc = MakeD20Type(db, t, RULE.ABILITY_INCREASE);
		db->type_ritual = MakeD20Type(db, t, RULE.RITUAL);
		db->type_ritscroll = MakeD20Type(db, t, RULE.RITUAL_SCROLL);
		db->type_language = MakeD20Type(db, t, RULE.LANGUAGE);
		db->type_vision = MakeD20Type(db, t, RULE.VISION);
		db->type_alignment = MakeD20Type(db, t, RULE.ALIGNMENT);
		db->type_gender = MakeD20Type(db, t, RULE.GENDER);
		db->type_size = MakeD20Type(db, t, RULE.SIZE);
		db->type_prof = MakeD20Type(db, t, RULE.PROFICIENCY);
		db->type_armor = MakeD20Type(db, t, RULE.ARMOR);
		db->type_gear = MakeD20Type(db, t, RULE.GEAR);
		db->type_weapon = MakeD20Type(db, t, RULE.WEAPON);
		db->type_magicitem = MakeD20Type(db, t, RULE.MAGIC_ITEM);
		db->type_itemset = MakeD20Type(db, t, RULE.ITEM_SET);
		db->type_itemsetbenefit = MakeD20Type(db, t, RULE.ITEM_SET_BENEFIT);
		db->type_campaign = MakeD20Type(db, t, RULE.CAMPAIGN);
		db->type_background = MakeD20Type(db, t, RULE.BACKGROUND);
		db->type_companion = MakeD20Type(db, t, RULE.COMPANION);
		db->type_familiar = MakeD20Type(db, t, RULE.FAMILIAR);
		db->type_godfragment = MakeD20Type(db, t, RULE.GOD_FRAGMENT);
	}
}
