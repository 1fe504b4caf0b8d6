/*
 * Builds the display data for printable cards from rules elements taken from the D20RulesEngine
 * workspace. The cards cover powers, magic items, a character summary, action points and second
 * wind. Each card's Update reads fields and stats from `_workspace`, writes them into
 * change-notifying properties for binding, and most then call a shared base routine
 * (`UpdatePowerCardPower`, `UpdatePowerCardItem` or `UpdatePowerCard`) to finish. Power cards also
 * own a `BasicAttackHolder`, which is registered in the parent sheet's `BasicAttackList`. That
 * holder supplies the weapon selections used for per-weapon attack lines and the layout XML.
 * Concrete constructors call `Update` themselves, so a card is filled as soon as it is built.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Xml.Linq;

using D20RulesEngine;

namespace CharTracker
{
    /// <summary>
    /// Shared base for power cards: holds the icon, range, effect and class text. It turns the
    /// rules element's attack-type text into icon values, and builds the optional personalized
    /// stats text from `_workspace.PowerStats`.
    /// </summary>
    public abstract unsafe class PowerCardPower : PowerCard
    {
        #region Member Fields

        /// <summary>
        /// Weapon selections for this power; created in the constructor and shared with the
        /// parent's BasicAttackList.
        /// </summary>
        protected BasicAttackHolder _basicAttackHolder = null;

        /// <summary>
        /// Icon values are `"*"`, a number captured from the range text, or empty; `SetIconBoxes`
        /// sets them.
        /// </summary>
        protected string _iconMelee      = string.Empty;
        protected string _iconRange      = string.Empty;
        protected string _iconSpray      = string.Empty;
        protected string _iconBurst      = string.Empty;
        protected string _range          = string.Empty;
        protected string _additionalEffects = string.Empty;
	/// <summary>
	/// Display class text: a class element's name, "Racial Power", or empty.
	/// </summary>
	protected string _class          = string.Empty;

	#endregion
        #region Constructor

        /// <summary>
        /// A null rulesElem makes a blank card: its holder is built without a power name and later
        /// Updates fill empty fields.
        /// </summary>
        public PowerCardPower(CharacterSheetDisplay parent, RulesElement* rulesElem, string type, bool book) : base(parent, rulesElem, type, book)
        {
            // `lPowerExcludes` is the exclusion list later passed to `BuildSpecificsString` when
            // the power text is built.
            _cardExcludes = lPowerExcludes;

            if (_rulesElem == null)
            {
                _basicAttackHolder = new BasicAttackHolder(_parent, new List<String>());
            }
            else
            {
                _basicAttackHolder = new BasicAttackHolder(_parent, new List<String>(), _workspace.RulesElementName(_rulesElem), false);
            }
            _basicAttackHolder.PowerCard = this;
            // The holder is registered with the parent before InternalId is computed, so every
            // power card, blank or not, appears in the parent's BasicAttackList.
            _parent.BasicAttackList.Add(_basicAttackHolder);
            InternalId = GetInternalId();

	    // Enables the Customize command, which `Customize_Executed` handles.
	    ValidCommands.Add(PowerCard.Customize);
	}

	#endregion
        #region Abstract Methods

        public abstract override void Update();

	#endregion
        #region Properties

        public string IconMelee
        {
            get
            {
                return _iconMelee;
            }
            set
            {
                _iconMelee = value;
                OnPropertyChanged("IconMelee");
            }
        }

	public string IconRange
	{
            get
            {
                return _iconRange;
            }
            set
            {
                _iconRange = value;
                OnPropertyChanged("IconRange");
            }
	}

        public string IconSpray
        {
            get
            {
                return _iconSpray;
            }
            set
            {
                _iconSpray = value;
                OnPropertyChanged("IconSpray");
            }
        }

	public string IconBurst
	{
            get
            {
                return _iconBurst;
            }
            set
            {
                _iconBurst = value;
                OnPropertyChanged("IconBurst");
            }
	}

        public string Range
        {
            get
            {
                return _range;
            }
            set
            {
                _range = value;
                OnPropertyChanged("Range");
            }
        }

        public string AdditionalEffects
        {
            get
            {
                return _additionalEffects;
            }
            set
            {
                _additionalEffects = value;
                OnPropertyChanged("AdditionalEffects");
            }
        }

        public string Class
        {
            get
            {
                return _class;
            }
            set
            {
                _class = value;
                OnPropertyChanged("Class");
            }
        }

	#endregion
        #region Object Methods - Standard

        /// <summary>
        /// Stock elements use their rules ID; custom ones use `"_CUSTOM_"` plus the element name,
        /// so a custom power named "X" gets `"_CUSTOM_X"`; a blank card gets an empty id.
        /// </summary>
        protected override string GetInternalId()
	{
            if (_rulesElem != null)
            {
                if (!_workspace.RulesElementCustom(_rulesElem))
                {
                    return _workspace.RulesElementID(_rulesElem);
                }
                else
                {
                    return "_CUSTOM_" + _workspace.RulesElementName(_rulesElem);
                }
            }

            return string.Empty;
	}

	#endregion
        #region Inherited Methods

        /// <summary>
        /// Only stores the exclusion list and the spellbook flag; the card text is not rebuilt
        /// here. `UpdatePowerCardPower` later reads `_inSpellbook` for the "SPELLBOOK" subtitle.
        /// </summary>
        public override void UpdateData(bool book)
	{
            _cardExcludes = lPowerExcludes;
	    _inSpellbook = book;
	}

        /// <summary>
        /// Writes `&lt;PowerCard Class=".." Blank="true|false"&gt;` with the holder's own layout
        /// element nested inside, so weapon selections are saved with the card.
        /// </summary>
        public override XElement GetLayoutXml()
	{
            XElement xPowerCard = new XElement("PowerCard");
	    xPowerCard.SetAttributeValue("Class", Class.ToString());
	    xPowerCard.SetAttributeValue("Blank", _rulesElem == null);

            xPowerCard.Add(_basicAttackHolder.GetLayoutXml());

	    return xPowerCard;
	}

	#endregion
        #region Protected Methods

        /// <summary>
        /// Fills every power-card property from the rules element, or clears them for a blank card.
        /// It then picks colors by usage Type and finishes with the base `UpdatePowerCard`. Derived
        /// Update methods call it last, after setting their own fields.
        /// </summary>
        protected void UpdatePowerCardPower()
	{
            if (_rulesElem != null)
            {
                bool custom = _workspace.RulesElementCustom(_rulesElem);

                PowerName        = _workspace.RulesElementName(_rulesElem);
                PowerNameSubText = _inSpellbook ? "SPELLBOOK" : string.Empty;
                PowerType        = Type.ToUpper() + " POWER";

                // "Utility" cards get 150 instead of 138 as the third argument to
                // `GetLargestFontSize` when the details text is fitted.
                int max_size = "Utility" == Type ? 150 : 138;
                // Custom elements show their free-text description; stock ones show specifics
                // built by `BuildSpecificsString` with the card's exclusion list applied.
                PowerDetails     = custom ? _workspace.RulesElementDescription(_rulesElem) :
                    BuildSpecificsString(_rulesElem, _cardExcludes, string.Empty);

                // Personalized per-weapon attack and healing text is appended only for stock
                // powers, and only when the parent has PersonalizedData turned on.
                if ((!custom) && (_parent.PersonalizedData))
                    PowerDetails += BuildPowerDetailsString(PowerDetailsFlags.ShowStats);
                PowerDetailsFontSize = GetLargestFontSize(PowerDetails, 232, max_size, 2, 10).ToString();

		// Conditions go in a separate AdditionalEffects field, built with the ShowCond flag alone,
		// and are not part of PowerDetails.
		AdditionalEffects =  (_parent.PersonalizedData) ? BuildPowerDetailsString(PowerDetailsFlags.ShowCond) : string.Empty;

                Range = _workspace.RulesElementField(_rulesElem, RULE.ATTACK_TYPE);
		// The attack-type text, e.g. "Close blast 3", drives the four icon boxes.
		SetIconBoxes(Range);

		string power_class = _workspace.RulesElementField(_rulesElem, RULE.CLASS);
		// An empty CLASS field takes the racial/other branch; there the level is shown as `"*"`
		// because no class level applies.
		if (string.Empty == power_class)
                {
                    // must be racial - disply should be 'Racial Power'
		    string display = _workspace.RulesElementField(_rulesElem, RULE.DISPLAY);
		    if (display.Contains("Racial"))
                    {
		        Class = "Racial Power";
		    }
		    else
                    {
                        Class = string.Empty;
                    }

                    Level = "*";
                }
                else
                {
                    // The CLASS field is looked up as a class-type element, and that element's
                    // display name is shown; an unknown class leaves Class empty.
                    RulesElement* r_elem = _workspace.FindRulesElement(power_class, _workspace.StockTypeClass());
		    Class = r_elem != null ? _workspace.RulesElementName(r_elem) : string.Empty;
		    Level = _workspace.RulesElementField(_rulesElem, RULE.LEVEL);
                }
	    }
	    else
	    {
                PowerName            = string.Empty;
                PowerNameSubText     = string.Empty;
                PowerType            = Type.ToUpper() + " POWER";
                PowerDetails         = string.Empty;
                PowerDetailsFontSize = "8";
                AdditionalEffects    = string.Empty;
                Range                = string.Empty;
                Level                = string.Empty;
		Class                = string.Empty;
            }

	    // A Type other than these four leaves BorderColor and LinerColor as they were.
	    if ("At-Will" == Type)
	    {
                BorderColor = "DarkGreen";
                LinerColor  = "#aaddaa";
	    }
	    else if ("Encounter" == Type)
	    {
                BorderColor = "DarkRed";
                LinerColor  = "#ddbbbb";
	    }
	    else if ("Daily" == Type)
	    {
                BorderColor = "Gray";
                LinerColor  = "LightGray";
	    }
	    else if ("Utility" == Type)
	    {
                BorderColor = "Navy";
                LinerColor  = "#bbbbdd";
	    }

	    UpdatePowerCard();
	}

	/// <summary>
	/// Parses range text into icon values. The prefixes "anged" and "urst" match both capitalized
	/// and lowercase words. Example: "Area burst 1 within 10 squares" gives IconBurst "1" and,
	/// since no "Ranged" text is present, IconRange "10". "Ranged sight" gives IconRange `"*"`.
	/// "Close blast 5" gives IconSpray "5".
	/// </summary>
	protected void SetIconBoxes(String rangeStr)
	{
            IconMelee = rangeStr.Contains("Melee") ? "*" : string.Empty;

            // A numbered ranged match wins over a bare "Ranged", which wins over the "within N
            // squares" fallback.
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(rangeStr, @"anged (\d+)");
            if (m.Success)
            {
                IconRange = m.Groups[1].Value;
            }
	    else if (rangeStr.Contains("Ranged"))
	    {
	        IconRange = "*";
	    }
            else
            {
                m = System.Text.RegularExpressions.Regex.Match(rangeStr, @"within (\d+) squares");
                IconRange = m.Success ? m.Groups[1].Value : string.Empty;
            }

            m = System.Text.RegularExpressions.Regex.Match(rangeStr, @"last (\d+)");
            IconSpray = m.Success ? m.Groups[1].Value : string.Empty;

            m = System.Text.RegularExpressions.Regex.Match(rangeStr, @"urst (\d+)");
            IconBurst = m.Success ? m.Groups[1].Value : string.Empty;
	}

        /// <summary>
        /// Builds a text block from the power's stats, selected by the PowerDetailsFlags bits in
        /// flags. Example: ShowStats|ShowCond (3) yields the weapon lines and healing, then
        /// conditions. Returns an empty string when no stats are available.
        /// </summary>
        protected string BuildPowerDetailsString(int flags)
        {
            CharLoot* weapon = _workspace.DefaultWeapon(_rulesElem);
            D20PowerStats stats = null;
            // Dual powers used with a dual weapon take the melee-preferred stats as the base for
            // the healing, conditions and breakdown sections.
            if ((_workspace.IsDualPower(_rulesElem)) && (weapon != null) &&
		_workspace.IsDualWeapon(weapon))
            {
		// they standardly use 'melee' power_stats here
		stats = _workspace.PowerStats(weapon, _rulesElem, D20Workspace.PREFER_MELEE);
		D20PowerStats ranged_stats = _workspace.PowerStats(weapon, _rulesElem, D20Workspace.PREFER_RANGE);
	    }
	    else
	    {
                stats = _workspace.PowerStats(weapon, _rulesElem);
	    }

            String str = string.Empty;
            if (stats != null)
            {
                if (PowerDetailsFlags.AnyFlagsMatch(flags, PowerDetailsFlags.ShowStats))
                {
                    // Per-weapon attack lines appear only when the power has a HIT entry, i.e.
                    // actually makes an attack roll.
                    if (!String.IsNullOrEmpty(_workspace.RulesElementField(_rulesElem, RULE.HIT)))
                    {
                        D20PowerStats power_stat = null;
                        // loop through weapon selection panel
                        if (_basicAttackHolder.GetSelectedCount() > 0)
                            str += "\n";
                        foreach (WeaponSelection selection in _basicAttackHolder.GetBasicAttackWeapons)
                        {
                            if (selection.Selected)
                            {
                                // A selection without a weapon item is treated as an unarmed
                                // attack.
                                uint unarmed = selection.Weapon == null ? D20Workspace.UNARMED : D20Workspace.NONE;

                                // The selection's label suffix chooses melee or ranged stats for
                                // weapons that have both. Example: "Dagger (Range)" uses
                                // PREFER_RANGE.
                                if (selection.ItemName.EndsWith("(Melee)"))
                                {
                                    power_stat = _workspace.PowerStats(selection.Weapon, _rulesElem, D20Workspace.PREFER_MELEE | unarmed);
                                }
                                else if (selection.ItemName.EndsWith("(Range)"))
                                {
                                    power_stat = _workspace.PowerStats(selection.Weapon, _rulesElem, D20Workspace.PREFER_RANGE | unarmed);
                                }
                                else
                                {
                                    power_stat = _workspace.PowerStats(selection.Weapon, _rulesElem, unarmed);
                                }

                                // Produces lines like "Longsword: +7 attack, 1d8+4 damage"; the
                                // damage part is left out when the stats carry none.
                                str += selection.ItemName + ": " + CharSheetPanel.StrBonusFormat(power_stat.attack) + " attack";
                                if (!string.IsNullOrEmpty(power_stat.damage))
                                    str += ", " + power_stat.damage + " damage";
                                str += "\n";
                            }
                        }
                    }

		    // Healing text gets a newline before it when nothing was written yet; the later
		    // sections instead add a newline only as a separator after existing text.
		    if (string.Empty != stats.healing)
		    {
		        if (string.Empty == str)
                            str += "\n";
                        str += stats.healing;
		    }
                }

                if (PowerDetailsFlags.AnyFlagsMatch(flags, PowerDetailsFlags.ShowCond))
		{
	            if (!String.IsNullOrEmpty(stats.conditions))
		    {
		        if (string.Empty != str)
                            str += "\n";
                        str += stats.conditions.Trim();
		    }
		}
            
		if (PowerDetailsFlags.AnyFlagsMatch(flags, PowerDetailsFlags.ShowHit))
		{
	            if (!String.IsNullOrEmpty(stats.hit_components))
		    {
		        if (string.Empty != str)
                            str += "\n";
                        str += "Breakdown of your attack bonus:\n" + stats.hit_components.Trim();
		    }
		}

                if (PowerDetailsFlags.AnyFlagsMatch(flags, PowerDetailsFlags.ShowDmg))
		{
	            if (!String.IsNullOrEmpty(stats.dmg_components))
		    {
		        if (string.Empty != str)
                            str += "\n";
                        str += "Breakdown of your damage:\n" + stats.dmg_components.Trim();
		    }
		}

                if (PowerDetailsFlags.AnyFlagsMatch(flags, PowerDetailsFlags.ShowHeal))
		{
	            if (!String.IsNullOrEmpty(stats.healing_components))
		    {
		        if (string.Empty != str)
                            str += "\n";
                        str += "Breakdown of your healing:\n" + stats.healing_components.Trim();
		    }
		}
            }

            return str;
        }

        #endregion
	#region Methods

	/// <summary>
	/// Passes the save on to the holder, which owns the weapon selection state.
	/// </summary>
	public void SaveSelections()
	{
	    _basicAttackHolder.SaveSelections();
	}

        /// <summary>
        /// Opens the weapon-selection customization for this card. Any customization panel or power
        /// card already on the parent is closed first through HandleCustomizeClose. Only then is
        /// this card stored in `curPowerCard`, the shade shown and the holder's panel filled and
        /// shown.
        /// </summary>
        public override void Customize_Executed(object sender, RoutedEventArgs e)
	{
	    if ((_parent.curCustPanel != null) || (_parent.curPowerCard != null))
	    {
                _parent.HandleCustomizeClose(null, null);
	    }

            _parent.PopupShade.Visibility = Visibility.Visible;
	    _parent.curPowerCard = this;

            _basicAttackHolder.PopulateBasicAttackSelectionPanel();
            _parent.BasicAttackStackPanel.Visibility = Visibility.Visible;
	}

	#endregion
        #region Static Members

	/// <summary>
	/// Bit flags for `BuildPowerDetailsString`; values can be OR-ed together, e.g. ShowHit|ShowDmg
	/// is 0xC.
	/// </summary>
	public static class PowerDetailsFlags
        {
            /// <summary>
            /// True when the two masks share at least one bit. Example: (0x3 &amp; 0x2) is 2, so
            /// true; (0x1 &amp; 0x4) is 0, so false.
            /// </summary>
            public static bool AnyFlagsMatch(int flags1, int flags2)
            {
                if ((flags1 & flags2) > 0)
                    return true;
                return false;
            }

            public static int ShowStats = 0x1;
            public static int ShowCond  = 0x2;
            public static int ShowHit   = 0x4;
            public static int ShowDmg   = 0x8;
            public static int ShowHeal  = 0x10;
        }

	#endregion
    }

    /// <summary>
    /// Shared base for magic-item cards. It holds the base item element and an optional enchantment
    /// element, and fills item fields such as enhancement, critical, properties, slot, level, price
    /// and usage checkboxes.
    /// </summary>
    public abstract unsafe class PowerCardItem : PowerCard
    {
        #region Abstract Methods

        public abstract override void Update();

        public abstract override XElement GetLayoutXml();

	#endregion
        #region Member Fields

        /// <summary>
        /// Optional enchantment element; when set it, not the base element, supplies the details,
        /// enhancement, critical, properties, level and price.
        /// </summary>
        protected RulesElement* _enchElem = null;
        protected string _itemName       = string.Empty;
        protected string _bonus          = string.Empty;
        protected string _enhancement    = string.Empty;
        protected string _critical       = string.Empty;
        protected string _properties     = string.Empty;
        /// <summary>
        /// Font size computed separately for the Properties text.
        /// </summary>
        protected string _propertiesFontSize = string.Empty;
        protected string _price          = string.Empty;
        protected string _itemSlot       = string.Empty;

	#endregion
        #region Constructor

        /// <summary>
        /// Uses the base constructor without the spellbook argument; name is the display name later
        /// shown as PowerName.
        /// </summary>
        public PowerCardItem(CharacterSheetDisplay parent, RulesElement* rulesElem,
                RulesElement* enchElem, string name, string type) : base(parent, rulesElem, type)
        {
	    _cardExcludes = lItemExcludes;
            _enchElem = enchElem;
	    _itemName = name;
            InternalId = GetInternalId();
	}

	#endregion
        #region Properties

        public string Bonus
        {
            get
            {
                return _bonus;
            }
            set
            {
                _bonus = value;
                OnPropertyChanged("Bonus");
            }
        }

        public string Enhancement
        {
            get
            {
                return _enhancement;
            }
            set
            {
                _enhancement = value;
                OnPropertyChanged("Enhancement");
            }
        }

        public string Critical
        {
            get
            {
                return _critical;
            }
            set
            {
                _critical = value;
                OnPropertyChanged("Critical");
            }
        }

        public string Properties
        {
            get
            {
                return _properties;
            }
            set
            {
                _properties = value;
                OnPropertyChanged("Properties");
            }
        }

        public string PropertiesFontSize
        {
            get
            {
                return _propertiesFontSize;
            }
            set
            {
                _propertiesFontSize = value;
                OnPropertyChanged("PropertiesFontSize");
            }
        }

        public string Price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
                OnPropertyChanged("Price");
            }
        }

        public string ItemSlot
        {
            get
            {
                return _itemSlot;
            }
            set
            {
                _itemSlot = value;
                OnPropertyChanged("ItemSlot");
            }
        }

	#endregion
        #region Object Methods - Standard

        /// <summary>
        /// A stock base with an enchantment gets both rules IDs joined with no separator, so base
        /// "A" plus enchantment "B" gives "AB". Custom items use `"_CUSTOM_"` plus the name.
        /// </summary>
        protected override string GetInternalId()
	{
            if (_rulesElem == null)
            {
                return string.Empty;
            }
            else if (_workspace.RulesElementCustom(_rulesElem))
            {
                return "_CUSTOM_" + _workspace.RulesElementName(_rulesElem);
            }
            else if (_enchElem != null)
            {
                return _workspace.RulesElementID(_rulesElem) + _workspace.RulesElementID(_enchElem);
            }
            else
            {
                return _workspace.RulesElementID(_rulesElem);
            }
	}

	#endregion
        #region Inherited Methods

        public override void UpdateData(bool book)
	{
            _cardExcludes = lItemExcludes;
	    _inSpellbook = book;
	}

        /// <summary>
        /// Overload that also replaces the displayed item name; the text is rebuilt only on the
        /// next Update.
        /// </summary>
        public void UpdateData(string name, bool book)
	{
            UpdateData(book);
	    _itemName  = name;
	}

	/// <summary>
	/// Fills item-card fields and finishes with `UpdatePowerCard`. Custom elements get only their
	/// description and its font size; the other item fields keep earlier values.
	/// </summary>
	protected void UpdatePowerCardItem()
	{
            BorderColor = "DarkOrange";
            LinerColor  = "#ffe3cc";
            PowerName   = _itemName;
            PowerType   = "MAGIC ITEM";

            if (!_workspace.RulesElementCustom(_rulesElem))
            { 
                // The enchantment, when present, is the source for most fields; ItemSlot still
                // comes from the base element.
                RulesElement* item = _enchElem == null ? _rulesElem : _enchElem;

                PowerDetails     = BuildSpecificsString(item, _cardExcludes, "");
                PowerDetailsFontSize = GetLargestFontSize(PowerDetails, 232, 110, 2, 10).ToString();

		Enhancement      = _workspace.RulesElementField(item, RULE.ENHANCEMENT);
		Critical         = _workspace.RulesElementField(item, RULE.CRITICAL);
                Properties       = _workspace.RulesElementField(item, RULE.PROPERTY);
                PropertiesFontSize   = GetLargestFontSize(Properties, 232, 59, 2, 10).ToString();
                ItemSlot         = _workspace.RulesElementField(_rulesElem, RULE.ITEM_SLOT);
                Level            = _workspace.RulesElementField(item, RULE.LEVEL);
		Price            = _workspace.RulesElementField(item, RULE.GOLD);

		// All three usage boxes are cleared before the scan, so a rebuild does not keep stale
		// marks.
		CheckedAtWill = CheckedEncounter = CheckedDaily = false;
                for (int i = 0; i < _workspace.RulesElementSpecificCount(item); ++i)
                {
                    string specific = _workspace.RulesElementSpecificField(item, i);
                    // A specific such as "Power (Daily): ..." sets CheckedDaily. One specific
                    // naming several usages, or several specifics, can set more than one box.
                    if (specific.Contains("Power"))
                    {
                        if (specific.Contains("At-Will"))
			    CheckedAtWill = true;

                        if (specific.Contains("Encounter"))
			    CheckedEncounter = true;

                        if (specific.Contains("Daily"))
			    CheckedDaily = true;
                    }
                }
            }
	    else
	    {
		PowerDetails = _workspace.RulesElementDescription(_rulesElem);
		PowerDetailsFontSize = GetLargestFontSize(PowerDetails, 232, 110, 2, 10).ToString();
	    }

	    UpdatePowerCard();
        }

	#endregion
    }

    /// <summary>
    /// Character summary card: fills name, player, race, class, level, hit points, defenses,
    /// ability scores and passive skills from the workspace. It has no rules element, and the
    /// constructor fills it right away.
    /// </summary>
    public unsafe class CharSummaryCard : PowerCard
    {
        #region Member Fields

        protected string _charName = string.Empty;
        protected string _playerName = string.Empty;
        protected string _race = string.Empty;
        protected string _class = string.Empty;
        protected string _hitPoints = string.Empty;
        protected string _ac = string.Empty;
        protected string _speed = string.Empty;
        protected string _initBonus = string.Empty;
        protected string _strScore = string.Empty;
        protected string _conScore = string.Empty;
        protected string _dexScore = string.Empty;
        protected string _intScore = string.Empty;
        protected string _wisScore = string.Empty;
        protected string _chaScore = string.Empty;
        protected string _fort = string.Empty;
        protected string _reflex = string.Empty;
        protected string _will = string.Empty;
        protected string _perception = string.Empty;
        protected string _insight = string.Empty;

    	#endregion
        #region Constructor

        /// <summary>
        /// Passes a null rules element and an empty type; Update fills everything from
        /// character-wide data.
        /// </summary>
        public CharSummaryCard(CharacterSheetDisplay parent) : base(parent, null, string.Empty)
	    {
            InternalId = GetInternalId();
            Update();
	    }

        protected override string GetInternalId()
	    {
            return "CharSummaryCard";
	    }

	    #endregion
        #region Properties

        public string CharName
        {
            get
            {
                return _charName;
            }
            set
            {
                _charName = value;
                OnPropertyChanged("CharName");
            }
        }

        public string PlayerName
        {
            get
            {
                return _playerName;
            }
            set
            {
                _playerName = value;
                OnPropertyChanged("PlayerName");
            }
        }

        public string Race
        {
            get
            {
                return _race;
            }
            set
            {
                _race = value;
                OnPropertyChanged("Race");
            }
        }

        public string Class
        {
            get
            {
                return _class;
            }
            set
            {
                _class = value;
                OnPropertyChanged("Class");
            }
        }

        public string HitPoints
        {
            get
            {
                return _hitPoints;
            }
            set
            {
                _hitPoints = value;
                OnPropertyChanged("HitPoints");
            }
        }

        public string AC
        {
            get
            {
                return _ac;
            }
            set
            {
                _ac = value;
                OnPropertyChanged("AC");
            }
        }

        public string Speed
        {
            get
            {
                return _speed;
            }
            set
            {
                _speed = value;
                OnPropertyChanged("Speed");
            }
        }

        public string InitBonus
        {
            get
            {
                return _initBonus;
            }
            set
            {
                _initBonus = value;
                OnPropertyChanged("InitBonus");
            }
        }

        public string StrScore
        {
            get
            {
                return _strScore;
            }
            set
            {
                _strScore = value;
                OnPropertyChanged("StrScore");
            }
        }

        public string ConScore
        {
            get
            {
                return _conScore;
            }
            set
            {
                _conScore = value;
                OnPropertyChanged("ConScore");
            }
        }

        public string DexScore
        {
            get
            {
                return _dexScore;
            }
            set
            {
                _dexScore = value;
                OnPropertyChanged("DexScore");
            }
        }

        public string IntScore
        {
            get
            {
                return _intScore;
            }
            set
            {
                _intScore = value;
                OnPropertyChanged("IntScore");
            }
        }

        public string WisScore
        {
            get
            {
                return _wisScore;
            }
            set
            {
                _wisScore = value;
                OnPropertyChanged("WisScore");
            }
        }

        public string ChaScore
        {
            get
            {
                return _chaScore;
            }
            set
            {
                _chaScore = value;
                OnPropertyChanged("ChaScore");
            }
        }

        public string Fort
        {
            get
            {
                return _fort;
            }
            set
            {
                _fort = value;
                OnPropertyChanged("Fort");
            }
        }

        public string Reflex
        {
            get
            {
                return _reflex;
            }
            set
            {
                _reflex = value;
                OnPropertyChanged("Reflex");
            }
        }

        public string Will
        {
            get
            {
                return _will;
            }
            set
            {
                _will = value;
                OnPropertyChanged("Will");
            }
        }

        public string Perception
        {
            get
            {
                return _perception;
            }
            set
            {
                _perception = value;
                OnPropertyChanged("Perception");
            }
        }

        public string Insight
        {
            get
            {
                return _insight;
            }
            set
            {
                _insight = value;
                OnPropertyChanged("Insight");
            }
        }

	#endregion
        #region Inherited Methods

        /// <summary>
        /// Records only the Class attribute, which on this card holds the character's class name
        /// set by Update.
        /// </summary>
        public override XElement GetLayoutXml()
	{
            XElement xPowerCard = new XElement("PowerCard");
            xPowerCard.SetAttributeValue("Class", Class.ToString());

	    return xPowerCard;
	}

        /// <summary>
        /// No card-specific data to store, so this is empty.
        /// </summary>
        public override void UpdateData(bool book)
	{
	}

        public override void Update()
        {
            BorderColor = "Purple";
            LinerColor  = "#ff99ff";
            PowerType   = "Play Data".ToUpper();

            PowerDetails = string.Empty;
            CharName   = _workspace.GetTextString("Name");
            PlayerName = _workspace.GetTextString("Player");

            Race       = GetStockTypeString(_workspace.StockTypeRace());
            Class      = GetStockTypeString(_workspace.StockTypeClass());
            Level      = _workspace.Level().ToString();

            HitPoints  = _workspace.GetCharStat("Hit Points").ToString();
            AC         = _workspace.GetCharStat("AC").ToString();
            Speed      = _workspace.GetCharStat("Speed").ToString();
            // The initiative value is shown with a "+" written in front of it.
            InitBonus  = "+" + _workspace.GetCharStat("Initiative").ToString();

            // Ability scores are read by casting the ScoreType enum values to uint indices.
            StrScore   = _workspace.score_value((uint)ScoreType.Strength).ToString();
            ConScore   = _workspace.score_value((uint)ScoreType.Constitution).ToString();
            DexScore   = _workspace.score_value((uint)ScoreType.Dexterity).ToString();
            IntScore   = _workspace.score_value((uint)ScoreType.Intelligence).ToString();
            WisScore   = _workspace.score_value((uint)ScoreType.Wisdom).ToString();
            ChaScore   = _workspace.score_value((uint)ScoreType.Charisma).ToString();

            Fort       = _workspace.GetCharStat("Fortitude Defense").ToString();
            Reflex     = _workspace.GetCharStat("Reflex Defense").ToString();
	    Will       = _workspace.GetCharStat("Will Defense").ToString();

	    // Passive values are 10 plus the skill total; a Perception total of 7 shows as "17".
	    Perception = (10 + _workspace.GetCharStat("Perception")).ToString();
	    Insight    = (10 + _workspace.GetCharStat("Insight")).ToString();


            UpdatePowerCard();
        }

	#endregion
    }
    
    /// <summary>
    /// Fixed-text card describing action points; it has no rules element and starts with
    /// ActionPoints "1".
    /// </summary>
    public unsafe class ActionPointCard : PowerCard
    {
        #region Member Fields

        protected string _actionPoints = string.Empty;

    	#endregion
        #region Constructor

        public ActionPointCard(CharacterSheetDisplay parent) : base(parent, null, string.Empty, false)
	{
            InternalId = GetInternalId();
            Update();
	}

        protected override string GetInternalId()
	{
            return "ActionPointCard";
	}

	#endregion
        #region Properties

        public string ActionPoints
        {
            get
            {
                return _actionPoints;
            }
            set
            {
                _actionPoints = value;
                OnPropertyChanged("ActionPoints");
            }
        }

	#endregion
        #region Inherited Methods

        /// <summary>
        /// Writes a fixed class name, so the layout identifies this card by type rather than by
        /// rules element.
        /// </summary>
        public override XElement GetLayoutXml()
	{
            XElement xPowerCard = new XElement("PowerCard");
            xPowerCard.SetAttributeValue("Class", "ActionPointCard");

	    return xPowerCard;
	}

        public override void UpdateData(bool book)
	{
	}

        public override void Update()
	{
            BorderColor = "DarkRed";
            LinerColor  = "#ddbbbb";
            PowerType   = "Encounter Special".ToUpper();
            PowerName   = "Action Point";
	    Page        = "PH";

            PowerDetails = "You start with 1 action point. When you reach a milestone, you gain 1 more.\n\n" +
                   "Once per encounter, you can spend 1 action point. You exchange it for an extra action: standard, move, or minor. It's a free action to spend a point. You can do so only on your turn and never during a surprise round. Some class features and paragon path features give you or an ally a bonus for spending an action point to gain an extra action.\n\n" +
                   "Some feats and paragon path features require that you spend action points to use them. Regardless of how you spend a point, you can spend only 1 between short rests.\n\n" +
                   "After an extended rest, you have 1 action point again, even if you had a different number before the extended rest.";


            // Uses larger first two arguments (258, 212) to `GetLargestFontSize` than the power
            // cards' 232 with 138/150, fitting the long fixed text.
            PowerDetailsFontSize = GetLargestFontSize(PowerDetails, 258, 212, 2, 10).ToString();
	    ActionPoints = "1";

	    UpdatePowerCard(false);
	}

	#endregion
    }

    /// <summary>
    /// Power card that adds attack bonus, targeted defense and target text on top of the
    /// `PowerCardPower` fields.
    /// </summary>
    public unsafe class PowerCardBasic : PowerCardPower
    {
        #region Member Fields

	protected string _attack = string.Empty;
	protected string _defense = string.Empty;
	protected string _target = string.Empty;

	#endregion
        #region Constructor

	public PowerCardBasic(CharacterSheetDisplay parent, RulesElement* rulesElem, string type,
            bool book) : base(parent, rulesElem, type, book)
	{
            // Runs the override chain right after the base constructor has created and registered
            // the attack holder.
            Update();
	}

	#endregion
        #region Properties

        public string Attack
        {
            get
            {
                return _attack;
            }
            set
            {
                _attack = value;
                OnPropertyChanged("Attack");
            }
        }

        public string Defense
        {
            get
            {
                return _defense;
            }
            set
            {
                _defense = value;
                OnPropertyChanged("Defense");
            }
        }

        public string Target
        {
            get
            {
                return _target;
            }
            set
            {
                _target = value;
                OnPropertyChanged("Target");
            }
        }

	#endregion
        #region Inherited Methods

	/// <summary>
	/// Reads weapon-independent stats (no weapon passed) for the attack and defense fields. It then
	/// sets Target, preferring TARGET and falling back to TARGETS, and ends with
	/// `UpdatePowerCardPower` for the shared fields.
	/// </summary>
	public override void Update()
	{
            if (_rulesElem != null)
            {
                D20PowerStats power_stat = _workspace.PowerStats(null, _rulesElem);
                // Attack and Defense are shown only when stats exist and the power has a HIT
                // entry; otherwise both are cleared.
                if ((power_stat != null) && !String.IsNullOrEmpty(_workspace.RulesElementField(_rulesElem, RULE.HIT)))
                {
                    Attack =  power_stat.attack.ToString();
                    Defense = ParseDefenseString(power_stat.defense, _workspace.RulesElementField(_rulesElem, RULE.ATTACK));
                }
                else
                {
                    Attack = Defense = string.Empty;
                }

                Target = string.Empty;
                string target = _workspace.RulesElementField(_rulesElem, RULE.TARGET);
                if (string.Empty == target)
                {
		    target = _workspace.RulesElementField(_rulesElem, RULE.TARGETS);
		}
		
		if (string.Empty != target)
		{
		    Target = target;
		}
	    }
	    else
	    {
                Attack  = string.Empty;
                Defense = string.Empty;
                Target = string.Empty;
	    }

	    UpdatePowerCardPower();
	}

        /// <summary>
        /// Shortens a defense name for the small defense box. A result under 8 characters is
        /// returned as is. Longer text is resolved from the "vs. X" phrases in the attack text: one
        /// repeated defense returns its abbreviation, differing ones return `"*"`, and none returns
        /// empty. Example: "Str vs. Reflex ... Str vs. Will" gives `"*"`.
        /// </summary>
        public String ParseDefenseString(String defStr, String atkStr)
        {
            defStr = GetAbbreviatedDefenseString(defStr);
            if (defStr.Length < 8)
                return defStr;

            System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(@"vs\.\s+(\w+)", System.Text.RegularExpressions.RegexOptions.Compiled);
            System.Text.RegularExpressions.MatchCollection mc = rx.Matches(atkStr);
            string def = string.Empty;

            foreach (System.Text.RegularExpressions.Match m in mc)
            {
                System.Text.RegularExpressions.GroupCollection g = m.Groups;
                // Group 1 is the word after "vs."; empty captures are skipped.
                if ((g.Count > 0) && !String.IsNullOrEmpty(g[1].Value))
                {
                    if (string.IsNullOrEmpty(def))
                    {
                        def = g[1].Value;
                    }
                    else
                    {
                        if (g[1].Value != def)
                        {
                            return "*";
                        }
                    }
                }
            }

            return GetAbbreviatedDefenseString(def);
        }

        /// <summary>
        /// Maps full defense names to short ones; already-short names and unknown text come back
        /// unchanged, and null or empty gives empty. "Reflex" becomes "Ref" only when shortReflex
        /// is true.
        /// </summary>
        public static String GetAbbreviatedDefenseString(String defStr, Boolean shortReflex)
        {
            if (string.IsNullOrEmpty(defStr))
                return string.Empty;

            else if ("AC" == defStr || "Fort" == defStr || "Ref" == defStr || "Will" == defStr)
                return defStr;

            else if ("Fortitude" == defStr)
                return "Fort";

            else if ("Reflex" == defStr)
                return shortReflex ? "Ref" : "Reflex";

            else if ("Willpower" == defStr)
                return "Will";

            return defStr;
        }

        /// <summary>
        /// Default form keeps "Reflex" unabbreviated.
        /// </summary>
        public static String GetAbbreviatedDefenseString(String defStr)
        {
            return GetAbbreviatedDefenseString(defStr, false);
        }

	#endregion
    }

    /// <summary>
    /// Power card for utility powers; its only addition is marking one usage checkbox from the
    /// POWER_USAGE field.
    /// </summary>
    public unsafe class PowerCardUtility : PowerCardPower
    {
        #region Constructor

	public PowerCardUtility(CharacterSheetDisplay parent, RulesElement* rulesElem, string type,
            bool book) : base(parent, rulesElem, type, book)
	{
            Update();
	}

	#endregion
        #region Inherited Methods

	public override void Update()
	{
            // Boxes are cleared first; only an exact "At-Will", "Encounter" or "Daily" value sets
            // one, so at most one box is marked.
            CheckedAtWill = CheckedEncounter = CheckedDaily = false;
            string usage;
            if (_rulesElem != null)
            {
		usage = _workspace.RulesElementField(_rulesElem, RULE.POWER_USAGE);
                if (usage == "At-Will")
		    CheckedAtWill = true;
                else if (usage == "Encounter")
		    CheckedEncounter = true;
                else if (usage == "Daily")
		    CheckedDaily = true;
	    }

	    UpdatePowerCardPower();
	}

	#endregion
    }

    /// <summary>
    /// Concrete magic-item card; with neither a base nor an enchantment element it fills a fixed
    /// set of text values instead of reading the workspace.
    /// </summary>
    public unsafe class PowerCardMagicItem : PowerCardItem
    {
        #region Constructor

        public PowerCardMagicItem(CharacterSheetDisplay parent, RulesElement* baseElem,
                RulesElement* enchElem, string name, string type) : base(parent, baseElem, enchElem, name, type)
	{
            Update();
	}

	#endregion
        #region Inherited Methods

        /// <summary>
        /// Writes only a fixed class name, with no element IDs.
        /// </summary>
        public override XElement GetLayoutXml()
	{
            XElement xPowerCard = new XElement("PowerCard");
            xPowerCard.SetAttributeValue("Class", "PowerCardMagicItem");

	    return xPowerCard;
	}

        public override void Update()
	{
            // Only the case where both elements are null takes this branch; if either is present
            // the item path runs.
            if ((_rulesElem == null) && (_enchElem == null))
            {
                InternalId       = "Garrolix";
                PowerName        = "Garrolix' Instant Cash Card";
                PowerType        = "$$$ Magic $$$";
                BorderColor      = "DarkOrange";
                LinerColor       = "#ffe3cc";
                Keywords         = "Garrolix, Bling, Incantation, Gold, Money";
                Action           = "Major";
                Bonus            = "$$$";
                Enhancement      = "Gain Unlimited Gold";
                Critical         = "+13d20 Gold Damage";
                Properties       = "Trigger: You add the ability to print Power Cards.\n";
                Properties      += "Special: Not usable by Elf.";
                PropertiesFontSize   = "10";
                PowerDetails     = "Power (Lifetime): Gain unlimited gold until the end of time. This ability may only be used once, out of combat, as a Major Action. If used, you must retire from the game forever and work for 'the spellcasters' for the rest of your life adding other useful features that cause this effect for others. If you are a Paladin, you must sacrifice all of your wealth to your diety and go back to crying about how broken your class is.";
		PowerDetailsFontSize = "10";
                ItemSlot         = "$$$";
                Level            = "$$";
		Price            = "40 hrs";
		Page             = "DDI $$$";
	    }
	    else
	    {
	        UpdatePowerCardItem();
	    }
	}

	#endregion
    }

    /// <summary>
    /// Second Wind card built on `PowerCardBasic` with no rules element. Race and character stats
    /// set its action, healing amount and surges per day.
    /// </summary>
    public unsafe class SecondWindCard : PowerCardBasic
    {
        #region Member Fields

        protected string _surgeValue   = string.Empty;
        protected string _surgesPerDay = string.Empty;

        #endregion
        #region Constructor


        /// <summary>
        /// PowerCardBasic's constructor already calls Update, which dispatches to this class's
        /// override. The InternalId computed there is empty because the element is null, so it is
        /// replaced here and Update runs again.
        /// </summary>
        public SecondWindCard(CharacterSheetDisplay parent) : base(parent, null, string.Empty, false)
	{
	    InternalId = "SecondWindCard";
	    Update();
	}

        #endregion
        #region Properties

        public string SurgeValue
        {
            get
            {
                return _surgeValue;
            }
            set
            {
                _surgeValue = value;
                OnPropertyChanged("SurgeValue");
            }
        }

        public string SurgesPerDay
        {
            get
            {
                return _surgesPerDay;
            }
            set
            {
                _surgesPerDay = value;
                OnPropertyChanged("SurgesPerDay");
            }
        }

	#endregion
        #region Inherited Methods

        public override XElement GetLayoutXml()
	{
            XElement xPowerCard = new XElement("PowerCard");
            xPowerCard.SetAttributeValue("Class", Class.ToString());

	    return xPowerCard;
	}

	/// <summary>
	/// Nothing to store for this card, so this is empty.
	/// </summary>
	public override void UpdateData(bool book)
	{
	}

        public override void Update()
        {
            // Only the first race entry on the character is checked for the dwarf rule.
            string race = CharSheetPanel.GetFirstOfStockType(_workspace.StockTypeRace(), _workspace);

            BorderColor = "DarkRed";
            LinerColor  = "#ddbbbb";
            PowerType   = "Encounter Action".ToUpper();
            PowerName   = "Second Wind";
            Page        = "PH";
            // Dwarves take the minor action; the matching note is set in AdditionalEffects below.
            Action      = "Dwarf" == race ? "Minor" : "Standard";
            Range       = "Personal";
            Target      = "Self";

            int maxHitPoints = _workspace.GetCharStat("Hit Points");
            // A quarter of maximum hit points, rounded down by integer division, plus the Healing
            // Surge Value bonus. Example: 45 hit points and a bonus of 2 give 11 + 2 = 13.
            SurgeValue = (maxHitPoints/4 + _workspace.GetCharStat("Healing Surge Value")).ToString();
            SurgesPerDay = _workspace.GetCharStat("Healing Surges").ToString();

            PowerDetails = 
                "Effect: You spend a healing surge and regain " + SurgeValue + " hit points. You gain a +2 bonus to all defenses until the start of your next turn.\n\n";
            AdditionalEffects = "Dwarf" == race ? "Second wind is a minor action for dwarves." : string.Empty;
            PowerDetailsFontSize = GetLargestFontSize(PowerDetails, 232, 228, 2, 10).ToString();
        }

	#endregion
    }
}
