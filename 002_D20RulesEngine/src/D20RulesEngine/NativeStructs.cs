using System.Runtime.InteropServices;

// The engine's native structs, laid out for C# with named fields. The layout is the compiler's
// (pointers are 8 bytes here), so always use the names and sizeof, never offsets. Arrays of
// pointers are `fixed ulong` slots: cast on read and write.

namespace D20RulesEngine
{
	/// <summary>Rule kinds (InternalRule.rule_type) and the child-creation modes passed to GetOrCreateChildSlot.</summary>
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
		public StringTableEntryStruct* left;
		public StringTableEntryStruct* right;
		public RulesElement* elements;	// elements of this name, chained by RulesElement.next
		public D20Stat* stat_name;	// the stat of this name (cleared with the table)
		public void* stat_cache;	// per-update value (cleared with the table)
		public CharString* text_string;	// the character's text string of this key
	}

	public unsafe struct D20Type
	{
		public D20Type* left;
		public D20Type* right;
		public char* name;
	}

	/// <summary>A type's element table; RulesElement.table_index is an element's index in it.</summary>
	public unsafe struct RulesTypeDB
	{
		public RulesTypeDB* next;
		public D20Type* type;
		public RulesElement** elements;
		public uint capacity;
		public int count;
	}

	public unsafe struct RulesDB
	{
		public RulesTypeDB* types;	// chain of the type tables
		public RulesTypeDB* extra_types;	// table of custom/house-rule elements
		public D20Type* type_level;	// names are numbers: a category's number
		public D20Type* type_feat;	// prerequisite names, by prefix
		public D20Type* type_class;
		public D20Type* type_hybridclass;
		public D20Type* type_classbuild;
		public D20Type* type_classfeature;
		public D20Type* type_paragonpath;
		public D20Type* type_epicdestiny;	// tried before paragon path and class for the title
		public D20Type* type_race;
		public D20Type* type_racialtrait;
		public D20Type* type_flexbonus;
		public D20Type* type_skill;
		public D20Type* type_skillusage;
		public D20Type* type_skilltrain;
		public D20Type* type_power;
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
		public D20Type* type_weapon;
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
		public RulesTypeDB* type_db;	// the table holding the element
		public uint table_index;	// index in that table
		public RulesElement* next;	// next element of the same name
		public int level;	// level at which the character takes it, 0 = none
		public StringTableStr category;
		public StringTableStr short_description;
		public byte restricted;	// set by a campaign
		public sbyte houserule;
		public byte custom;
		public StringTableStr prerequisites;
		public StringTableStr prereq_text;
		public StringTableStr name;
		public StringTableStr MR_ID;
		public StringTableStr description;
		public StringTableStr source;
		public StringTableStr url;
		public StringTableStr text60;
		public D20Type* type;
		public Prereq* internal_prereqs;
		public StringTableStr text72;
		public StringTableStr text76;
		public InternalRule* rules;
		public int specific_count;
		public StringTableStr* specific_fields;	// malloc'd
		public StringTableStr* specific_values;	// malloc'd
		public StringTableStr text96;
		public fixed ulong categories[MaxCategories];	// RulesElement*
		public int category_count;
		public CharElement* element;	// the character's element for it
	}

	public unsafe struct InternalRule
	{
		public InternalRule* next;
		public RulestextOption rule_type;
		public StringTableStr comment;
		public StringTableStr name;
		public D20Type* type;
		public StringTableStr arg;
		public StringTableStr setTextField;
		public StringTableStr setTextValue;
		public StringTableStr indefaults;
		public StringTableStr requires;
		public StringTableStr new_power_name;
		public int atlevel_min;
		public int atlevel_max;
		public int count;	// repeat count of a repeated referral
		public StringTableStr primary;
		public StringTableStr secondary;
		public byte retrain;
		public byte existing;
	}

	public unsafe struct Prereq
	{
		public Prereq* left;
		public Prereq* right;
		public byte and;	// true = AND node, false = OR node
		public RulesElement* element;
		public byte negate;
		public int ability;	// score index
		public uint ability_min;
		public uint levelMin;
	}

	public unsafe struct PrereqBlock
	{
		public PrereqBlock* prev;
		public int count;
	}

	public unsafe struct Category
	{
		public const int MaxItems = 64;
		public fixed ulong items[MaxItems];	// RulesElement*
		public fixed int flags[MaxItems];	// bit 1 = '|' after, bit 2 = '!' before
		public int count;
		public int number;
		public byte plus;
	}

	public unsafe struct CategoryMatch
	{
		public Category category;
		public fixed byte flags[5];
	}

	public unsafe struct AbilityBlock
	{
		public const int MaxScores = 64;
		public int count;
		public fixed int score[MaxScores];
		public fixed ulong name[MaxScores];	// char*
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
		public int addend;
		public D20Stat* derived_stat;
		public byte addend_is_abilmod;
		public byte abilmod_min_one;	// raise the modifier to at least 1
		public D20Stat* stat; public CharLevel* level; public int atlevel_min, atlevel_max; public StringTableStr requires;	// the stat added to, the level it comes from, and the statadd rule's level range and requirements
	}

	public unsafe struct StatMax
	{
		public StringTableStr type;
		public int value;
		public sbyte has_value;
	}

	/// <summary>The character's options engine (embedded in D20Character; refreshed on update).</summary>
	public unsafe struct OptionsEngine
	{
	}

	public unsafe struct D20Character
	{
		public const int MaxLevel = 30;
		public int level_num;	// current level number
		public CharLevel* levels;
		public CharLevel* current_level;	// end mark of the shown levels
		public CharElement* elements;
		public D20Choice* choices;
		public CharLoot* cloot_tmp;
		public CharLoot* loot;
		public RulesElementMod* mods;	// per-character field overrides
		public CharElement* grabbag;
		public D20Stat* stats;	// the character's stats (linked into the string table while it is current)
		public byte dirty;
		public byte complete;
		public byte legal;
		public byte no_legality_check;
		public int update_counter;
		public int all_use_count;
		public AbilityBlock scores;
		public OptionsEngine options_engine;
		public RulesElement* level_gate;	// must be takeable for a level-granted pick
		public RulesElement* class_gate;	// must be takeable for a class-granted pick
		public CharString* text_strings;	// the character's text strings
		public CharString* level_strings;	// per-level strings of the whole character (null level)
		public RulesElement* class_elem;	// the element whose children are class picks
		public fixed int level_scores[(MaxLevel + 1) * 6];	// [level_num][6] ability scores

		public uint score_count => (uint)scores.count;
		public int* score { get { fixed (int* p = scores.score) return p; } }
		public char** score_name { get { fixed (ulong* p = scores.name) return (char**)p; } }
	}

	public unsafe struct CharLevel
	{
		public CharLevel* next;
		public int level_num;
		public CharElement* hit_die;
		public CharElement* skill_points;
		public CharString* strings;	// this level's per-level strings
	}

	/// <summary>Zeroed by InitCharElement.</summary>
	public unsafe struct CharElement
	{
		public CharElement* sibling;	// next child of the same parent
		public CharElement* next;	// next in the character's list
		public CharElement* parent;
		public sbyte replaced;
		public int reserved16;	// zeroed only
		public sbyte reserved20;	// zeroed only
		public D20Character* owner;
		public CharLevel* level;
		public int reserved32;	// zeroed only
		public int reserved36;	// zeroed only
		public sbyte correct;	// 1 at init
		public CharElement* children;	// first child
		public int reserved48;	// zeroed only
		public D20Choice* choice;
		public RulesElement* rules;
		public InternalRule* rule; public RulesElement* applied;	// rule that made this child slot; rules element last applied
		public int saved_level;	// rules->level kept while the character is unlinked
	}

	public unsafe struct CharLoot
	{
		public CharLoot* next;
		public CharElement* base_elem;
		public CharElement* enchant_elem;
		public int count;
		public int equip_count;
		public double weight;	// -1 = computed
		public byte is_silver;
		public byte show_power_card;
		public byte base_houserule;
		public byte houserule_equipped;
		public StringTableStr augment_of;
	}

	public unsafe struct D20Choice
	{
		public D20Choice* prev;
		public D20Choice* next;
		public StringTableStr name;
		public CharElement* parent;
		public bool optional;
		public RulesTypeDB* type_db;
		public byte existing;
		public int index;	// -1 = none
		public RulesElement* element;	// set directly
		public void* buffer1;	// malloc'd
		public void* buffer2;	// malloc'd
		public void* buffer3;	// malloc'd
		public int lose_count;
		public int chosen;
		public CharElement* lose;	// chosen to lose
		public CategoryMatch match;
		public StringTableStr category;
		public CharElement* chelem;
		public InternalRule* rule;
	}

	public unsafe struct RulesElementMod
	{
		public RulesElementMod* next;
		public RulesElement* element;
		public StringTableStr field;
		public StringTableStr value;
	}

	public unsafe struct RulesElementArray
	{
		public int count;
		public int capacity;
		public RulesElement** items;
	}

	public unsafe struct PreserveInfo
	{
		public int level;
		public fixed int child_levels[6];
	}

	public unsafe struct CharString
	{
		public CharString* next;	// list link
		public StringTableStr key;
		public char* text;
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
		public char* filename;
		public int line;	// starts at 1
		public int column;
		public char* buffer;	// the whole file, from Marshal.AllocHGlobal
		public int position;
		public int length;
	}

	/// <summary>Zeroed by InitTag; ClearTag resets name and attributes.</summary>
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
		public TagAttribute* next;
		public char* name;	// heap string
		public char* value;	// heap string
	}
}

namespace std
{
	/// <summary>A list of StatMax* (the bonus types of a stat or power).</summary>
	public unsafe partial struct BonusList
	{
		public ListNodeTypes._Node* head;	// @20: the old offset the unported std list code in Module1.RulesAndStatLists still reads
		public uint size;	// @24 (likewise)
	}

	public unsafe partial struct KeywordSet
	{
	}
}

/// <summary>A growable UTF-16 buffer.</summary>
public unsafe struct GrowingString
{
	public byte borrowed;	// non-zero = the buffer is not owned
	public char* buffer;
	public uint length;
	public uint capacity;
}

/// <summary>The C runtime's FILE.</summary>
public unsafe struct _iobuf
{
	public System.IntPtr writer;	// GCHandle of the System.IO.TextWriter the file is written through
}
