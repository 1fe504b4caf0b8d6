using System.Runtime.InteropServices;

// The engine's native structs, laid out for C# with named fields. The decompiled code reached
// their members at 32-bit byte offsets; each field notes the old offset ("@N") it replaces. The
// layout itself is the compiler's (pointers are 8 bytes here), so always use the names and
// sizeof, never offsets. Arrays of pointers are `fixed ulong` slots: cast on read and write.

namespace D20RulesEngine
{
	/// <summary>Rule kinds (InternalRule.rule_type) and the child-creation modes passed to eio.</summary>
	public enum RulestextOption
	{
		DYNAMIC_IFACE = 1,
		MaxLevelModify = 2,
		/// <summary>Raw 3: requires feat (ApplyRuleChildren).</summary>
		RESOLVE_REQUIRESFEAT1 = 3,
		/// <summary>Raw 4: repeated referral, repeat count in InternalRule.count.</summary>
		RESOLVE_REQUIRESFEAT2 = 4,
		/// <summary>Raw 5: referral.</summary>
		RESOLVE_REFERRAL = 5,
		PowerSwap = 6,
		/// <summary>The kind AllocInternalRule gives a new rule (user stat edits).</summary>
		STATIC_INT = 8,
		TextString = 9,	// <textstring> rule
		Drop = 10,	// <drop> rule
	}

	/// <summary>65,536 bucket roots, each a binary tree of entries.</summary>
	public unsafe struct StringTableStruct
	{
		public const int BucketCount = 65536;
		public fixed ulong roots[BucketCount];	// StringTableEntryStruct*
	}

	/// <summary>
	/// A string table entry. The entry's text (NUL-terminated UTF-16) is stored right after the
	/// struct: text = (char*)(entry + 1), entry = (StringTableEntryStruct*)text - 1.
	/// </summary>
	public unsafe struct StringTableEntryStruct
	{
		public StringTableEntryStruct* left;	// @0
		public StringTableEntryStruct* right;	// @4
		public RulesElement* elements;	// @8 elements of this name, chained by RulesElement.next
		public D20Stat* stat_name;	// @12 the stat of this name (cleared with the table)
		public void* stat_cache;	// @16 per-update value (cleared with the table)
		public CharString* text_string;	// @24 the character's text string of this key
	}

	public unsafe struct D20Type
	{
		public D20Type* left;	// @0
		public D20Type* right;	// @4
		public char* name;	// @12
	}

	/// <summary>A type's element table; RulesElement.filled_size is an element's index in it.</summary>
	public unsafe struct RulesTypeDB
	{
		public RulesTypeDB* next;	// @0
		public D20Type* type;
		public RulesElement** elements;
		public uint capacity;
		public int count;	// @16
	}

	public unsafe struct RulesDB
	{
		public RulesTypeDB* types;	// @8 chain of the type tables
		public RulesTypeDB* extra_types;	// @12 table of custom/house-rule elements
		public D20Type* type_level;	// @36 (names are numbers: a category's number)
		public D20Type* type_feat;	// @32 (prerequisite names, by prefix)
		public D20Type* type_class;	// @64
		public D20Type* type_hybridclass;	// @68
		public D20Type* type_classbuild;
		public D20Type* type_classfeature;
		public D20Type* type_paragonpath;	// @72
		public D20Type* type_epicdestiny;	// @80 (tried before paragon path and class for the title)
		public D20Type* type_race;	// @76
		public D20Type* type_racialtrait;
		public D20Type* type_flexbonus;
		public D20Type* type_skill;
		public D20Type* type_skillusage;
		public D20Type* type_skilltrain;
		public D20Type* type_power;	// @40
		public D20Type* type_replace;
		public D20Type* type_information;
		public D20Type* type_deity;
		public D20Type* type_score;
		public D20Type* type_abilinc;
		public D20Type* type_ritual;
		public D20Type* type_ritscroll;
		public D20Type* type_language;
		public D20Type* type_vision;
		public D20Type* type_alignment;
		public D20Type* type_gender;
		public D20Type* type_size;
		public D20Type* type_prof;
		public D20Type* type_armor;
		public D20Type* type_gear;
		public D20Type* type_weapon;	// @156
		public D20Type* type_magicitem;
		public D20Type* type_itemset;
		public D20Type* type_itemsetbenefit;
		public D20Type* type_campaign;
		public D20Type* type_background;
		public D20Type* type_companion;
		public D20Type* type_familiar;
		public D20Type* type_godfragment;
		public D20Type* type_tree;	// root of the D20Type name tree
		public PrereqBlock* prereqs;	// newest block of prerequisite nodes (NewPrereq), chained back by prev
	}

	public unsafe struct RulesElement
	{
		public const int MaxCategories = 128;
		public RulesTypeDB* type_db;	// @0 the table holding the element
		public uint filled_size;	// @4 index in that table
		public RulesElement* next;	// @8 next element of the same name
		public int level;	// @12 level at which the character takes it, 0 = none
		public StringTableStr category;	// @16
		public StringTableStr short_description;	// @20
		public byte restricted;	// @24 set by a campaign
		public sbyte houserule;	// @25
		public byte custom;
		public StringTableStr prerequisites;	// @28
		public StringTableStr prereq_text;	// @36
		public StringTableStr name;	// @40
		public StringTableStr MR_ID;	// @44
		public StringTableStr description;	// @48
		public StringTableStr source;	// @52
		public StringTableStr url;	// @56
		public StringTableStr text60;	// @60
		public D20Type* type;	// @64
		public Prereq* internal_prereqs;	// @68
		public StringTableStr text72;	// @72
		public StringTableStr text76;	// @76
		public InternalRule* rules;	// @80
		public int specific_count;
		public StringTableStr* specific_fields;	// @88 malloc'd
		public StringTableStr* specific_values;	// @92 malloc'd
		public StringTableStr text96;	// @96
		public fixed ulong categories[MaxCategories];	// @100 RulesElement*
		public int category_count;	// @612
		public CharElement* element;	// the character's element for it
	}

	public unsafe struct InternalRule
	{
		public InternalRule* next;	// @0
		public RulestextOption rule_type;	// @4
		public StringTableStr comment;	// @8
		public StringTableStr name;	// @12
		public D20Type* type;	// @16
		public StringTableStr arg;
		public StringTableStr setTextField;
		public StringTableStr setTextValue;
		public StringTableStr indefaults;
		public StringTableStr requires;
		public StringTableStr new_power_name;
		public int atlevel_min;
		public int atlevel_max;
		public int count;	// @584 repeat count of a repeated referral
		public StringTableStr primary;	// @632
		public StringTableStr secondary;	// @1168
		public byte retrain;
		public byte existing;	// @1729
	}

	public unsafe struct Prereq
	{
		public Prereq* left;	// @0
		public Prereq* right;	// @4
		public byte and;	// @8 true = AND node, false = OR node
		public RulesElement* element;	// @12
		public byte negate;	// @16
		public int ability;	// @20 score index
		public uint ability_min;	// @24
		public uint levelMin;	// @28
	}

	public unsafe struct PrereqBlock
	{
		public PrereqBlock* prev;	// @0
		public int count;	// @4
	}

	public unsafe struct Category
	{
		public const int MaxItems = 64;
		public fixed ulong items[MaxItems];	// @0 RulesElement*
		public fixed int flags[MaxItems];	// @256 bit 1 = '|' after, bit 2 = '!' before
		public int count;	// @512
		public int number;	// @516
		public byte plus;	// @520
	}

	public unsafe struct CategoryMatch
	{
		public Category category;	// @0
		public fixed byte flags[5];	// @524..528
	}

	public unsafe struct AbilityBlock
	{
		public const int MaxScores = 64;
		public int count;	// @0
		public fixed int score[MaxScores];	// @4
		public fixed ulong name[MaxScores];	// @260 char*
	}

	public unsafe struct D20Stat
	{
		public StringTableStr name; public D20StatAdd* adds; public D20Stat* next; public int @base; public int busy;	// a character's stat: score base + its adds
	}

	public unsafe struct D20StatAdd
	{
		public D20StatAdd* next;
		public CharElement* element;
		public StringTableStr type;
		public StringTableStr condition;
		public int addend;	// @40
		public D20Stat* derived_stat;	// @44
		public byte addend_is_abilmod;	// @48
		public byte abilmod_min_one;	// @49 raise the modifier to at least 1
		public D20Stat* stat; public CharLevel* level; public int atlevel_min, atlevel_max; public StringTableStr requires;	// the stat added to, the level it comes from, and the statadd rule's level range and requirements
	}

	public unsafe struct StatMax
	{
		public StringTableStr type;	// @0
		public int value;	// @4
		public sbyte has_value;	// @8
	}

	/// <summary>The character's options engine (embedded in D20Character; refreshed on update).</summary>
	public unsafe struct OptionsEngine
	{
	}

	public unsafe struct D20Character
	{
		public const int MaxLevel = 30;
		public int level_num;	// @8 current level number
		public CharLevel* levels;	// @12
		public CharLevel* current_level;	// @16 end mark of the shown levels
		public CharElement* elements;	// @24
		public D20Choice* choices;	// @552
		public CharLoot* cloot_tmp;	// @564
		public CharLoot* loot;
		public RulesElementMod* mods;	// @572 per-character field overrides
		public CharElement* grabbag;	// @576
		public D20Stat* stats;	// the character's stats (linked into the string table while it is current)
		public byte dirty;	// @592
		public byte complete;
		public byte legal;
		public byte no_legality_check;
		public int update_counter;
		public int all_use_count;
		public AbilityBlock scores;
		public OptionsEngine options_engine;
		public RulesElement* level_gate;	// @2196 must be takeable for a level-granted pick
		public RulesElement* class_gate;	// @2208 must be takeable for a class-granted pick
		public CharString* text_strings;	// the character's text strings
		public CharString* level_strings;	// per-level strings of the whole character (null level)
		public RulesElement* class_elem;	// @2212 the element whose children are class picks
		public fixed int level_scores[(MaxLevel + 1) * 6];	// @2216 [level_num][6] ability scores

		public uint score_count => (uint)scores.count;
		public int* score { get { fixed (int* p = scores.score) return p; } }
		public char** score_name { get { fixed (ulong* p = scores.name) return (char**)p; } }
	}

	public unsafe struct CharLevel
	{
		public CharLevel* next;	// @4
		public int level_num;	// @12
		public CharElement* hit_die;	// @20
		public CharElement* skill_points;	// @24
		public CharString* strings;	// this level's per-level strings
	}

	/// <summary>60 bytes on 32-bit, zeroed by InitCharElement.</summary>
	public unsafe struct CharElement
	{
		public CharElement* sibling;	// @0 next child of the same parent
		public CharElement* next;	// @4 next in the character's list
		public CharElement* parent;	// @8
		public sbyte replaced;	// @12
		public int reserved16;	// @16 zeroed only
		public sbyte reserved20;	// @20 zeroed only
		public D20Character* owner;	// @24
		public CharLevel* level;	// @28
		public int reserved32;	// @32 zeroed only
		public int reserved36;	// @36 zeroed only
		public sbyte correct;	// @40 1 at init
		public CharElement* children;	// @44 first child
		public int reserved48;	// @48 zeroed only
		public D20Choice* choice;	// @52
		public RulesElement* rules;	// @56
		public InternalRule* rule; public RulesElement* applied;	// rule that made this child slot; rules element last applied
		public int saved_level;	// rules->level kept while the character is unlinked
	}

	public unsafe struct CharLoot
	{
		public CharLoot* next;	// @0
		public CharElement* base_elem;	// @12
		public CharElement* enchant_elem;	// @16
		public int count;	// @20
		public int equip_count;	// @24
		public double weight;	// -1 = computed
		public byte is_silver;
		public byte show_power_card;
		public byte base_houserule;
		public byte verylame;
		public StringTableStr augment_of;
	}

	public unsafe struct D20Choice
	{
		public D20Choice* prev;	// @0
		public D20Choice* next;	// @4
		public StringTableStr name;	// @8
		public CharElement* parent;	// @12
		public bool optional;	// @16
		public RulesTypeDB* type_db;	// @20
		public byte existing;	// @24
		public int index;	// @28 -1 = none
		public RulesElement* element;	// @32 set directly
		public void* buffer1;	// @36 malloc'd
		public void* buffer2;	// @40 malloc'd
		public void* buffer3;	// @44 malloc'd
		public int lose_count;	// @48
		public int chosen;	// @52
		public CharElement* lose;	// @56 chosen to lose
		public CategoryMatch match;	// @60
		public StringTableStr category;	// @592
		public CharElement* chelem;	// @596
		public InternalRule* rule;	// @600
	}

	public unsafe struct RulesElementMod
	{
		public RulesElementMod* next;	// @0
		public RulesElement* element;	// @4
		public StringTableStr field;	// @8
		public StringTableStr value;	// @12
	}

	public unsafe struct RulesElementArray
	{
		public int count;	// @0
		public int capacity;	// @4
		public RulesElement** items;	// @8
	}

	public unsafe struct PreserveInfo
	{
		public int level;	// @0
		public fixed int child_levels[6];	// @4
	}

	public unsafe struct CharString
	{
		public CharString* next;	// @0 list link
		public StringTableStr key;	// @8
		public char* text;	// @12
	}

	public unsafe struct LineParse
	{
		public char* text;	public uint length;	public uint position;	public char sep;	// the text being split, its length, the read position and the separator (InitLineParse)
	}

	public unsafe struct CharElemLink
	{
	}

	public unsafe struct CharStatLink
	{
	}
}

namespace D20XML
{
	public unsafe struct XMLParse
	{
		public char* filename;	// @0
		public int line;	// @4 starts at 1
		public int column;	// @8
		public char* buffer;	// @524 the whole file, from Marshal.AllocHGlobal
		public int position;	// @528
		public int length;	// @532
	}

	/// <summary>20 bytes on 32-bit, zeroed by InitTag; ClearTag resets name and attributes.</summary>
	public unsafe struct Tag
	{
		public char* name;
		public TagAttribute* attributes;
		public int is_end;
		public int is_empty;
		public int line;
	}

	public unsafe struct TagAttribute
	{
		public TagAttribute* next;	// @0
		public char* name;	// [1] heap string
		public char* value;	// [2] heap string
	}
}

namespace std
{
	/// <summary>A list of StatMax* (the bonus types of a stat or power).</summary>
	public unsafe partial struct BonusList
	{
		public ListNodeTypes._Node* head;	// @20
		public uint size;	// @24
	}

	public unsafe partial struct KeywordSet
	{
	}
}

/// <summary>A growable UTF-16 buffer.</summary>
public unsafe struct GrowingString
{
	public byte borrowed;	// @0 non-zero = the buffer is not owned
	public char* buffer;	// @4
	public uint length;	// @8
	public uint capacity;	// @12
}

/// <summary>The C runtime's FILE.</summary>
public unsafe struct _iobuf
{
	public System.IntPtr writer;	// GCHandle of the System.IO.TextWriter the file is written through
}
