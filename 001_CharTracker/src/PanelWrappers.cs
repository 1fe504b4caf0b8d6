/*
 * View models for the read-only character sheet panels; most read values from the rules engine
 * workspace and expose them as change-notifying properties for data binding. Each panel model
 * derives from PanelDataModelBase, takes the builder, panel and panel type in its constructor, and
 * calls UpdatePanel there so the first display is already filled. UpdatePanel is the refresh path:
 * it rewrites the panel's properties or list from current character data. The loot list and magic
 * item wrappers turn loot entries into display strings and fold a rules element's Count field into
 * the loot count. CharLootHolder bundles a loot pointer with its rules elements for that
 * formatting.
 */
namespace CharTracker
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using DataBinding;
    using RulesEngineCommon;
    using RulesEngineCommon.Companion;
    using D20RulesEngine;

    /// <summary>
    ///  Models a single item on a readonly character sheet, various panels use a collection of these elements
    /// </summary>
    public class PanelItemModelMagicItem: NotifyPropertyChangedBase, IOwnedObject
    {
        private unsafe D20RulesEngine.CharLoot* _charLoot;
        private string _itemName;
        private string _slotName;
        private string _displayName;
        private bool _isUsed;

        /// <summary>
        /// Owner is required by IOwnedObject and is assigned from outside; nothing in this class
        /// reads it.
        /// </summary>
        public object Owner { get; set; }

        /// <summary>
        /// Character Loot item wrapped by this view model.
        /// </summary>
        public unsafe D20RulesEngine.CharLoot* CharLoot
        {
            get { return _charLoot; }
            protected set { _charLoot = value; }
        }

        /// <summary>
        /// Name of the item.
        /// </summary>
        public string ItemName
        {
            get { return _itemName; }
            protected set { _itemName = value; }
        }

        /// <summary>
        /// The loot slot item resides in e.g. Amulet or Woundrod etc.
        /// </summary>
        public string SlotName
        {
            get { return _slotName; }
            // Setters go through UpdatePropertyValue so bindings receive change notification;
            // ItemName has a plain protected setter and raises none.
            set { UpdatePropertyValue(()=>SlotName, ref _slotName, value); }
        }

        /// <summary>
        /// Becomes Item Name + Slot Name
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set { UpdatePropertyValue(()=>DisplayName, ref _displayName, value); }
        }

        /// <summary>
        /// Whether or not the item's power activation has been used.
        /// </summary>
        public bool IsUsed
        {
            get { return _isUsed; }
            set { UpdatePropertyValue(()=>IsUsed, ref _isUsed, value); }
        }

        /// <summary>
        /// Creates an empty item for the given slot.
        /// </summary>
        public PanelItemModelMagicItem(string slot)
        {
            // Only the slot is set; ItemName and DisplayName stay null until SetItemData is
            // called.
            SlotName = slot;
        }

        /// <summary>
        /// Creates an item for the given slot and fills it from the loot holder.
        /// </summary>
        public PanelItemModelMagicItem(string slot, D20Workspace ws, CharLootHolder curLoot)
        {
            // SlotName must be assigned before SetItemData, because SetItemData reads it to decide
            // whether to append the item slot type.
            SlotName = slot;
            SetItemData(ws, curLoot);
        }

        /// <summary>
        /// Update this view model with new data
        /// </summary>
        public unsafe void SetItemData(D20Workspace ws, CharLootHolder curLoot)
        {
            // The display text is built in the order name, slot type, count, equipped flag.
            // Example: name "Cloak", Item Slot field "Neck", empty SlotName, loot count 1 and
            // equipped gives "Cloak (Neck) (E)".
            string name = ws.CharLootName(curLoot.loot);

            string type = ws.RulesElementField(curLoot.elem, "Item Slot");

            // Any equip value above zero counts as equipped and adds " (E)"; zero or negative adds
            // nothing.
            string isEquipped = (ws.CharLootEquip(curLoot.loot) > 0) ? " (E)" : String.Empty;

            // The Item Slot field of the base element is shown only for weapons or when this
            // wrapper has no slot name of its own.
            string itemSlot = (curLoot.isWeapon || String.IsNullOrEmpty(this.SlotName))
                                 ? " (" + type + ")"
                                 : String.Empty;

            // GetCountStr returns empty for a count of one or less, so a single item carries no
            // count suffix.
            string display = name + itemSlot + curLoot.GetCountStr(ws) + isEquipped;

            // The used flag is a workspace string keyed by the item name, so two items with the
            // same name share one flag.
            string usage = "USAGE_" + name;

            this.ItemName    = name;
            this.DisplayName = display;
            // BasicUtils turns the stored string into a bool; how a missing key reads depends on
            // that helper.
            this.IsUsed      = BasicUtils.GetWorkspaceStringAsBool(ws, usage);
        }
    }

    /// <summary>
    /// Panel model for the striped loot lists, showing character sheet loot filtered to a specific loot-type.
    ///
    /// LootList is a collection of these classes which is the model for the striped list.
    /// </summary>
    public class PanelModelLootList : PanelDataModelBase
    {
        /// <summary>
        /// Rows for the striped list; UpdatePanel clears and refills this same instance rather than
        /// replacing it, so bindings keep one collection.
        /// </summary>
        private ObservableList<PanelItemModelLoot> _lootList;
        /// <summary>
        /// Collection of loot wrapped by PanelItemModelLoot.
        /// </summary>
        [OwnedList]
        public ObservableList<PanelItemModelLoot> LootList
        {
            get { return _lootList; }
            set { UpdatePropertyValue(()=>LootList, ref _lootList, value); }
        }

        /// <summary>
        /// Non-trivial panel model, inherits from PanelDataModelBase
        /// </summary>
        public PanelModelLootList(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type)
            : base(builder, panel, type)
        {
            // The list must exist before UpdatePanel runs, since UpdatePanel clears and fills it.
            this.LootList = new ObservableList<PanelItemModelLoot>();
            UpdatePanel();
        }

        /// <summary>
        /// Rebuilds the loot list from the character's loot.
        /// </summary>
        public override unsafe void UpdatePanel()
        {
            D20RulesEngine.D20Workspace ws = this.Builder.Workspace;

            // Clearing first makes every call a full rebuild; otherwise rows from an earlier
            // refresh would remain next to the new ones.
            LootList.Clear();

            // Display filter. 
            //
            // MAGIC_ITEMS includes rituals, and everything else.
            // RITUALS singles out rituals alone.
            // OTHER_EQUIPMENT singles out everything else but rituals.
            // LANDSCAPE are the copies.

            PanelTypes desiredType = _type;
            bool landscape = false;

            // Landscape variants map to their base type for filtering and only change the number
            // of padding rows.
            if (PanelTypes.OTHER_EQUIPMENT_LANDSCAPE == _type)
            {
                desiredType = PanelTypes.OTHER_EQUIPMENT;
                landscape = true;
            }

            if (PanelTypes.RITUALS_LANDSCAPE == _type)
            {
                desiredType = PanelTypes.RITUALS;
                landscape = true;
            }

            // Target row count is 11 in landscape and 13 otherwise; rows are padded up to it but
            // never trimmed, so more matching items than this give a longer list.
            int spaces = landscape ? 11 : 13;

            // With the desiredType computed above, now iterate the loot
            //
            D20RulesEngine.CharLoot* curLoot = null;
            // Starting from null, each call receives the previous pointer, and the loop ends when
            // null comes back.
            while ((curLoot = ws.IterateCharLoot(curLoot)) != null)
            {
                RulesElement* pElem = ws.CharLootBase(curLoot);
                RulesElement* pEnch = ws.CharLootEnchant(curLoot);

                // A magic item type, any enchantment, or a non-magic implement counts as a magic
                // item; otherwise a ritual type counts as a ritual; everything else is other
                // equipment. The magic check runs first, so an enchanted entry never reaches the
                // ritual test.
                PanelTypes curType = PanelTypes.OTHER_EQUIPMENT;

                if (ws.RulesElement_type(pElem) == ws.StockTypeMagicItem() || pEnch != null || BasicUtils.IsNonMagicImplement(ws, pElem))
                    curType = PanelTypes.MAGIC_ITEMS_PANEL;

                else if (ws.RulesElement_type(pElem) == ws.StockTypeRitual())
                    curType = PanelTypes.RITUALS;

                // Actual display filter
                if (desiredType == curType)
                {
                    string name = ws.CharLootName(curLoot);

                    string isEquipped = ws.CharLootEquip(curLoot) > 0 ? " (E)" : String.Empty;

                    // Rituals come in multiple counts of basically the same item.  The item is in ToolSet collection
                    // marked as count, and then count is overriden on the character ritual.  We compress all these
                    // into a single character sheet entry for consolidation and easier display.
                    //
                    string ritualOrNot = ws.RulesElementField(pElem, "Count");
                    // A missing Count field (null) gives 0; for non-numeric text the result is
                    // whatever NumberHelpers.TryParseInt returns.
                    int ritualCount    = (ritualOrNot == null) ? 0 : NumberHelpers.TryParseInt(ritualOrNot);
                    // A positive Count multiplies the loot count: loot count 2 with Count "3"
                    // gives 6 and the row reads "Name (6)". With no positive Count the loot count
                    // is used as is.
                    int count_         = (ritualCount > 0) ? ws.CharLootCount(curLoot) * ritualCount
                                                           : ws.CharLootCount(curLoot);

                    // Entries whose count is below one are skipped, so zero-count loot takes no
                    // row.
                    if (1 <= count_)
                    {
                        // A count of exactly one shows no suffix; larger counts show in
                        // parentheses with a leading space.
                        string rCount = (count_ == 1) ? String.Empty :  " (" + count_.ToString() + ")";

                        LootList.Add(new PanelItemModelLoot(name + rCount + isEquipped));
                    }
                }
            }

            // Populate to the size of the spaces needed
            //
            while (LootList.Count < spaces)
                LootList.Add(new PanelItemModelLoot(String.Empty));
        }
    }

    /// <summary>
    /// A view model wrapper about the non-trivial panel item representing an item of character sheet
    /// loot to display to the user: armor, magic weapons magic items, implements, rituals.
    /// </summary>
    public class PanelItemModelLoot: RulesEnginePropertyWrapperBase, IOwnedObject
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set { UpdatePropertyValue(()=>Name, ref _name, value); }
        }

        /// <summary>
        /// Creates a loot entry with the given display name.
        /// </summary>
        public PanelItemModelLoot(string name)
        {
            // PanelModelLootList creates these with an empty name as blank padding rows.
            Name = name;
        }
    }

    /// <summary>
    /// A panel data model is a view model for the data wrapped in a
    /// MobilePanel.
    ///
    /// A simple panel like notes contains mostly text and colors.
    /// </summary>
    public class PanelModelNotes: PanelDataModelBase
    {
        private double _height;
        private string _note;
        private Visibility _visibility;

        public double Height
        {
            get { return _height; }
            set { UpdatePropertyValue(()=>Height, ref _height, value); }
        }

        public string Note
        {
            get { return _note; }
            set { UpdatePropertyValue(()=>Note, ref _note, value); }
        }

        public Visibility Visibility
        {
            get { return _visibility; }
            set { UpdatePropertyValue(()=>Visibility, ref _visibility, value); }
        }

        /// <summary>
        /// Non-trivial panel model, inherits from PanelDataModelBase
        /// </summary>
        public PanelModelNotes(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type, double height)
            : base(builder, panel, type)
        {
            // A positive height from the caller wins; zero or negative falls back to 233 for the
            // session landscape note and 110 for every other type.
            if (height > 0)
            {
                Height = height;
            }
            else
            {
                Height = _type == PanelTypes.NOTES_SESSION_LANDSCAPE ? 233 : 110;
            }
            // Height must be set before this call, since Height is among the settings
            // SerializeSpecific writes.
            UpdatePanel();
        }

        /// <summary>
        /// A character sheet note each page has, or background
        /// </summary>
        public override unsafe void UpdatePanel()
        {
            D20RulesEngine.D20Workspace ws = this.Builder.Workspace;

            // The note text is keyed by the panel's display name, so each panel type reads its own
            // "NOTE_" text string.
            string pgName = PanelFactory.GetPanelName(_type);

            string txt = ws.GetTextString("NOTE_" + pgName);

            // Only when no note text is stored does the Character Background panel build text from
            // rules data; other panels then show an empty note.
            if (String.IsNullOrEmpty(txt))
            {
                if (pgName == "Character Background")
                {
                    StringBuilder sbBackground = new StringBuilder();
                    StringBuilder sbCampaign   = new StringBuilder();

                    bool campaignFeatures = false;
                    //
                    // If background and campaign story features then apply a certain order.
                    //
                    {
                        D20RulesEngine.CharElement* curFeature = null;
                        // Walks the character's background elements; entries that map to no rules
                        // element are skipped.
                        while ((curFeature = ws.IterateCharElements(curFeature, ws.StockTypeBackground())) != null)
                        {
                            RulesElement* pElem = ws.CharToRulesElement(curFeature);

                            if (pElem != null)
                            {
                                string sd = ws.RulesElementField(pElem, "Short Description");

                                string ck = ws.RulesElementField(pElem, "Common Knowledge");

                                // A non-empty category marks a campaign feature, which goes to a
                                // separate builder so that all campaign features end up after the
                                // ordinary background entries.
                                string field = ws.RulesElementCategory(pElem);

                                if (!String.IsNullOrEmpty(field))
                                {
                                    // Campaign feature if field has a category
                                    sbCampaign.Append("\n");
                                    sbCampaign.Append(ws.RulesElementName(pElem));
                                    sbCampaign.Append("\n");
                                    // Short Description is preferred, and Common Knowledge fills
                                    // in when it is empty. Campaign entries start with a newline,
                                    // which separates each one from the text before it.
                                    sbCampaign.Append(String.IsNullOrEmpty(sd) ? ck : sd);

                                    campaignFeatures = true;
                                }
                                else
                                {
                                    // Background entries hold the element name, the description
                                    // and the Benefit field, each on its own line.
                                    sbBackground.Append(ws.RulesElementName(pElem));
                                    sbBackground.Append("\n");
                                    sbBackground.Append(String.IsNullOrEmpty(sd) ? ck : sd);
                                    sbBackground.Append("\n");
                                    sbBackground.Append(ws.RulesElementField(pElem, "Benefit"));

                                    campaignFeatures = true;
                                }
                            }
                        }

                        // If background story and campaign story features then
                        // display campaign features at the end
                        //
                        if (campaignFeatures)
                        {
                            sbBackground.Append(sbCampaign.ToString());

                            this.Note       = sbBackground.ToString();
                            // Across every branch of this method, Visibility is Hidden whenever
                            // note text is shown and Visible when the note is empty.
                            this.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            this.Note       = String.Empty;
                            this.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    this.Note       = String.Empty;
                    this.Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.Note       = txt;
                this.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Panel-specific serialized settings: the panel height.
        /// </summary>
        protected override string SerializeSpecific()
        {
            // Only the height is saved, as "Height=" followed by the number formatted by
            // double.ToString in the current culture.
            return "Height="+Height.ToString();
        }
    }

    /// <summary>
    /// Encumbrance and money panel; all values are preformatted strings, and all of them are
    /// cleared to empty on a blank sheet.
    /// </summary>
    public class PanelModelWealth: PanelDataModelBase
    {
        private string _onHand;
        private string _stored;
        private string _currentEncumbrance;
        private string _currentLoad;
        private string _bonusWeight;
        private string _encumbranceLimit;

        public string OnHand
        {
            get { return _onHand; }
            set { UpdatePropertyValue(()=>OnHand, ref _onHand, value); }
        }

        public string Stored
        {
            get { return _stored; }
            set { UpdatePropertyValue(()=>Stored, ref _stored, value); }
        }

        public string CurrentEncumbrance
        {
            get { return _currentEncumbrance; }
            set { UpdatePropertyValue(()=>CurrentEncumbrance, ref _currentEncumbrance, value); }
        }

        public string CurrentLoad
        {
            get { return _currentLoad; }
            set { UpdatePropertyValue(()=>CurrentLoad, ref _currentLoad, value); }
        }

        public string BonusWeight
        {
            get { return _bonusWeight; }
            set { UpdatePropertyValue(()=>BonusWeight, ref _bonusWeight, value); }
        }

        public string EncumbranceLimit
        {
            get { return _encumbranceLimit; }
            set { UpdatePropertyValue(()=>EncumbranceLimit, ref _encumbranceLimit, value); }
        }

        /// <summary>
        /// Non-trivial panel model, inherits from PanelDataModelBase
        /// </summary>
        public PanelModelWealth(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type)
            : base(builder, panel, type)
        {
            UpdatePanel();
        }

        public override unsafe void UpdatePanel()
        {
            // A blank sheet clears every field and returns without reading the workspace.
            if (_parent.ParentDisplay.IsBlankSheet)
            {
                this.OnHand             = String.Empty;
                this.Stored             = String.Empty;
                this.CurrentEncumbrance = String.Empty;
                this.CurrentLoad        = String.Empty;
                this.BonusWeight        = String.Empty;
                this.EncumbranceLimit   = String.Empty;
                return;
            }

            D20RulesEngine.D20Workspace ws = this.Builder.Workspace;

            //
            // Encumbrance and where you currently fall
            //
            double weight = ws.StockStatWeight();

            // A negative weight from the engine is clamped to zero before coin weight is added.
            if (weight < 0.0)
                weight = 0.0;

            // Strength score plus/minus load encumbrance
            //
            int strength = ws.StockStatSTR();
            // The load adjustment shifts the effective strength S used for every load band and for
            // the limit below.
            strength    += ws.StockStatStrLoadAdjust();

            // Encumbrance is 1lb for every 50 coins carried, rounded down.
            {
                D20RulesEngine.D20Currency carriedCoins = new D20RulesEngine.D20Currency();

                double money = 0;

                // If the carried money string does not parse, no coin weight is added.
                if(carriedCoins.FromString(ws.GetPerLevelString("Carried Money")))
                {
                    // All coin fields are summed as one count, with Astral contributing a tenth of
                    // its value. Example: 120 copper and 30 silver give 150 coins, and Floor(150 /
                    // 50) adds 3 to the weight.
                    double totalCoins = carriedCoins.Copper + carriedCoins.Silver + carriedCoins.Gold + carriedCoins.Platinum + (carriedCoins.Astral / 10.0);

                    money = Math.Floor(totalCoins / 50);	// rounded down
                }

                weight += money;
            }

            // Current weight, as is
             this.CurrentEncumbrance = weight.ToString();

            // Apply load boundaries to current weight
            if (weight <= strength * 10)
            {
                // Load bands by effective strength S: up to 10·S has no suffix, up to 20·S is
                // heavy, up to 50·S is drag, and anything above that is overloaded. With S = 14,
                // 140 has no suffix, 141 is heavy and 701 is overloaded.
                this.CurrentLoad = String.Empty;
            }
            else if (weight <= strength * 20)
            {
                this.CurrentLoad = " (Heavy Load)";
            }
            else if (weight <= strength * 50)
            {
                this.CurrentLoad = " (Drag Load)";
            }
            else
            {
                this.CurrentLoad = " (Overloaded)";
            }

            // The Weight Discount stat is shown as a bonus and lowers the encumbrance limit.

            int discount = ws.GetCharStat("Weight Discount");

            // A non-zero discount is shown in bonus format inside parentheses; zero shows nothing.
            this.BonusWeight = discount != 0 ? " (" + GeneralHelpers.BonusFormat(discount) + ")"
                                             : String.Empty;

            // On hand and stored money show the raw per-level strings, not the coin totals
            // computed above.
            this.OnHand = ws.GetPerLevelString("Carried Money");
            this.Stored = ws.GetPerLevelString("Stored Money");

            // The limit is 10·S minus the discount: S = 14 with a discount of 5 gives 135.
            this.EncumbranceLimit = (strength * 10 + discount * (-1)).ToString();
        }
    }

    /// <summary>
    /// Portrait panel that tracks the portrait file and a scaling state. It listens for portrait
    /// changes through the WPF weak event pattern, so the character info object does not hold a
    /// strong reference to this panel.
    /// </summary>
    public class PanelModelPortrait : PanelDataModelBase, IWeakEventListener
    {
        private bool _isScaled;
        private string _portraitFile;
        private double _scaleFactor;
        private Thickness _panMargin;
        private double _minScale;
        private double _maxScale;
        private double _scaleIncrement;

        public bool IsScaled
        {
            get { return _isScaled; }
            set { UpdatePropertyValue(()=>IsScaled, ref _isScaled, value); }
        }

        public string PortraitFile
        {
            get { return _portraitFile; }
            set { UpdatePropertyValue(()=>PortraitFile, ref _portraitFile, value); }
        }

        public double ScaleFactor
        {
            get { return _scaleFactor; }
            set { UpdatePropertyValue(()=>ScaleFactor, ref _scaleFactor, value); }
        }

        public Thickness PanMargin
        {
            get { return _panMargin; }
            set { UpdatePropertyValue(()=>PanMargin, ref _panMargin, value); }
        }

        public double MinScale
        {
            get { return _minScale; }
            set { UpdatePropertyValue(()=>MinScale, ref _minScale, value); }
        }

        public double MaxScale
        {
            get { return _maxScale; }
            set { UpdatePropertyValue(()=>MaxScale, ref _maxScale, value); }
        }

        public double ScaleIncrement
        {
            get { return _scaleIncrement; }
            set { UpdatePropertyValue(()=>ScaleIncrement, ref _scaleIncrement, value); }
        }

        public PanelModelPortrait(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type)
            : base(builder, panel, type)
        {
            // Scale and pan start at identity values before the first UpdatePanel.
            this.ScaleFactor = 1.0;
            this.PanMargin   = new Thickness(0);
            // On this first call PortraitFile is still null, so IsScaled is set to false unless
            // the character portrait is also null.
            UpdatePanel();

            // Track the character sheet info changes for portrait
            System.ComponentModel.PropertyChangedEventManager.AddListener(builder.CharacterData.CharacterInfo, this, "CharacterPortrait");
        }

        public override void UpdatePanel()
        {
            // Scaling is reset only when the portrait path actually changes; a refresh with the
            // same file keeps the current scaling.
            if (this.PortraitFile != CharInfo.CharacterPortrait)
            {
                this.IsScaled = false;
            }

            this.PortraitFile = CharInfo.CharacterPortrait;
        }

        /// <summary>
        /// Called by PropertyChangedEventManager for the CharacterPortrait property registered in
        /// the constructor. Any such change resets scaling, and returning true reports the event as
        /// handled to the manager.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            System.ComponentModel.PropertyChangedEventArgs args = e as System.ComponentModel.PropertyChangedEventArgs;
            if (args.PropertyName == "CharacterPortrait")
            {
                this.IsScaled = false;
            }
            return true;
        }
    }

    /// <summary>
    ///  Companion Panel Model
    /// </summary>
    public class PanelModelCompanion : PanelDataModelBase
    {
        // Text strings holding the companion's name and appearance
        private const string COMPANION_NAME_TS = "_COMPANION_NAME";
        private const string COMPANION_APPEARANCE_TS = "_COMPANION_APPEARANCE";

        private string _name;
        private string _str;
        private string _con;
        private string _dex;
        private string _int;
        private string _wis;
        private string _cha;
        private string _size;
        private string _speed;
        private string _vision;
        private string _armorClass;
        private string _fort;
        private string _reflex;
        private string _will;
        private string _hitPoints;
        private string _surges;
        private string _attack;
        private string _damage;
        private string _basicAttack;
        private string _power;
        /// <summary>
        /// PowerVisible is Collapsed only when a shown companion has no power text; the clearing
        /// branch leaves it Visible.
        /// </summary>
        private Visibility _powerVisible;
        private string _skills;

        public string Name
        {
            get { return _name; }
            set { UpdatePropertyValue(()=>Name, ref _name, value); }
        }

        public string Str
        {
            get { return _str; }
            set { UpdatePropertyValue(()=>Str, ref _str, value); }
        }

        public string Con
        {
            get { return _con; }
            set { UpdatePropertyValue(()=>Con, ref _con, value); }
        }

        public string Dex
        {
            get { return _dex; }
            set { UpdatePropertyValue(()=>Dex, ref _dex, value); }
        }

        public string Int
        {
            get { return _int; }
            set { UpdatePropertyValue(()=>Int, ref _int, value); }
        }

        public string Wis
        {
            get { return _wis; }
            set { UpdatePropertyValue(()=>Wis, ref _wis, value); }
        }

        public string Cha
        {
            get { return _cha; }
            set { UpdatePropertyValue(()=>Cha, ref _cha, value); }
        }

        public string Size
        {
            get { return _size; }
            set { UpdatePropertyValue(()=>Size, ref _size, value); }
        }

        public string Speed
        {
            get { return _speed; }
            set { UpdatePropertyValue(()=>Speed, ref _speed, value); }
        }

        public string Vision
        {
            get { return _vision; }
            set { UpdatePropertyValue(()=>Vision, ref _vision, value); }
        }

        public string ArmorClass
        {
            get { return _armorClass; }
            set { UpdatePropertyValue(()=>ArmorClass, ref _armorClass, value); }
        }

        public string Fort
        {
            get { return _fort; }
            set { UpdatePropertyValue(()=>Fort, ref _fort, value); }
        }

        public string Reflex
        {
            get { return _reflex; }
            set { UpdatePropertyValue(()=>Reflex, ref _reflex, value); }
        }

        public string Will
        {
            get { return _will; }
            set { UpdatePropertyValue(()=>Will, ref _will, value); }
        }

        public string HitPoints
        {
            get { return _hitPoints; }
            set { UpdatePropertyValue(()=>HitPoints, ref _hitPoints, value); }
        }

        public string Surges
        {
            get { return _surges; }
            set { UpdatePropertyValue(()=>Surges, ref _surges, value); }
        }

        public string Attack
        {
            get { return _attack; }
            set { UpdatePropertyValue(()=>Attack, ref _attack, value); }
        }

        public string Damage
        {
            get { return _damage; }
            set { UpdatePropertyValue(()=>Damage, ref _damage, value); }
        }

        public string BasicAttack
        {
            get { return _basicAttack; }
            set { UpdatePropertyValue(()=>BasicAttack, ref _basicAttack, value); }
        }

        public string Power
        {
            get { return _power; }
            set { UpdatePropertyValue(()=>Power, ref _power, value); }
        }

        public Visibility PowerVisible
        {
            get { return _powerVisible; }
            set { UpdatePropertyValue(()=>PowerVisible, ref _powerVisible, value); }
        }

        public string Skills
        {
            get { return _skills; }
            set { UpdatePropertyValue(()=>Skills, ref _skills, value); }
        }

        /// <summary>
        /// Non-trivial panel model, inherits from PanelDataModelBase
        /// </summary>
        public PanelModelCompanion(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type)
            : base(builder, panel, type)
        {
            UpdatePanel();
        }

        /// <summary>
        /// Fills the companion panel from the chosen companion, if the character has the companion feature.
        /// </summary>
        public override unsafe void UpdatePanel()
        {
            D20RulesEngine.D20Workspace ws = this.Builder.Workspace;

            //
            // Find the latest chosen companion whenever the user changes it.
            //
            D20RulesEngine.RulesElement* companion = null;

            // Companion data is shown only when the rules element with this fixed ID exists, the
            // character has it, and a companion choice has a chosen element.
            D20RulesEngine.RulesElement* commonCompany = ws.FindRulesElement("ID_FMP_CLASS_FEATURE_1030");

            bool hasCommonCompaion = commonCompany != null && ws.HasRulesElement(commonCompany);

            if (hasCommonCompaion)
            {
                // Only the first companion choice is read; later ones are not iterated.
                D20RulesEngine.M_D20Choice curChoice = ws.IterateCharChoices(null, ws.StockTypeCompanion());

                if (curChoice != null)
                {
                    companion = curChoice.ChosenElement();
                }
            }

            if (companion == null)
            {
                // A missing chosen element is treated like not having the feature, so the panel
                // falls into the clearing branch below.
                hasCommonCompaion = false;
            }

            // On a blank sheet or with no companion, every field is cleared and the method returns
            // before any beast stats are read.
            if (_parent.ParentDisplay.IsBlankSheet || !hasCommonCompaion)
            {
                this.Name       = String.Empty;
                this.Str        = String.Empty;
                this.Con        = String.Empty;
                this.Dex        = String.Empty;
                this.Int        = String.Empty;
                this.Wis        = String.Empty;
                this.Cha        = String.Empty;
                this.Size       = String.Empty;
                this.Speed      = String.Empty;
                this.Vision     = String.Empty;
                this.ArmorClass = String.Empty;
                this.Fort       = String.Empty;
                this.Reflex     = String.Empty;
                this.Will       = String.Empty;
                this.HitPoints  = String.Empty;
                this.Surges     = String.Empty;
                this.Attack     = String.Empty;
                this.Damage     = String.Empty;
                this.BasicAttack = String.Empty;
                this.Power      = String.Empty;
                this.PowerVisible = Visibility.Visible;
                this.Skills     = String.Empty;
                return;
            }

            // The cast to int makes the surge value below use integer division.
            int hitPoints = (int)ws.BeastHitPoints(); // Beast's hit points, level and all.

            //
            // Name and appearance entered for the companion, if any.
            //
            string nameTokenString         = ws.GetTextString(COMPANION_NAME_TS);
            string appearanceTokenString   = ws.GetTextString(COMPANION_APPEARANCE_TS);

            // Example: stored name "Rex", level 5 and appearance "grey" give "Rex - Level 5 grey".
            // With no stored name, the companion element's name is used without the dash. The
            // level comes from ws.Level().
            this.Name = (String.IsNullOrEmpty(nameTokenString)? ws.RulesElementName(companion): nameTokenString + " -") + " Level " + ws.Level().ToString() + " " + (String.IsNullOrEmpty(appearanceTokenString) ? String.Empty : appearanceTokenString);

             //
             // Spot for spot like a character sheets ability scores
             //
             this.Str = ws.BeastAbilityScore(0).ToString();
             // BeastAbilityScore indexes follow the fixed order 0 Str, 1 Con, 2 Dex, 3 Int, 4 Wis,
             // 5 Cha; changing an index swaps the displayed scores.
             this.Con = ws.BeastAbilityScore(1).ToString();
             this.Dex = ws.BeastAbilityScore(2).ToString();
             this.Int = ws.BeastAbilityScore(3).ToString();
             this.Wis = ws.BeastAbilityScore(4).ToString();
             this.Cha = ws.BeastAbilityScore(5).ToString();

             this.Size = ws.RulesElementField(companion, "Size");
             this.Speed = ws.RulesElementField(companion, "Speed");
             // Vision is fixed text and is not read from the companion element.
             this.Vision = "Low-light";

             // Each defense is the element's base value plus the level, so Armor Class "14" at
             // level 3 shows 17. A missing or non-numeric field is parsed by whatever
             // NumberHelpers.TryParseInt returns.
             this.ArmorClass = (NumberHelpers.TryParseInt(ws.RulesElementField(companion,"Armor Class"))    + ws.Level()).ToString();
             this.Fort       = (NumberHelpers.TryParseInt(ws.RulesElementField(companion,"Fortitude Defense"))   + ws.Level()).ToString();
             this.Reflex     = (NumberHelpers.TryParseInt(ws.RulesElementField(companion,"Reflex Defense"))  + ws.Level()).ToString();
             this.Will       = (NumberHelpers.TryParseInt(ws.RulesElementField(companion,"Will Defense"))    + ws.Level()).ToString();

             this.HitPoints  = hitPoints.ToString();
             // The surge value is a quarter of hit points rounded down, so 37 hit points show "9
             // (2 surges per day)"; the per-day text is fixed.
             this.Surges     = (hitPoints / 4).ToString() + " (2 surges per day)";

             this.Attack     = GeneralHelpers.BonusFormat((int)ws.BeastAttackBonus());
             this.Damage     = ws.BeastDamage();

             // This line reuses the Attack and Damage values set just above, so those assignments
             // must come first. Example: attack "Bite", Attack "+7", Damage "1d8+3" and ability
             // "Strength" give "Bite; +7 vs. AC; 1d8+3 + Strength modifier damage."
             this.BasicAttack = ws.RulesElementField(companion, "Attack") + "; " + this.Attack + " vs. AC; " + this.Damage + " + " + ws.RulesElementField(companion,"Ability Score") + " modifier damage.";

             {
                 // Beast power hides if the companion has no power.
                 //
                 string power = ws.RulesElementField(companion, "Power");

                 if (String.IsNullOrEmpty(power))
                 {
                     this.Power = String.Empty;
                     this.PowerVisible = Visibility.Collapsed;
                 }
                 else
                 {
                     this.Power = power;
                     this.PowerVisible = Visibility.Visible;
                 }
             }

             {
                 //
                 // Skills
                 //
                 string[] trainedSkillArray = ws.RulesElementField(companion,"Trained Skills").Split(new char[]{','});

                 string skills = String.Empty;

                 for(int i = 0; i < trainedSkillArray.Length; i++)
                 {
                     // Each comma-separated entry is trimmed and looked up as a skill, and entries
                     // with no matching element are left out. A separator goes before each found
                     // skill whose index is above zero.
                     D20RulesEngine.RulesElement* skill = ws.FindRulesElement(trainedSkillArray[i].Trim(), ws.StockTypeSkill());

                     if(skill != null)
                     {
                         if(i > 0) skills += ", ";

                         skills += ws.RulesElementName(skill);
                     }
                 }

                 this.Skills = skills;
             }
        }
    }

    /// <summary>
    /// Familiar Panel SheetModel
    /// </summary>
    public class PanelModelFamiliar : PanelDataModelBase
    {
        /// <summary>
        /// Holds one stat block per familiar choice and is rebuilt by UpdatePanel.
        /// </summary>
        private ObservableList<FamiliarBlock> _familiarList;

        public ObservableList<FamiliarBlock> FamiliarList
        {
            get { return _familiarList; }
            set { UpdatePropertyValue(()=>FamiliarList, ref _familiarList, value); }
        }

        /// <summary>
        /// Non-trivial panel model, inherits from PanelDataModelBase
        /// </summary>
        public PanelModelFamiliar(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type)
            : base(builder, panel, type)
        {
            FamiliarList = new ObservableList<FamiliarBlock>();
            UpdatePanel();
        }
        public override unsafe void UpdatePanel()
        {
            D20RulesEngine.D20Workspace ws = this.Builder.Workspace;

            D20RulesEngine.M_D20Choice mChoice = null;

            // Cleared before iteration, so a refresh replaces the blocks instead of appending to
            // them.
            this.FamiliarList.Clear();

            while ((mChoice = ws.IterateCharChoices(mChoice, ws.StockTypeFamiliar())) != null)
            {
                // Familiar builds its stat block from the workspace and the choice; only that
                // block is kept.
                RulesEngineCommon.Familiar fam = new Familiar(ws, mChoice);

                this.FamiliarList.Add(fam.StatBlock);
            }
        }
    }

    /// <summary>
    /// Holds a loot item together with its base and enchantment rules elements.
    /// </summary>
    public class CharLootHolder
    {
        /// <summary>
        /// A loot entry plus its base element (elem) and enchantment (ench); elem supplies the
        /// Count and Item Slot fields read by the formatting code.
        /// </summary>
        public unsafe D20RulesEngine.CharLoot* loot;
        public unsafe D20RulesEngine.RulesElement* elem;
        public unsafe D20RulesEngine.RulesElement* ench;
        /// <summary>
        /// Set only by the four-argument constructor; SetItemData uses it to force the slot type
        /// into the display.
        /// </summary>
        public bool isWeapon = false;

        public unsafe CharLootHolder(D20RulesEngine.CharLoot* _loot, D20RulesEngine.RulesElement* _elem, D20RulesEngine.RulesElement* _ench)
        {
            loot = _loot;
            elem = _elem;
            ench = _ench;
        }
        public unsafe CharLootHolder(D20RulesEngine.CharLoot* _loot, D20RulesEngine.RulesElement* _elem, D20RulesEngine.RulesElement* _ench, bool _weapon) : this(_loot, _elem, _ench)
        {
            isWeapon = _weapon;
        }

        /// <summary>
        /// Gets a ritual count, everything is a single loot item in the existing character sheets,
        /// only the count changes.  These steps will aggregate rituals into a count and then tag them,
        /// so a single item appears on the character sheet.
        /// </summary>
        public unsafe string GetCountStr(D20Workspace workspace)
        {
            // Follows the same count rule as PanelModelLootList.UpdatePanel: the loot count times
            // a positive Count field, or the loot count alone. Example: loot count 1 with Count
            // "5" gives " (5)", and loot count 1 with no Count gives empty.
            string ritualCountString = workspace.RulesElementField(elem, "Count");

            int ritualCount = (ritualCountString == null) ? 0 : NumberHelpers.TryParseInt(ritualCountString);

            int count = (ritualCount > 0) ? workspace.CharLootCount(loot) * ritualCount
                                         : workspace.CharLootCount(loot);

            // Zero or negative counts and a count of one all give an empty string, so only counts
            // of two or more show.
            if (count < 1)
            {
                return String.Empty;
            }

            // A count of 1 shows nothing
            if (1 == count)
            {
                return String.Empty;
            }

            // The result has a leading space, ready to append after a name.
            return " (" + count.ToString() + ")";
        }
    }
}
