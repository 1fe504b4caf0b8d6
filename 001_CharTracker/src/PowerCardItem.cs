/*
 * Base class for cards that show one piece of character loot, filling bindable item fields from
 * the loot entry that the workspace finds by loot id. The constructor looks the loot up once to
 * get its name and its base and enchantment rules elements, and GetInternalId builds the card id
 * from them. Each subclass's Update calls UpdatePowerCardItem, which finds the loot again, picks a
 * layout by card type and copies armor, weapon, magic and property text from the rules elements.
 * It then hands over to UpdatePowerCard. Custom items take a shorter path that fills only the
 * description, notes, quantity and damage.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using DataBinding;
using D20RulesEngine;
using RulesEngineCommon;
    
namespace CharTracker
{
    public abstract class PowerCardItem : PowerCard
    {
        protected string _itemName = String.Empty;
        protected string _armorBonus = String.Empty;
        protected string _skillBonus = String.Empty;
        protected string _speedBonus = String.Empty;
        protected string _proficiencyBonus = String.Empty;
        protected string _baseDamage = String.Empty;
        /// <summary>
        /// May be null; every lookup below checks it before calling FindLoot.
        /// </summary>
        protected CharLootID _lootId;
        /// <summary>
        /// The type string passed to the constructor, kept so UpdatePowerCardItem can show it
        /// upper-cased as the card type.
        /// </summary>
        protected string _desiredType;

        // magic item
        protected string _magicItemType = String.Empty;
        protected string _enhancement = String.Empty;
        protected string _critical = String.Empty;
        protected string _properties = String.Empty;
        /// <summary>
        /// Font sizes and area heights are exposed below as bindable properties;
        /// UpdatePowerCardItem sets the heights for each card type.
        /// </summary>
        protected double _propertiesFontSize;
        double _propertiesHeight;
        protected string _notes = String.Empty;
        protected double _notesFontSize;
        double _notesHeight;
        // weapon
        protected string _price = String.Empty;
        protected string _itemSlot = String.Empty;
        /// <summary>
        /// Quantity comes from the loot count and weight is parsed from the base element's text
        /// field, so both are whole numbers.
        /// </summary>
        protected int _quantity;
        protected int _weight;
        protected string _group;
        protected string _range;

        /// <summary>
        /// Left abstract so that each subclass decides when UpdatePowerCardItem runs.
        /// </summary>
        public abstract override void Update();

        /// <summary>
        /// Sets the excludes list and loot id before using the workspace, then resolves the loot
        /// once to capture its name and both rules elements for the id.
        /// </summary>
        public PowerCardItem(CharacterSheetDisplay parent, CharLootID lootId, string type)
            : base(parent, type)
        {
            _desiredType = type;
            _cardExcludes = lItemExcludes;
            _lootId = lootId;

            unsafe
            {
                // These stay null when the loot id is missing or the loot is not found, so
                // GetInternalId receives a null first element and returns an empty id.
                CharLoot* loot = null;
                RulesElement* baseRulesElem = null;
                RulesElement* enchantRulesElem = null;

                if (this._lootId != null && (loot = _workspace.FindLoot(_lootId)) != null)
                {
                    baseRulesElem = _workspace.CharLootBase(loot);
                    enchantRulesElem = _workspace.CharLootEnchant(loot);
                    _itemName = _workspace.CharLootName(loot);
                }
                else
                {
                    // With no loot the name is null, and UpdatePowerCardItem later copies it into
                    // PowerName as is.
                    _itemName = null;
                }
                
                InternalId = GetInternalId(baseRulesElem, enchantRulesElem);
            }
        }

        public string ArmorBonus
        {
            get { return _armorBonus; }
            set { _armorBonus = value; OnPropertyChanged("ArmorBonus"); }
        }

        public string SkillBonus
        {
            get { return _skillBonus; }
            set { _skillBonus = value; OnPropertyChanged("SkillBonus"); }
        }

        public string SpeedBonus
        {
            get { return _speedBonus; }
            set { _speedBonus = value; OnPropertyChanged("SpeedBonus"); }
        }

        public string ProficiencyBonus
        {
            get { return _proficiencyBonus; }
            set { _proficiencyBonus = value; OnPropertyChanged("ProficiencyBonus"); }
        }

        public string BaseDamage
        {
            get { return _baseDamage; }
            set { _baseDamage = value; OnPropertyChanged("BaseDamage"); }
        }

        public int Quantity
        {
            get { return _quantity; }
            set { _quantity = value; OnPropertyChanged("Quantity"); }
        }

        public int Weight
        {
            get { return _weight; }
            set { _weight = value; OnPropertyChanged("Weight"); }
        }

        public string Group
        {
            get { return _group; }
            set { _group = value; OnPropertyChanged("Group"); }
        }

        public string Range
        {
            get { return _range; }
            set { _range = value; OnPropertyChanged("Range"); }
        }

        // magic items

        public string MagicItemType
        {
            get { return _magicItemType; }
            set { _magicItemType = value; OnPropertyChanged("MagicItemType"); }
        }

        public string Enhancement
        {
            get { return _enhancement; }
            set { _enhancement = value; OnPropertyChanged("Enhancement"); }
        }

        public string Critical
        {
            get { return _critical; }
            set { _critical = value; OnPropertyChanged("Critical"); }
        }

        public string Properties
        {
            get { return _properties; }
            set { _properties = value; OnPropertyChanged("Properties"); }
        }

        public double PropertiesFontSize
        {
            get { return _propertiesFontSize; }
            set { _propertiesFontSize = value; OnPropertyChanged("PropertiesFontSize"); }
        }

        public double PropertiesHeight
        {
            get { return _propertiesHeight; }
            set { _propertiesHeight = value; OnPropertyChanged("PropertiesHeight"); }
        }

        public string Notes
        {
            get { return _notes; }
            set { _notes = value; OnPropertyChanged("Notes"); }
        }

        public double NotesFontSize
        {
            get { return _notesFontSize; }
            set { _notesFontSize = value; OnPropertyChanged("NotesFontSize"); }
        }

        public double NotesHeight
        {
            get { return _notesHeight; }
            set { _notesHeight = value; OnPropertyChanged("NotesHeight"); }
        }
        
        public string Price
        {
            get { return _price; }
            set { _price = value; OnPropertyChanged("Price"); }
        }

        public string ItemSlot
        {
            get { return _itemSlot; }
            set { _itemSlot = value; OnPropertyChanged("ItemSlot"); }
        }

        /// <summary>
        /// Builds the id from the pointers passed in. It is empty when none are given or the first
        /// is null. A custom base gives "_CUSTOM_" plus its name. Otherwise it is empty if only one
        /// pointer was passed, the base id followed by the enchantment id when both exist, or the
        /// base id alone when the enchantment is null. For example, base id A and enchantment id B
        /// give AB.
        /// </summary>
        protected override unsafe string GetInternalId(params RulesElement*[] rulesElemeArray)
        {
            if (rulesElemeArray.Length > 0)
            {
                if (rulesElemeArray[0] == null)
                {
                    return String.Empty;
                }

                if (_workspace.RulesElementCustom(rulesElemeArray[0]))
                {
                    return "_CUSTOM_" + _workspace.RulesElementName(rulesElemeArray[0]);
                }

                if (rulesElemeArray.Length > 1)
                {
                    if (rulesElemeArray[1] != null)
                    {
                        return _workspace.RulesElementID(rulesElemeArray[0]) + _workspace.RulesElementID(rulesElemeArray[1]);
                    }
                    else
                    {
                        return _workspace.RulesElementID(rulesElemeArray[0]);
                    }
                }
                else
                {
                    return String.Empty;
                }
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Restores the shared item excludes list and records whether the card is in the spellbook.
        /// </summary>
        public override void UpdateData(bool book)
        {
            _cardExcludes = lItemExcludes;
            IsInSpellbook = book;
        }

        /// <summary>
        /// Applies the book flag first, then replaces the stored name that the next
        /// UpdatePowerCardItem copies into PowerName.
        /// </summary>
        public void UpdateData(string name, bool book)
        {
            UpdateData(book);
            _itemName = name;
        }

        /// <summary>
        /// Looks the loot up again rather than reusing the constructor's pointers, so the card
        /// reflects the loot as it is at call time.
        /// </summary>
        protected unsafe void UpdatePowerCardItem()
        {
            BorderColor = "DarkOrange";
            LinerColor = "#ffe3cc";

            PowerName = _itemName;
            // A null or empty desired type gives an empty card type, and ToUpper is never called
            // on null.
            PowerType = !String.IsNullOrEmpty(this._desiredType) ? this._desiredType.ToUpper() : String.Empty;
            unsafe
            {
                // When the id is null or the loot is not found, the item fields keep their
                // previous values and only the name, type and colors set above change before
                // UpdatePowerCard.
                CharLoot* loot = _lootId == null ? null : _workspace.FindLoot(_lootId);
                if (loot != null)
                {
                    RulesElement*[] rulesElemArray = { _workspace.CharLootBase(loot), _workspace.CharLootEnchant(loot) };
                    RulesElement* baseRulesElem = rulesElemArray[0];
                    RulesElement* enchRulesElem = rulesElemArray[1]; // may be null, especially custom items

                    // Normal items and weapons are told apart by their concrete class; every other
                    // item card gets the magic layout.
                    bool bItem = (this is PowerCardNormalItem) || (this is PowerCardNormalWeapon);
                    // True for weapons and for either kind of implement; it gates the extra
                    // property text and the attack lines added below.
                    bool bNonMagic = _workspace.RulesElement_type(baseRulesElem) == _workspace.StockTypeWeapon() ||
                        BasicUtils.IsMagicImplement(_workspace, baseRulesElem) || 
                        BasicUtils.IsNonMagicImplement(_workspace, baseRulesElem);

                    // ajdust card layout depending on type of item
                    if (bItem)
                    {
                        // normal item, normal weapon
                        PropertiesHeight = 135;
                        // Normal cards split the space between properties and notes and hide the
                        // details area. Magic cards split it between properties and details and
                        // hide notes, so the heights 135, 0 and 80 become 68, 101 and 0.
                        PowerDetailsHeight = 0;
                        NotesHeight = 80;
                    }
                    else
                    {
                        // magic item, magic weapon
                        PropertiesHeight = 68;
                        PowerDetailsHeight = 101;
                        NotesHeight = 0;
                    }

                    // A custom base element skips every lookup in this branch and takes the
                    // shorter path at the end.
                    if (!_workspace.RulesElementCustom(baseRulesElem))
                    {
                        // Enchantable fields (details, magic type, enhancement, critical,
                        // property, level, price) read the enchantment when there is one and fall
                        // back to the base. Armor bonus, check, speed, proficiency, weight,
                        // damage, group, range and slot always come from the base.
                        RulesElement* rulesElem = enchRulesElem != null ? enchRulesElem : baseRulesElem;

                        // on armor, base = "+armor" e.g. (Standard Heavy, Standard Light), 
                        // enchant = "+armor,+armor bonus" e.g. (+2 Heavy, +1 Light)
                        PowerDetails = BuildSpecificsString(rulesElem, _cardExcludes, "");
                        ArmorBonus = _workspace.RulesElementField(baseRulesElem, "Armor Bonus");
                        SkillBonus = _workspace.RulesElementField(baseRulesElem, "Check");
                        SpeedBonus = _workspace.RulesElementField(baseRulesElem, "Speed");
                        ProficiencyBonus = _workspace.RulesElementField(baseRulesElem, "Proficiency Bonus");
                        Quantity = _workspace.CharLootCount(loot);
                        Weight = NumberHelpers.TryParseInt32Invariant(_workspace.RulesElementField(baseRulesElem, "Weight"));
                        BaseDamage = _workspace.RulesElementField(baseRulesElem, "Damage"); 
                        Group = _workspace.RulesElementField(baseRulesElem, "Group");
                        Range = _workspace.RulesElementField(baseRulesElem, "Range");

                        // magic item might be a weapon, but we'll only list power for weapons,
                        // and not fill in other properties unless it's a magic item not weapon (or implement, etc.)
                        MagicItemType = _workspace.RulesElementField(rulesElem, "Magic Item Type");
                        // may have benefit even if not magic
                        Enhancement = _workspace.RulesElementField(rulesElem, "Enhancement");
                        Critical = _workspace.RulesElementField(rulesElem, "Critical");
                        // Starts from the chosen element's Property field; later additions add a
                        // newline first only when the builder already holds text.
                        StringBuilder propsBuilder = new StringBuilder(_workspace.RulesElementField(rulesElem, "Property"));

                        // not actually part of the xml rules element data, so we have to
                        // search for it (basic properties like Defensive Armor [Cloth, Leather])
                        if (bNonMagic == true)
                        {
                            // Without an enchantment, the base's property text is cut out of its
                            // full text; with one, the base's Properties field is used directly.
                            if (enchRulesElem == null)
                            {
                                // get full text from base element
                                String fullText = _workspace.RulesElementField(baseRulesElem, "Full Text");
                                if (!String.IsNullOrEmpty(fullText))
                                {
                                    // search for Properties:, if found
                                    int propIndex = fullText.IndexOf("Properties:");
                                    // The slice starts 13 characters after the start of
                                    // "Properties:" and stops one character before "Group:". With
                                    // "Properties:" at 0 and "Group:" at 30, propLength is 30 - 13
                                    // - 1 = 16, covering characters 13 to 28.
                                    int propStart = propIndex + 13;
                                    // up until Group:
                                    int propLength = fullText.IndexOf("Group:") - propStart - 1;

                                    // A missing "Properties:" gives propIndex -1, and a missing or
                                    // earlier "Group:" makes the length zero or less, so either
                                    // case adds nothing.
                                    if (propIndex > -1 && propLength > 0)
                                    {
                                        // is something in props so it has a newline
                                        if (propsBuilder.Length > 0)
                                        {
                                            propsBuilder.Append("\n");
                                        }
                                        propsBuilder.Append(fullText.Substring(propStart, propLength));
                                    }
                                }
                            }
                            else
                            {
                                String props = _workspace.RulesElementField(baseRulesElem, "Properties");
                                if (!String.IsNullOrEmpty(props))
                                {
                                    if (propsBuilder.Length > 0)
                                    {
                                        propsBuilder.Append("\n");
                                    }
                                    propsBuilder.Append(props);
                                }
                            }
                            // we don't want to add more item properties on magic items
                            // only weapons (making 3 exceptions)
                            // of weapon implement
                            // most items are non-magic implements
                            // but some are magic items of implement type
                            // but wands and such

                            D20PowerStats ps0 = _workspace.PowerStats(loot, null, D20Workspace.PREFER_MELEE);
                            // The loot's power stats are requested twice, once preferring melee
                            // and once preferring range; either result may be null.
                            D20PowerStats ps1 = _workspace.PowerStats(loot, null, D20Workspace.PREFER_RANGE);

                            // if we add one power, add newline
                            if (ps0 != null || ps1 != null)
                            {
                                // Together with the check in each power block, this puts a blank
                                // line between existing property text and the first attack line.
                                // For example, "Light" with two powers gives "Light", an empty
                                // line, then one line per power. With no prior text, the first
                                // power line starts the string and the second follows after one
                                // newline.
                                if (propsBuilder.Length > 0)
                                {
                                    propsBuilder.Append("\n");
                                }
                            }

                            if (ps0 != null)
                            {
                                if (propsBuilder.Length > 0)
                                {
                                    propsBuilder.Append("\n");
                                }
                                BuildPowerStatLine(propsBuilder, _workspace.RulesElementName(ps0.power), ps0.attack, ps0.damage);
                            }
                            if (ps1 != null)
                            {
                                if (propsBuilder.Length > 0)
                                {
                                    propsBuilder.Append("\n");
                                }
                                BuildPowerStatLine(propsBuilder, _workspace.RulesElementName(ps1.power), ps1.attack, ps1.damage);
                            }
                        }
                        // Notes come from the loot entry itself, not from a rules element.
                        Properties = propsBuilder.ToString();
                        Notes = _workspace.CharLootNote(loot);

                        ItemSlot = _workspace.RulesElementField(baseRulesElem, "Item Slot");
                        // Level and price overwrite inherited card fields with text from the
                        // chosen element.
                        Level = _workspace.RulesElementField(rulesElem, "Level");
                        Price = _workspace.RulesElementField(rulesElem, "Gold");

                        // could be power specific field from rules element
                        CheckedEncounter = CheckedAtWill = CheckedDaily = false;

                        int fieldCount = _workspace.RulesElementSpecificCount(rulesElem);
                        for (int i = 0; i < fieldCount; i++)
                        {
                            string field = _workspace.RulesElementSpecificField(rulesElem, i);
                            if (field.Contains("Power"))
                            {
                                if (field.Contains("At-Will")) CheckedAtWill = true;
                                if (field.Contains("Encounter")) CheckedEncounter = true;
                                if (field.Contains("Daily")) CheckedDaily = true;
                            }
                        }
                    }
                    else
                    {
                        // custom power...
                        PowerDetails = _workspace.RulesElementDescription(baseRulesElem);
                        // Custom items fill only description, notes, quantity and damage; every
                        // other bound field keeps what it held before.
                        Notes = _workspace.CharLootNote(loot);
                        Quantity = _workspace.CharLootCount(loot);
                        BaseDamage = _workspace.RulesElementField(baseRulesElem, "Damage");
                    }
                }
                // else item not added, but still show the card...
            }

            // Runs on every path, including missing loot.
            UpdatePowerCard();
        }
    }
}
