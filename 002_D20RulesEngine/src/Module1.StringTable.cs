/*
 * Implements a string table made of a fixed number of hash buckets. Each bucket is the root of a
 * binary search tree of entries, and each entry's text is stored directly after the entry struct.
 * Lookup first normalizes curly apostrophes, then hashes case-insensitively, then walks the tree
 * with a case-insensitive compare and can insert a new entry where the walk stops. Freeing removes
 * every node, while clearing keeps the nodes and drops their per-entry data. The same partial
 * class also holds helpers for rule lists, XML tag and parser state, and file hashing.
 */
using D20RulesEngine;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
	/// <summary>
	/// Frees a node's two children first, then the node itself; an entry's left and right fields
	/// are its child links.
	/// </summary>
	internal static void FreeEntryTree(StringTableEntryStruct * entry)
	{
		if (entry->left != null)
		{
			FreeEntryTree(entry->left);
		}
		if (entry->right != null)
		{
			FreeEntryTree(entry->right);
		}
		free(entry);
	}

	internal static void FreeStringTable(StringTableStruct * table)
	{
		if (table != null)
		{
			// roots is read as an array of BucketCount tree roots, and empty buckets are skipped.
			StringTableEntryStruct** chain = (StringTableEntryStruct**)table->roots;
			for (uint i = 0u; i < StringTableStruct.BucketCount; i++)
			{
				if (chain[i] != null)
				{
					FreeEntryTree(chain[i]);
				}
			}
			// The table struct is freed after its trees; entry text lives inside each entry, so it
			// needs no separate free.
			free(table);
		}
	}

	/// <summary>
	/// Clears the elements, stat and stat cache of every node but keeps the nodes and their
	/// strings, so later lookups still find the same entries.
	/// </summary>
	internal static void ClearEntryTree(StringTableEntryStruct * entry)
	{
		if (entry->left != null)
		{
			ClearEntryTree(entry->left);
		}
		if (entry->right != null)
		{
			ClearEntryTree(entry->right);
		}
		entry->elements = null;
		entry->stat_cache = null;
		entry->stat_name = null;
	}

	internal static void ClearStringTable(StringTableStruct * table)
	{
		if (table != null)
		{
			StringTableEntryStruct** chain = (StringTableEntryStruct**)table->roots;
			for (uint i = 0u; i < StringTableStruct.BucketCount; i++)
			{
				if (chain[i] != null)
				{
					ClearEntryTree(chain[i]);
				}
			}
		}
	}

	internal static int CompareEntry(char* str, StringTableEntryStruct * entry, uint length)
	{
		// The entry's text starts right after the struct, so entry + 1 points at it.
		char* value = (char*)(entry + 1);
		int cmp = _wcsnicmp(str, value, length);
		if (cmp != 0)
		{
			return cmp;
		}
		// Ties on the prefix are broken by length: searching "Fire" (4) against "fireball"
		// compares equal, then returns -1 because 4 < 8.
		uint entryLength = wcslen(value);
		if (length > entryLength)
		{
			return 1;
		}
		if (length < entryLength)
		{
			return -1;
		}
		return 0;
	}

	internal static uint HashBucket(char* str, uint length)
	{
		// The djb2 recurrence n*33 + c runs over lowercased characters, so case variants share a
		// bucket. For example, "A" gives 5381*33 + 97 = 177670 before the modulo.
		uint  n = 5381u;
		while (true)
		{
			uint num4 = length;
			length--;
			// The counter is tested before it is decremented, so exactly length characters are
			// read; length 0 returns 5381 % BucketCount.
			if (num4 <= 0u)
			{
				break;
			}
			char c = *str;
			str++;
			int lower = (int)towlower((ushort)c);
			n = (n << 5) + n + (uint)lower;
		}
		return n % StringTableStruct.BucketCount;
	}

	internal static StringTableEntryStruct * FindOrAddEntry(StringTableStruct * table, char* str, uint length, bool search_only)
	{
		StringTableEntryStruct* result;
		// Right single quotes are rewritten in the caller's buffer before hashing, so both
		// apostrophe forms find the same entry. The buffer is changed even on a search-only call.
		for (uint i = 0u; i < length; i++)
		{
			if (str[i] == '\u2019')
			{
				str[i] = '\'';
			}
		}
		uint bucket = HashBucket(str, length);
		// slot holds the address of the link being followed, so when the walk ends on null it is
		// exactly where a new entry must be hooked in.
		StringTableEntryStruct** slot = (StringTableEntryStruct**)table->roots + bucket;
		while (*slot != null)
		{
			int cmp = CompareEntry(str, *slot, length);
			if (cmp == 0)
			{
				result = *slot;
				return result;
			}
			StringTableEntryStruct** next;
			if (cmp < 0)
			{
				next = &(*slot)->left;
			}
			else
			{
				next = &(*slot)->right;
			}
			slot = next;
		}
		// A search-only miss returns null; otherwise the new entry is linked as a leaf where the
		// search stopped.
		if (search_only)
		{
			result = null;
		}
		else
		{
			*slot = CreateEntry(table, str, length);
			result = *slot;
		}
		return result;
	}


	internal static StringTableEntryStruct * FindOrAddEntry(StringTableStruct * table, char* str, uint length)
	{
		return FindOrAddEntry(table, str, length, false);
	}

	internal static StringTableEntryStruct * FindEntry(StringTableStruct * table, char* str, uint len)
	{
		return FindOrAddEntry(table, str, len, true);
	}

	internal static StringTableEntryStruct * FindOrAddEntry(StringTableStruct * table, char* str)
	{
		// The length comes from wcslen, so str must be null-terminated.
		return FindOrAddEntry(table, str, wcslen(str));
	}

	internal static char* GetEntryString(StringTableStruct * table, char* str)
	{
		char* result;
		StringTableEntryStruct* ptr = FindOrAddEntry(table, str);
		if (ptr != null)
		{
			// Returns the text stored after the entry, not the caller's str.
			result = (char*)(ptr + 1);
		}
		else
		{
			result = null;
		}
		return result;
	}

	internal static char* GetEntryString(StringTableStruct * table, char* str, uint length)
	{
		char* result;
		StringTableEntryStruct* ptr = FindOrAddEntry(table, str, length);
		if (ptr != null)
		{
			result = (char*)(ptr + 1);
		}
		else
		{
			result = null;
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AddRule(CharLevel * level, InternalRule * rule)
	{
		InternalRule* ptr;
		InternalRule* last = null;
		// Walks to the end of the hit die element's rule list and appends there, keeping insertion
		// order. An empty list takes the rule as its head. The result is true on every path.
		ptr = GetCharElementRules(level->hit_die)->rules;
		while (ptr != null)
		{
			last = ptr;
			ptr = ptr->next;
		}
		rule->next = null;
		if (last != null)
		{
			last->next = rule;
		}
		else
		{
			GetCharElementRules(level->hit_die)->rules = rule;
		}
		return true;
	}

	internal static void DecrementDepth(D20XML.XMLParse * p)
	{
		int* position = &p->position;
		// The value is decremented only when it is nonzero, so a zero position stays 0.
		if ((uint)*position > 0u)
		{
			*position = *position - 1;
		}
	}

	internal static D20XML.Tag * InitTag(D20XML.Tag * p)
	{
		p->name = null;
		p->attributes = null;
		p->is_end = 0;
		p->is_empty = 0;
		p->line = 0;
		return p;
	}

	internal static void * FreeTag(D20XML.Tag * p, uint t)
	{
		ClearTag(p);
		// Bit 0 of t decides whether the tag itself is deleted after ClearTag; without it, only
		// its contents are cleared.
		if ((t & 1) != 0)
		{
			delete(p);
		}
		return p;
	}


	[return: MarshalAs(UnmanagedType.U2)]
	internal static char ReadNonWhitespace(D20XML.XMLParse * p)
	{
		while (true)
		{
			// Returns the first character for which iswspace reports false.
			char c = ReadChar(p);
			if (iswspace(c) == 0)
			{
				return c;
			}
		}
	}

	/// <summary>
	/// Each attribute node owns two heap strings, its name and value, freed before the node; the next
	/// pointer is read before the node is freed.
	/// </summary>
	internal static void FreeAttributeList(D20XML.TagAttribute * list)
	{
		while (list != null)
		{
			D20XML.TagAttribute* next = list->next;
			if (list->name != null)
			{
				free(list->name);
			}
			if (list->value != null)
			{
				free(list->value);
			}
			free((void*)list);
			list = next;
		}
	}

	internal static void ResetTag(char** tag, D20XML.TagAttribute** attr_list)
	{
		if (*tag != null)
		{
			free(*tag);
		}
		*tag = null;
		// Both outputs are nulled after freeing, so the caller's tag and list are left empty for
		// reuse.
		FreeAttributeList(*attr_list);
		*attr_list = null;
	}

	internal static D20XML.XMLParse * InitParser(D20XML.XMLParse * p, char* filename)
	{
		p->filename = filename;
		// Lines count from 1 and columns from 0; the buffer starts as null.
		p->line = 1;
		p->column = 0;
		p->buffer = null;
		p->position = 0;
		return p;
	}

	internal static D20XML.Tag * ParseTag(D20XML.XMLParse * p)
	{
		D20XML.Tag *result2;
		// Returns null when no tag start is found, without calling ReadTag.
		bool flag = FindTagStart(p);
		result2 = null;
		if (flag)
		{
			result2 = ReadTag(p);
		}
		return result2;
	}

	/// <summary>
	/// Uses the same recurrence as HashBucket, but on raw 16-bit character values, so it is
	/// case-sensitive, and without the bucket modulo.
	/// </summary>
	internal static uint GenerateHash(char* str, uint length)
	{
		uint result;
		uint  num = 5381u;
		while (true)
		{
			uint num2 = length;
			length--;
			if (num2 <= 0u)
			{
				break;
			}
			int num3 = *(ushort *)str;
			str++;
			num = (num << 5) + num + (uint)num3;
		}
		result = num;
		return result;
	}

	internal static uint FileHash(char* filename)
	{
		D20XML.XMLParse *ptr2 = LoadXmlFile(filename);
		uint result;
		if (ptr2 == null)
		{
			result = 0u;
		}
		else
		{
			char* start = ptr2->buffer;
			int position = ptr2->position;
			// Hashes the length - position characters that start at the parser's position. A
			// result of 0 also stands for a file that failed to load.
			uint result2 = GenerateHash(start + position, (uint)(ptr2->length - position));
			if (ptr2 != null)
			{
				DestroyXmlParser(ptr2, 1u);
			}
			result = result2;
		}
		return result;
	}
}
