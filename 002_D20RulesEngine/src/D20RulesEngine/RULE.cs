using System;

namespace D20RulesEngine
{
	/// <summary>
	/// Keywords used by the __rules engine_.
	/// </summary>
	public class RULE
	{
		/// <summary>
		/// For internal use only.
		/// </summary>
		public const string INTERNAL = "Internal";
		/// <summary>
		/// This is where the rules engine is told to link an ability score to something
		/// to provide a bonus {@code "statlink"}.
		/// <code>
		///  <rules>
		///	<bonus bonustype="untyped" when="ALWAYS" value="abilmod(DEXTERITY)"/>
		///  </rules>
		/// </code>
		/// Many creatures use their wisdom score as a base for their hit points this would be written 
		/// <code>
		/// <hit-point base="statlink(WISDOM)" hd-num="HALF(CHARACTERLEVEL)" hd-size="LEVELCLASS(CONSTITUTION, 4, 6, 8, 10, 12)"/>
		/// </code> 
		/// Note that herein the <hit-point> rules element is converted internally into the <bonus> element.
		/// 
		/// When the statlink bonus is applied, it is applied using the bonus type from the rules element paranet.
		/// </summary>
		public const string STATLINK = "statlink";
		/// <summary>
		/// This is where in the rules engine calculates the actual bonus from an ability score 
		/// {@code "abilmod"}.
		/// <code>
		///  <ability-score-for abil="STRENGTH" score="16"/>
		///  <bonus bonustype="untyped" when="ALWAYS" value="abilmod(STRENGTH)"/>
		/// </code>
		/// </summary>
		public const string ABILMOD = "abilmod";

		/// <summary>
		/// This is a ruleset that is used for addons that need work or are not quite legal using
		/// the current supported ruleset. Each program may pick and choose how they interpret
		/// illegal rules and when they should and should not be avoided. It's currently not used.
		/// </summary>
		public const string LEGAL = "rules-legal";
		/// <summary>
		/// This is a ruleset that is used to idenfity rules that are illegal. It is currently not
		/// used.
		/// </summary>
		public const string ILLEGAL = "houserule";

		/// <summary>
		/// Every value in this class is a const, so the compiler copies it into each assembly that
		/// uses it. Changing a value means rebuilding those assemblies too, and stored text holding
		/// the old value will no longer equal the new one.
		/// </summary>
		public const string PROFICIENCY = "Proficiency";

		/// <summary>
		/// This is used to create new character types like hybrids and pseudo classes.
		/// </summary>
		public const string PARAGON_PATH = "Paragon Path";
		/// <summary>
		/// This is used to create new character types like hybrids and pseudo classes.
		/// </summary>
		public const string EPIC_DESTINY = "Epic Destiny";
		/// <summary>
		/// This is used to create new character types like hybrids and pseudo classes.
		/// </summary>
		public const string PSEUDO_CLASS = "Pseudo Class";
		/// <summary>
		/// This is used to create new character types like hybrids and pseudo classes.
		/// </summary>
		public const string HYBRID_CLASS = "Hybrid Class";
		/// <summary>
		/// "Ability Increase" is a separate key from ABILITY_SCORE, ABILITY_SCORES and
		/// ABILITYSCORES below; none of them stands in for another.
		/// </summary>
		public const string ABILITY_INCREASE = "Ability Increase";
		/// <summary>
		/// This is used to create the various alignment RulesElement objects.
		/// </summary>
		public const string ALIGNMENT = "Alignment";
		/// <summary>
		/// This is used to create the various gender RulesElement objects.
		/// </summary>
		public const string GENDER = "Gender";
		/// <summary>
		/// Sets choices for generic string objects.
		/// </summary>
		public const string STRING = "String";
		/// <summary>
		/// Used to indicate that a rules element grants another element.  
		/// </summary>
		public const string GRANTS = "Grants";
		/// <summary>
		/// <code>
		/// &lt;crit multiplier="2" type="MULT"/&gt;
		/// &lt;crit threatrange="19-20" type="THREATRANGE"/&gt;
		/// &lt;crit value="1d8:type[Flaming]" type="ADD"/&gt;
		/// </code>
		/// </summary>
		public const string CRITICAL = "Critical";
		/// <summary>
		/// These keys contain spaces and capitals. C# string equality is exact and case-sensitive,
		/// so "character portrait" would not match.
		/// </summary>
		public const string CHARACTER_PORTRAIT = "Character Portrait";
		public const string DEFAULT_PORTRAIT = "Default Portrait";
		public const string CHAR_SAVE_FILE = "Character Save File";
		/// <summary>
		/// This is an internal name used to index an element.
		/// </summary>
		public const string DB_INTERNAL_ID = "_INTERNAL_ID";
		/// <summary>
		/// This is an internal field used to record prerequsites.
		/// </summary>
		public const string INTERNAL_PREREQS = "_INTERNAL_PREREQS";
		/// <summary>
		/// This an internal field to record the category of an element.
		/// </summary>
		public const string INTERNAL_CATEGORY = "_INTERNAL_CATEGORY";
		/// <summary>
		/// This is an internal field used to record rules.
		/// </summary>
		public const string INTERNAL_RULES = "_INTERNAL_RULES";
		/// <summary>
		/// "Requirement" differs from REQUIRES ("requires"), PREREQUISITE, PREREQS,
		/// INTERNAL_PREREQS and PRINT_PREREQS; each is its own key.
		/// </summary>
		public const string REQUIREMENT = "Requirement";
		/// <summary>
		/// <code>
		///  <prerequisite prereq="Fame" score="LEVEL * 10" type="total" />
		///  <prerequisite prereq="Influence" score="LEVEL * 10" type="total" />
		///  <prerequisite prereq="Lineage" score="2" type="total" />
		///  <prerequisite prereq="Test of Lineage" score="1" type="total" />
		///  <prerequisite prereq="Batman" score="2" type="LEVEL" />
		/// </code>
		/// </summary>
		public const string PREREQUISITE = "Prerequisite";
		/// <summary>
		/// This is a short description.
		/// </summary>
		public const string SHORT_DESCRIPTION = "Short Description";
		/// <summary>
		/// This is the full description from the book. But it is plain text stored in a string 
		/// and not a normalized rules element.
		/// </summary>
		public const string FULL_TEXT = "Full Text";
		/// <summary>
		/// This an internal atribute that keeps a reference to where the object was fetched from  
		/// localhost or the internet.
		/// </summary>
		public const string URL = "URL";
		/// <summary>
		/// This signifies the element is a beta element that may not be well tested (not used
		/// in any shipping products).
		/// </summary>
		public const string ISBETA = "IsBeta";

		/// <summary>
		/// This is collection of sub-features that should be added 
		/// after this feature is added.
		/// </summary>
		public const string SUB_FEATURES = "_PARSED_SUB_FEATURES";
		/// <summary>
		/// This shares the "_PARSED_" prefix with SUB_FEATURES and P_CLASS_FEATURES, which is
		/// singular. RELATED_ITEMS does not have that prefix.
		/// </summary>
		public const string CHILD_FEATURES = "_PARSED_CHILD_FEATURES";
		public const string RELATED_ITEMS = "_RELATED_ITEMS";
		/// <summary>
		/// SECONDARY_SPEED ("Secondary Speed") ends with this value, so an EndsWith or Contains
		/// test on "Speed" matches both.
		/// </summary>
		public const string SPEED = "Speed";

		//
		// sourcebook class and race info
		//
		/// <summary>
		/// Sourcebook character information.
		/// </summary>
		public const string CHARACTERISTICS = "Characteristics";
		/// <summary>
		/// Sourcebook character information.
		/// </summary>
		public const string PHYSICAL_QUALITIES = "Physical Qualities";
		/// <summary>
		/// Sourcebook character information.
		/// </summary>
		public const string PLAYING = "Playing";
		/// <summary>
		/// Sourcebook character information.
		/// </summary>
		public const string LANGUAGES = "Languages";
		/// <summary>
		/// Sourcebook character information.
		/// </summary>
		public const string SKILL_BONUSES = "Skill Bonuses";
		/// <summary>
		/// Sourcebook character information.
		/// </summary>
		public const string MALE_NAMES = "Male Names";
		/// <summary>
		/// Sourcebook character information.
		/// </summary>
		public const string FEMALE_NAMES = "Female Names";
		/// <summary>
		/// Sourcebook character information.
		/// </summary>
		public const string NAMES = "Names";
		/// <summary>
		/// Sourcebook character information.
		/// </summary>
		public const string ADVENTURERS = "Adventurers";
		/// <summary>
		/// Sourcebook character information.
		/// </summary>
		public const string KEY_ABILITIES = "Key Abilities";
		/// <summary>
		/// Sourcebook character information. Note that it is odd that this comes with the
		/// source book material instead of with hiery rules element.
		/// </summary>
		public const string HEALING_SURGES = "Healing Surges";
		/// <summary>
		/// Sourcebook character information.
		/// </summary>
		public const string BUILD_OPTIONS = "Build Options";
		/// <summary>
		/// Sourcebook character information.
		/// </summary>
		public const string P_CLASS_FEATURES = "_PARSED_CLASS_FEATURE";
		/// <summary>
		/// These are fixed enumerated values that describe the character's magic source,
		/// i.e., they are not normalized rules elements but a fixed set of strings:
		/// arcane / divine / primal / psionic / martial.
		/// </summary>
		public const string POWER_SOURCE = "Power Source";
		/// <summary>
		/// Used in classes for class roles. These are fixed enumerated values that
		/// describe the character's role in the game, i.e., they are not normalized rules
		/// elements but a fixed set of strings.
		/// </summary>
		public const string ROLE = "Role";
		/// <summary>
		/// This is a mildly detailed creation overview that goes with class information. 
		/// </summary>
		public const string CREATING = "Creating";
		/// <summary>
		/// In a class element this refers to the features of the class (powers, feats). 
		/// </summary>
		public const string CLASS_FEATURES = "Class Features";
		/// <summary>
		/// This refers to a supplement that the class requires.
		/// </summary>
		public const string SUPPLEMENTAL = "Supplemental";
		/// <summary>
		/// An implement that can be used.
		/// </summary>
		public const string IMPLEMENT = "Implement";
		/// <summary>
		/// This is used to reference a power in some rules elements.
		/// </summary>
		public const string POWER_NAME = "Power Name";
		/// <summary>
		/// These refer to make a character imortal.
		/// </summary>
		public const string IMMORTALITY = "Immortality";
		/// <summary>
		/// These referemce abilities that a class grants.
		/// </summary>
		public const string SECONDARY_ABILITIES = "Secondary Abilities";
		/// <summary>
		/// These reference powers that can be gained by multiclassing.
		/// </summary>
		public const string HYBRID_TALENT_OPTIONS = "Hybrid Talent Options";
		/// <summary>
		/// This references a key ability.
		/// </summary>
		public const string KEY_ABILITY = "Key Ability";
		/// <summary>
		/// This references supplements that are granted.
		/// </summary>
		public const string IMPLEMENTS = "Implements";
		/// <summary>
		/// This references armor proficiency levels that are granted.
		/// </summary>
		public const string ARMOR_PROFICIENCIES = "Armor Proficiencies";
		/// <summary>
		/// This references weapon proficiency levels that are granted.
		/// </summary>
		public const string WEAPON_PROFICIENCIES = "Weapon Proficiencies";
		/// <summary>
		/// This references the bonus to defense that is granted.
		/// </summary>
		public const string BONUS_TO_DEFENSE = "Bonus to Defense";
		/// <summary>
		/// This references a value used to calculate hit points for a class.
		/// </summary>
		public const string HP_1ST_LEVEL = "Hit Points at 1st Level";
		/// <summary>
		/// This references a value that is added to the hit points each level for a class.
		/// </summary>
		public const string HP_PER_LEVEL = "Hit Points per Level Gained";
		/// <summary>
		/// This is the skill you get trained in, can still delta train from this.
		/// <code>
		/// <grants-rule name="Trained Skills">
		///	  <choice count="LEVELCLASS(INTELLIGENCE, 3, 4, 6, 7, 9)">
		///		<item name="Archaeology" class="Wizard Class"/>
		///		<item name="Arcana" class="Wizard Class"/>
		///		<item name="Dungeoneering" class="Wizard Class"/>
		///		<item name="History" class="Wizard Class"/>
		///		<item name="Religion" class="Wizard Class"/>
		///	  </choice>
		///	</grants-rule>
		/// </code>
		/// </summary>
		public const string TRAINED_SKILLS = "Trained Skills";
		/// <summary>
		/// This is a class skill that can be gained by delta training. 
		/// 
		/// <code>
		/// <grants-rule name="Class Skills">
		///	  <choice count="3">
		///		<item name="Diplomacy" class="Paladin Class" />
		///		<item name="Heal" class="Paladin Class" />
		///		<item name="Insight" class="Paladin Class" />
		///		<item name="Intimidate" class="Paladin Class" />
		///		<item name="Streetwise" class="Paladin Class" />
		///	  </choice>
		///	</grants-rule>
		/// </code>
		/// </summary>
		public const string CLASS_SKILLS = "Class Skills";
		/// <summary>
		/// This is a key skill that effects power delta training.
		/// </summary>
		public const string KEY_SKILL = "Key Skill";
		/// <summary>
		/// This is a cost of a component used to cast a spell.
		/// </summary>
		public const string COMPONENT_COST = "Component Cost";
		/// <summary>
		/// How long an activity takes
		/// </summary>
		public const string DURATION = "Duration";
		/// <summary>
		/// How long it takes to do something.
		/// </summary>
		public const string TIME = "Time";
		/// <summary>
		/// The cost on the market.
		/// </summary>
		public const string MARKET_PRICE = "Market Price";
		/// <summary>
		/// Pointer to the set of racial traits for a race.
		/// </summary>
		public const string RACIAL_TRAITS = "Racial Traits";
		/// <summary>
		/// Pointer to suggestions on how to build a character.
		/// </summary>
		public const string SUGGESTED = "Suggested";
		/// <summary>
		/// An ability score.
		/// </summary>
		public const string STRENGTH = "Strength";
		/// <summary>
		/// An ability score.
		/// </summary>
		public const string CONSTITUTION = "Constitution";
		/// <summary>
		/// An ability score.
		/// </summary>
		public const string DEXTERITY = "Dexterity";
		/// <summary>
		/// An ability score.
		/// </summary>
		public const string INTELLIGENCE = "Intelligence";
		/// <summary>
		/// An ability score.
		/// </summary>
		public const string WISDOM = "Wisdom";
		/// <summary>
		/// An ability score.
		/// </summary>
		public const string CHARISMA = "Charisma";
		/// <summary>
		/// A defense and hit point related stat.  
		/// </summary>
		public const string AC = "Armor Class";
		/// <summary>
		/// A defense. 
		/// </summary>
		public const string FORTITUDE_DEFENSE = "Fortitude Defense";
		/// <summary>
		/// A defense. 
		/// </summary>
		public const string REFLEX_DEFENSE = "Reflex Defense";
		/// <summary>
		/// A defense. 
		/// </summary>
		public const string WILL_DEFENSE = "Will Defense";
		public const string XP_NEEDED = "XP Needed";
		/// <summary>
		/// This is the skill you get trained in, can't delta train from this.
		/// <code>
		///	<skill name="Endurance" fullstats="true" untrained="false" score="2" trained="true" bonustype="trained" training="301" trainedonly="true"/>
		/// </code>
		/// </summary>
		public const string TRAINED_ONLY = "Trained Only";
		public const string CONTAINER = "Container";
		/// <summary>
		/// Both this value and ASSOCIATED_POWERS start with "Associated Power", so a StartsWith
		/// test on that text cannot tell them apart.
		/// </summary>
		public const string ASSOCIATED_POWER_INFO = "Associated Power Info";
		public const string ASSOCIATED_POWERS = "Associated Powers";
		public const string DISPLAY = "Display";
		/// <summary>
		/// Keywords that power and feat have.
		/// </summary>
		public const string KEYWORDS = "Keywords";
		/// <summary>
		/// These are defined in Games/DnD/Powers/powertype.txt. 
		/// </summary>
		public const string ACTION_TYPE = "Action Type";
		/// <summary>
		/// These are defined in Games/DnD/Powers/powertype.txt. 
		/// </summary>
		public const string ATTACK_TYPE = "Attack Type";
		/// <summary>
		/// These are defined in Games/DnD/Powers/powertype.txt. 
		/// </summary>
		public const string POWER_TYPE = "Power Type";
		/// <summary>
		/// These are defined in Games/DnD/Powers/powertype.txt. 
		/// </summary>
		public const string POWER_USAGE = "Power Usage";
		/// <summary>
		/// This is a description for an attack.
		/// </summary>
		public const string ATTACK = "Attack";
		/// <summary>
		/// This is a description for a hit against the defense.
		/// </summary>
		public const string HIT = "Hit";
		/// <summary>
		/// This is a description of target of an attack.
		/// </summary>
		public const string TARGET = "Target";
		/// <summary>
		/// This is a description of a targets of an attack.
		/// </summary>
		public const string TARGETS = "Targets";
		/// <summary>
		/// A description of any special considerations.
		/// </summary>
		public const string SPECIAL = "Special";
		/// <summary>
		/// A particular power source preference.
		/// </summary>
		public const string WITH_POWER_SOURCE = "_ImplementForPowerSource";
		/// <summary>
		/// See PowerStats
		/// </summary>
		public const string PRIMARY_ATTACK = "Primary Attack";
		/// <summary>
		/// "Primary Target" is distinct from TARGET and TARGETS; only exact equality separates
		/// them.
		/// </summary>
		public const string PRIMARY_TARGET = "Primary Target";
		public const string ATTACK_BONUS = "Attack Bonus";
		/// <summary>
		/// The values from here to DAMAGE_DIE begin with an underscore. That is the form the
		/// summaries above give to internal fields such as DB_INTERNAL_ID and INTERNAL_RULES.
		/// </summary>
		public const string CHILD_POWER = "_ChildPower";
		public const string PARENT_POWER = "_ParentPower";
		public const string SKILL_POWER = "_SkillPower";
		public const string AUGMENT_VERSIONS = "_AugmentVersions";
		public const string AUGMENTS_UNLOCKED = "_AugmentsUnlocked";
		/// <summary>
		/// Unlike its neighbours, this value keeps a space after the underscore: "_Associated
		/// Feats".
		/// </summary>
		public const string ASSOCIATED_FEATS = "_Associated Feats";
		public const string DAMAGE_DIE = "_DamageDie";
		/// <summary>
		/// This tags an Equipment element that is a member of an Item Set.
		/// </summary>
		/// <example>
		/// <![CDATA[   <rules version="2" value="Item Set=Gauntlets of Ogre Power"/>
		/// ]]></example>
		public const string ITEM_SET = "Item Set";
		/// <summary>
		/// Primarily for internal use.
		/// </summary>
		public const string ITEM_SET_ID = "_Item_Set_ID";
		/// <summary>
		/// This tags an Equipment element that is an Item Set's benefit.
		/// </summary>
		/// <example>
		///  <rules game="DnD" version="2" value="Item Set Benefit"/>
		///  <rule path="Combat/Skill Bonuses" name="Intimidate Bonus" hidden="Y">
		///   <bonus bonustype="item" value="2">
		///    <modification type="skill" stat="Intimidate"/>
		///   </bonus>
		///  </rule>
		/// </example>
		public const string ITEM_SET_BENEFIT = "Item Set Benefit";
		/// <summary>
		/// This tags an Equipment element that lists possible benefits an Item Set provides.
		/// </summary>
		public const string BENEFITS = "Benefits";
		/// <summary>
		/// This tags an Equipment element that is a list of items in an Item Set.
		/// </summary>
		public const string SET_ITEMS = "Set Items";
		public const string LORE = "Lore";
		/// <summary>
		/// This is an item set value.
		/// </summary>
		public const string PIECE_COUNT = "Piece Count";
		/// <summary>
		/// WEIGHT_DISCOUNT starts with this value, so only exact comparison keeps the two apart.
		/// </summary>
		public const string WEIGHT = "Weight";
		/// <summary>
		/// The discount for having an item in a bag.
		/// </summary>
		public const string WEIGHT_DISCOUNT = "Weight Discount";
		/// <summary>
		/// These three coin names are separate keys from MONEY, CARRIED_MONEY and STORED_MONEY.
		/// </summary>
		public const string GOLD = "Gold";
		public const string SILVER = "Silver";
		public const string COPPER = "Copper";
		public const string ITEM_SLOT = "Item Slot";
		public const string COMPONENT = "Component";
		public const string GRANTED_POWERS = "Granted Powers";
		/// <summary>
		/// This one has a leading underscore, while ENCHANT_EQUIV ("EnchantEquiv") has neither an
		/// underscore nor a space.
		/// </summary>
		public const string IS_ENCHANT = "_IsEnchant";
		public const string RELATED_ELEMENT = "_RelatedElement";
		//
		// equipment specific fields.
		//
		/// <summary>
		/// Monetary unit.
		/// </summary>
		public const string MONEY = "Money";
		/// <summary>
		/// Both values end in "Money" but neither equals MONEY, so code matching MONEY does not see
		/// them.
		/// </summary>
		public const string CARRIED_MONEY = "Carried Money";
		public const string STORED_MONEY = "Stored Money";
		/// <summary>
		/// The 'pool' of currency. See the rules in the character for an explication
		/// of how it works.
		/// </summary>
		public const string RESIDUUM = "Residuum";
		/// <summary>
		/// These start with "_INTERNAL_", as DB_INTERNAL_ID, INTERNAL_PREREQS, INTERNAL_CATEGORY
		/// and INTERNAL_RULES do. A StartsWith("_INTERNAL_") test selects all of them at once.
		/// </summary>
		public const string MAIN_HAND_WEAPON = "_INTERNAL_MainHandWeapon";
		public const string VERSATILE_TWO_HANDED = "_INTERNAL_VersatileUsedTwoHanded";
		public const string EQUIPPED_SYMBOL = "_INTERNAL_EquippedSymbol";
		/// <summary>
		/// A type of armor bonus.
		/// </summary>
		public const string ARMOR_BONUS = "Armor Bonus";
		/// <summary>
		/// This is a special minimum enhancement that an armot must have.
		/// </summary>
		public const string MIN_ENH_BONUS = "Minimum Enhancement Bonus";
		/// <summary>
		/// This is part of the armor element.
		/// </summary>
		public const string CHECK = "Check";
		/// <summary>
		/// This is part of the armor element.
		/// </summary>
		public const string HEAVY = "Heavy";
		/// <summary>
		/// This is part of the armor element.
		/// </summary>
		public const string LIGHT = "Light";
		/// <summary>
		/// Can be 'light', 'heavy' or 'clothing'.
		/// </summary>
		public const string ARMOR_TYPE = "Armor Type";
		/// <summary>
		/// A grouping for armor and other objects.
		/// </summary>
		/// <remarks>
		/// Hollow, layered, plated, scale
		/// </remarks>
		public const string ARMOR_CATEGORY = "Armor Category";
		/// <summary>
		/// The penalty a character must sustain from using the armor.
		/// </summary>
		public const string ARMOR_PENALTY = "Armor Penalty";
		/// <summary>
		/// WEAPON_GROUP ("Weapon Group") and ARMOR_CATEGORY are different keys; this plain "Group"
		/// does not equal either.
		/// </summary>
		public const string GROUP = "Group";
		/// <summary>
		/// A range.
		/// </summary>
		public const string RANGE = "Range";
		/// <summary>
		/// A damage description.
		/// </summary>
		public const string DAMAGE = "Damage";
		/// <summary>
		/// This is a weapon proficiency bonus that is added to any attack for proficiency.
		/// </summary>
		public const string PROFICIENCY_BONUS = "Proficiency Bonus";
		/// <summary>
		/// This would be a general category for the weapon, i.e., martial, simple, unarmed etc.
		/// </summary>
		public const string WEAPON_CATEGORY = "Weapon Category";
		/// <summary>
		/// This would be an indication if it is one hand, two hand, etcs.
		/// </summary>
		public const string HANDS_REQUIRED = "Hands Required";
		/// <summary>
		/// This is not just description but a fixed set of values.
		/// </summary>
		public const string PROPERTIES = "Properties";
		/// <summary>
		/// These are additional kits that may 
		/// provide proficiency in this weapon.
		/// </summary>
		public const string ADDITIONAL_PROFS = "Additional Proficiencies";
		/// <summary>
		/// This tells how the weapon compares for large people.
		/// </summary>
		public const string LARGE = "Large";
		/// <summary>
		/// "Base Damage" is its own key and does not equal DAMAGE.
		/// </summary>
		public const string BASE_DAMAGE = "Base Damage";
		public const string INCLUDE_IMPROVISED = "_IncludeImprovised";
		public const string WEAPON_GROUP = "Weapon Group";
		/// <summary>
		/// This value has a leading underscore and an inner space: "_Secondary End".
		/// </summary>
		public const string SECONDARY_END = "_Secondary End";
		/// <summary>
		/// an element of an equipment
		/// </summary>
		public const string MAGIC_ITEM_TYPE = "Magic Item Type";
		/// <summary>
		/// part of the magic item type
		/// </summary>
		public const string ENHANCEMENT = "Enhancement";
		/// <summary>
		/// part of the magic item type
		/// </summary>
		public const string PROPERTY = "Property";
		/// <summary>
		/// part of the magic item type
		/// </summary>
		public const string UNIQUE = "Unique";
		/// <summary>
		/// This is used to suppress a magic item and associate it with more abstract element
		/// like Dragonshard Augment.
		/// </summary>
		public const string INTERNAL_ONLY = "InternalOnly";
		/// <summary>
		/// These two have no underscore or space, unlike ASIMPLEMENT ("_ImplementEquiv"), which
		/// also ends in "Equiv".
		/// </summary>
		public const string WEAPON_EQUIV = "WeaponEquiv";
		public const string ENCHANT_EQUIV = "EnchantEquiv";
		/// <summary>
		/// The plural below starts with this value; exact equality distinguishes them, but
		/// StartsWith does not.
		/// </summary>
		public const string DRAGONSHARD_AUGMENT = "Dragonshard Augment";
		public const string DRAGONSHARD_AUGMENTS = "Dragonshard Augments";
		/// <summary>
		/// This is an element that entails an implement.
		/// </summary>
		public const string ASIMPLEMENT = "_ImplementEquiv";
		//
		// Entries from background 
		// 
		public const string BACKGROUND = "Background";
		public const string CAMPAIGN = "Campaign";
		public const string BENEFIT = "Benefit";
		public const string COMMON_KNOWLEDGE = "Common Knowledge";
		public const string REGION_NAME = "Region Name";
		/// <summary>
		/// These two have no leading underscore, unlike ASSOCIATED_FEATS ("_Associated Feats").
		/// </summary>
		public const string ASSOCIATED_SKILLS = "Associated Skills";
		public const string ASSOCIATED_LANGUAGES = "Associated Languages";
		//
		// Entries for deity 
		//
		public const string DOMAIN = "Domain";
		/// <summary>
		/// Singular and plural differ only by a trailing "s". The same holds for FEAT/FEATS,
		/// POWER/POWERS and SKILL/SKILLS.
		/// </summary>
		public const string DOMAINS = "Domains";
		public const string EFFECT = "Effect";
		public const string TRIGGER = "Trigger";
		//
		// Entries for background 
		//
		public const string BACKGROUND_CHOICE = "Background Choice";
		//
		// marks a stat as a benefit. should never reach the user.
		//
		public const string IS_BENEFIT = "_IsBenefit";
		/// <summary>
		/// This is used in an expression.
		/// </summary>
		public const string HALF_LEVEL = "HALF-LEVEL";
		/// <summary>
		/// This is a description of the average weight.
		/// </summary>
		public const string AVERAGE_WEIGHT = "Average Weight";
		/// <summary>
		/// A description of the average height.
		/// </summary>
		public const string AVERAGE_HEIGHT = "Average Height";
		public const string SIZE = "Size";
		/// <summary>
		/// This is some discernment of vision like low-light vision.
		/// </summary>
		public const string VISION = "Vision";
		/// <summary>
		/// This is a variable that is used to tell what class is currently being worked on for
		/// multiclassing. It must be followed by a colon, e.g., $$
		/// </summary>
		public const string CLASSNAMEVAR = "$$CLASS";
		/// <summary>
		/// A plain substring search for CLASSNAMEVAR ("$$CLASS") does not match inside this value,
		/// because "MULTI" sits between "$$" and "CLASS".
		/// </summary>
		public const string MULTICLASSNAMEVAR = "$$MULTICLASS";
		/// <summary>
		/// An object's level .
		/// </summary>
		public const string LEVEL = "Level";
		//
		// xml schema descriptors
		//
		public const string SCORE = "score";
		/// <summary>
		/// These are lower-case like SCORE because they are XML attribute names, as in name= and
		/// score= in the samples above.
		/// </summary>
		public const string NAME = "name";
		public const string NUMBER = "number";
		/// <summary>
		/// A natural number that is a type indicator. "1" / "2"
		/// </summary>
		public const string TYPE = "type";
		/// <summary>
		/// This is capitalised even though it sits among the lower-case attribute names.
		/// Case-sensitive comparison would not match "category".
		/// </summary>
		public const string CATEGORY = "Category";
		/// <summary>
		/// "ilegal" / "illegal" / "supplemental" / "unofficial"
		/// </summary>
		public const string LEGALITY = "legality";
		/// <summary>
		/// "RulesElement" has no space, unlike most multi-word keys here.
		/// </summary>
		public const string RULES_ELEMENT = "RulesElement";
		//
		// Stat types
		//
		public const string ABILITY = "ability";
		/// <summary>
		/// This should NEVER be parsed, it is internal to rules-engine to define the basic score as
		/// a STAT type.
		/// </summary>
		public const string ABILITY_SCORE = "Ability Score";
		/// <summary>
		/// This in SBroker to define a particular group of stats.
		/// </summary>
		public const string ABILITY_SCORES = "Ability Scores";
		/// <summary>
		/// This differs from ABILITY_SCORES only by the missing space; the two are not equal
		/// strings.
		/// </summary>
		public const string ABILITYSCORES = "AbilityScores";
		/// <summary>
		/// A description of a statistic. This should be used in the lists of game mechanics that 
		/// need a tag.
		/// </summary>
		public const string STAT = "Stat";
		//
		// Internal use only
		//
		/// <summary>
		/// This is a summary of all the elements in the RuleSet.
		/// </summary>
		public const string RULES_ELEMENT_TALLY = "RulesElementTally";
		//
		// D20Character storage element
		//
		/// <summary>
		/// This is a package inherited by character for a save file.
		/// </summary>
		public const string D20CHARACTER = "D20Character";
		//
		// D20Rules storage element
		//
		/// <summary>
		/// This wraps a rule set to save.
		/// </summary>
		public const string D20RULES = "D20Rules";
		/// <summary>
		/// This value is hyphenated and lower-case, unlike its neighbours.
		/// </summary>
		public const string GAME_SYSTEM = "game-system";
		//
		// modifier tags
		//
		public const string ALIAS = "alias";
		public const string OPTIONAL = "optional";
		public const string MULTICLASS = "multiclass";
		public const string POWERSWAP = "powerswap";
		public const string RETRAIN = "retrain";
		/// <summary>
		/// This is the attribute name seen in the samples, as in bonus bonustype="untyped".
		/// </summary>
		public const string BONUSTYPE = "bonustype";
		/// <summary>
		/// USAGE and FIELD are capitalised, while the other modifier tags here are lower-case.
		/// </summary>
		public const string USAGE = "Usage";
		public const string FIELD = "Field";
		public const string NOTE = "note";
		/// <summary>
		/// This a generic packet for holding a value.
		/// </summary>
		public const string VALUE = "value";
		/// <summary>
		/// This is a blanket terms for data 'handed from' some source objects meaning more 
		/// than one RulesElement. see DDI that is plural for objects.
		/// </summary>
		public const string RULES = "rules";
		/// <summary>
		/// The hyphenated "internal-id" is a different key from DB_INTERNAL_ID ("_INTERNAL_ID").
		/// </summary>
		public const string INTERNAL_ID = "internal-id";
		/// <summary>
		/// A short desription of an object 
		/// not a long game mechanical statement.
		/// </summary>
		public const string SHORT_DESC = "short-desc";
		/// <summary>
		/// Prerequisites for an object.
		/// </summary>
		public const string PREREQS = "Prereqs";
		/// <summary>
		/// A short object "flavor text" description, usually
		/// just a single line. 
		/// "You scratch at your enemies with the fury of a cat."
		/// Not used by the rules engine, but used by some clients.
		/// </summary>
		public const string FLAVOR_TEXT = "Flavor";
		/// <summary>
		/// Where the thing came from "Player's Handbook",
		/// "Design Team:Web page",
		/// Not used by the rules engine, but used by some clients.
		/// </summary>
		public const string SOURCE = "source";
		/// <summary>
		/// Where the thing came from.
		/// Not used by the rules engine, but used by some clients.
		/// </summary>
		public const string AUTHOR = "author";
		/// <summary>
		/// A character is not allowed to take a feat with unsatified prereqisites, 
		/// whereas, I can choose to have some meteor hit the ground. Use this to 
		/// report text that explains why a prerequisite has failed. 
		/// 
		/// Like value="Must be 14 years of age to take this feat"
		/// Not used by the rules engine, but used by some clients.
		/// </summary>
		public const string PRINT_PREREQS = "print-prereqs";
		/// <summary>
		/// This is another descriptor to view supressed elements in the rule set.
		/// Not used by the rules engine, but used by some clients.
		/// </summary>
		public const string SPECIFIC = "specific";
		/// <summary>
		/// A paper reference "123" to the element.
		/// Not used by the rules engine, but used by some clients.
		/// </summary>
		public const string PAGE_NUMBER = "page-number";
		/// <summary>
		/// The underscore form differs from REVISION_DATE ("revision-date") below; the two do not
		/// match each other.
		/// </summary>
		public const string DB_REVISION_DATE = "_REVISION_DATE";
		/// <summary>
		/// A date of revision. Not used by the rules engine, but used by some clients.
		/// </summary>
		public const string REVISION_DATE = "revision-date";
		/// <summary>
		/// "Description" is separate from SHORT_DESCRIPTION ("Short Description") and SHORT_DESC
		/// ("short-desc").
		/// </summary>
		public const string DESCRIPTION = "Description";
		/// <summary>
		/// Suppresses and toggle operations.
		/// </summary>
		public const string CONDITION = "condition";
		/// <summary>
		/// The same thing as the condition element:
		/// Suppresses and toggle operations.
		/// May be obsolete.
		/// </summary>
		public const string CONDITIONAL = "conditional";
		public const string REQUIRES = "requires";
		/// <summary>
		/// NOT_WEARING ("not-wearing") ends with this value, so an EndsWith or Contains test on
		/// "wearing" matches both.
		/// </summary>
		public const string WEARING = "wearing";
		public const string NOT_WEARING = "not-wearing";
		/// <summary>
		/// Allows an item in inventory to spoof an equipment.
		/// </summary>
		public const string REPLACES = "replaces";
		/// <summary>
		/// Designation for complex loot bundles. TEXT="Complex Loot Bundle"
		/// </summary>
		public const string LOOT = "loot";
		/// <summary>
		/// Number of items in the bundle
		/// </summary>
		public const string COUNT = "count";
		/// <summary>
		/// "equip-count" is a separate key from COUNT.
		/// </summary>
		public const string EQUIP_COUNT = "equip-count";
		public const string USEREDIT = "UserEdit";
		public const string GRANTER_NAME = "granter-name";
		/// <summary>
		/// This equals MULTICLASS + " " + MULTICLASS; changing MULTICLASS does not update it.
		/// </summary>
		public const string MULTICLASS_SNIPPET = "multiclass multiclass";
		//
		// commonly used bits
		//
		/// <summary>
		/// This is a DDI convention but it is bad practice to use this.
		/// </summary>
		public const string ID = "ID_";
		public const string TIER = "Tier";
		/// <summary>
		/// A character game mechanic.
		/// </summary>
		public const string FEAT = "Feat";
		public const string FEATS = "Feats";
		public const string POWER = "Power";
		public const string POWERS = "Powers";
		public const string SKILL = "Skill";
		/// <summary>
		/// SKILL_USAGE, SKILLS and SKILL_TRAINING all start with SKILL, so only exact comparison
		/// separates them.
		/// </summary>
		public const string SKILL_USAGE = "Skill Usage";
		public const string SKILLS = "Skills";
		public const string SKILL_TRAINING = "Skill Training";
		public const string CLASS_BUILD = "Build";
		/// <summary>
		/// The powers and feats and such granted by a class
		/// </summary>
		public const string CLASS_FEATURE = "Class Feature";
		/// <summary>
		/// These three have no spaces, unlike most multi-word keys here.
		/// </summary>
		public const string COUNTS_AS_CLASS = "CountsAsClass";
		public const string COUNTS_AS_RACE = "CountsAsRace";
		public const string COUNTS_AS_PACT = "CountsAsPact";
		public const string RACE = "Race";
		/// <summary>
		/// This is singular; RACIAL_TRAITS ("Racial Traits") is the plural key.
		/// </summary>
		public const string RACIAL_TRAIT = "Racial Trait";
		public const string RACE_ABILITY_BONUS = "Race Ability Bonus";
		public const string LANGUAGE = "Language";
		public const string DEITY = "Deity";
		public const string RITUAL = "Ritual";
		/// <summary>
		/// "Ritual Scroll" starts with RITUAL, so prefix tests catch both.
		/// </summary>
		public const string RITUAL_SCROLL = "Ritual Scroll";
		public const string MAGIC_ITEM = "Magic Item";
		public const string EQUIPMENT = "Equipment";
		public const string INFORMATION = "Information";
		public const string FOCUS = "Focus";
		public const string COMPANION = "Companion";
		public const string FAMILIAR = "Familiar";
		public const string GOD_FRAGMENT = "God Fragment";
		public const string ARMOR = "Armor";
		public const string SHIELD = "Shield";
		public const string GEAR = "Gear";
		public const string WEAPON = "Weapon";
		public const string RING = "Ring";
		/// <summary>
		/// "Ring Slots" starts with RING and is still a distinct key.
		/// </summary>
		public const string RING_SLOTS = "Ring Slots";
		public const string CLASS = "Class";
		public const string CONSTANT_BENEFITS = "Constant Benefits";
		public const string SECONDARY_SPEED = "Secondary Speed";
		public const string SENSES = "Senses";
		public const string CHARGE = "Charge";
		public const string COMBAT_ADVANTAGE = "Combat Advantage";
		public const string OPPORTUNITY_ATTACKS = "Opportunity Attacks";
		public const string QUIRKS = "Quirks";
		public const string COMPANION_POWER = "Companion Power";
		public const string FREE_RITUALS = "Free Rituals";
		/// <summary>
		/// Predicate for storage.
		/// </summary>
		public const string CUR_PREDICATE = "CUR_";
		/// <summary>
		/// Each CUR_ value is CUR_PREDICATE followed by a suffix, for example "CUR_" + "HitPoints"
		/// gives CUR_HP. Keep these in step with CUR_PREDICATE by hand. Only this one has a space
		/// in its suffix.
		/// </summary>
		public const string CUR_ACTION_POINTS = "CUR_Action Points";
		public const string CUR_MILESTONES = "CUR_Milestones";
		public const string CUR_HP = "CUR_HitPoints";
		public const string CUR_TEMP_HP = "CUR_TempHP";
		public const string CUR_SURGES = "CUR_Surges";
		public const string CUR_SECWIND = "CUR_SecWind";
		/// <summary>
		/// Three numbered death-save keys, 1 to 3.
		/// </summary>
		public const string CUR_DEATHSAVE1 = "CUR_DeathSave1";
		public const string CUR_DEATHSAVE2 = "CUR_DeathSave2";
		public const string CUR_DEATHSAVE3 = "CUR_DeathSave3";
		public const string USAGE_PREDICATE = "USAGE_";
		/// <summary>
		/// Save speicifc object
		/// </summary>
		public const string LAYOUT_DATA = "LAYOUT_DATA";
		/// <summary>
		/// Predicate
		/// </summary>
		public const string USER_NOTE_PREDICATE = "USER_NOTE_";
		/// <summary>
		/// A hack, but there are documents that just say 
		/// value="" instead of <example></example> in the expression.
		/// </summary>
		public const string EMPTY_TEXT_STRING = "EMPTY_STRING";
	}
}
