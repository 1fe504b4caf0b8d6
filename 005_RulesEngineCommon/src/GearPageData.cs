/*
 * Backs the gear page of a character builder: the loot catalogue grouped into categories, the
 * character's owned and equippable items, equipment slots, carried and banked money, and the
 * derived cost, add, buy, weight and load values. InitializeInternal builds the catalogue once by
 * walking Workspace.IterateAllLoot. UpdateInternal rebuilds the character-side lists, slots and
 * money from Workspace on every update. The selection properties (SelectedCategory, SelectedLoot,
 * SelectedBaseEquipment, QuantityToAdd) feed the cost and validity values. AddLoot and BuyLoot
 * write back to Workspace and then call Builder.Update. In magic equipment categories the selected
 * element is treated as a special material over a separately chosen base item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using DataBinding;
using D20RulesEngine;

namespace RulesEngineCommon
{
    public class GearPageData : RulesEnginePropertyWrapperBase<CharacterBuilderData>, IEquippedLootSlotOwner
    {
        /// <summary>
        /// Static, so one set of category objects serves every instance. InitializeInternal wraps
        /// these same objects in LootCategories, so this order is the order of that list and
        /// "Adventuring Gear" becomes the default selection. FindLootCategory falls back to the
        /// entry named "Other", so that name must stay in the list.
        /// </summary>
        public static LootCategory[] categories =
            new LootCategory[]
            {
                new LootCategory("Adventuring Gear"),
                new ArmorCategory("Armor"),
                new MagicEquipmentCategory("Magic Armor"),
                new WeaponCategory("Weapons"),
                new MagicEquipmentCategory("Magic Weapons"),
                new LootCategory("Ammunition"),
                new MagicItemCategory("Orbs"),
                new MagicItemCategory("Rods"),
                new MagicItemCategory("Staffs"),
                new MagicItemCategory("Wands"),
                new MagicItemCategory("Tomes"),
                new MagicItemCategory("Holy Symbols"),
                new MagicItemCategory("Totems"),
                new MagicItemCategory("Reagents"),
                new MagicItemCategory("Arms Slot Items"),
                new MagicItemCategory("Feet Slot Items"),
                new MagicItemCategory("Hands Slot Items"),
                new MagicItemCategory("Head Slot Items"),
                new MagicItemCategory("Neck Slot Items"),
                new MagicItemCategory("Rings"),
                new MagicItemCategory("Waist Slot Items"),
                new MagicItemCategory("Wondrous Items"),
                new MagicItemCategory("Potions"),
                new MagicItemCategory("Whetstones"),
                new MagicItemCategory("Consumables"),
                new MagicItemCategory("Alchemical Items"),
                new MagicItemCategory("Scrolls"),
                new MagicItemCategory("Artifacts"),
                new MagicItemCategory("Intelligent Items"),
                new LootCategory("Mounts"),
                new MagicItemCategory("Mount Slot Items"),
                new ArmorCategory("Barding"),
                new MagicItemCategory("Companion Slot Items"),
                new LootCategory("Other"),
            };

        LootCategory selectedCategory;

        ObservableList<LootCategory> lootCategories;

        /// <summary>
        /// Order matters here. Both character lists exist before their view filters are attached,
        /// and SelectedCategory is set only after LootCategories is filled. The base initialization
        /// runs last, once every owned list and object is in place.
        /// </summary>
        public override unsafe void InitializeInternal()
        {
            CharacterLoot = new ObservableList<CharacterLootItem>();
            CharacterEquipment = new ObservableList<CharacterLootItem>();

            SetUpCharacterLootFilter(CharacterLoot);
            SetUpCharacterLootFilter(CharacterEquipment);

            // Ritual and alchemical categories are built per instance and kept out of
            // LootCategories, so they are reached only through AllLootCategories or their own
            // properties.
            RitualCategory = CreateLootCategory("Ritual");
            AlchemicalCategory = CreateLootCategory("Alchemical Formula");
            
            LootCategories = new ObservableList<LootCategory>(categories);
            AllLoot = new ObservableList<LootItem>();

            // Walks every loot element in Workspace, starting from null until the iterator returns
            // null. Elements for which CreateLootItem returns null are left out of the catalogue.
            RulesElement* re = null;
            while ((re = Workspace.IterateAllLoot(re)) != null)
            {
                LootItem item = LootHelpers.CreateLootItem(Builder, re);
                if (item != null)
                {
                    AllLoot.Add(item);
                }
            }

            SelectedCategory = LootCategories.First();

            UnequipItem = new UnequipDescription();

            base.InitializeInternal();
        }

        void SetUpCharacterLootFilter(ObservableList<CharacterLootItem> list)
        {
            // Hides entries whose item is marked IsInternal from the list's default view only; the
            // list still holds them, and entries with no Item stay visible.
            CollectionViewSource.GetDefaultView(list).Filter =
                delegate(object i)
                {
                    CharacterLootItem cli = i as CharacterLootItem;
                    return cli.Item == null || !cli.Item.IsInternal;
                };
        }

        /// <summary>
        /// Rebuilds the character-side state from Workspace. Catalogue items and house-ruled items
        /// are refreshed before the owned lists are rebuilt. The lists are rebuilt before the
        /// categories and UpdateCanAddSelectedBook read them. TotalEncumbrance is set before
        /// UpdateLoad compares it with strength.
        /// </summary>
        protected override unsafe void UpdateInternal()
        {
            foreach (LootItem l in AllLoot)
            {
                l.Update();
            }

            UpdateHouseruledItems();

            // Both lists are emptied and refilled from scratch on every update rather than patched
            // in place.
            CharacterLoot.Clear();
            CharacterEquipment.Clear();

            CharLoot* charLoot = null;
            while ((charLoot = Workspace.IterateCharLoot(charLoot)) != null)
            {
                // Each item is added first and then removed if its quantity is below 1. Only
                // positive-quantity charLoot stay in CharacterLoot.
                CharacterLootItem item = new CharacterLootItem(charLoot);
                CharacterLoot.Add(item);
                if (item.Quantity < 1)
                {
                    CharacterLoot.Remove(item);
                }
                else if (item.Item == null || !item.Item.CategoryName.EqualsInvariant(RitualCategory.Name) && !item.Item.CategoryName.EqualsInvariant(AlchemicalCategory.Name))
                {
                    // Reached for positive quantities when Item is null, or when its category is
                    // neither RitualCategory nor AlchemicalCategory. Rituals and formulas
                    // therefore appear in CharacterLoot but not in CharacterEquipment.
                    CharacterEquipment.Add(item);
                }
            }

            foreach (LootCategory c in AllLootCategories)
            {
                c.Update();
            }

            // A new set of slot objects replaces EquippedLoot on each update. Each hand slot names
            // the other as its partner, and the two ring slots share the name "Ring" and differ
            // only in their boolean flag.
            EquippedLoot = new ObservableList<IRulesEnginePropertyWrapper>
            {
                new EquippedLootSlot("Body"),
                new EquippedHandSlot("Main Hand", "Off Hand", false),
                new EquippedHandSlot("Off Hand", "Main Hand", true),
                new MultiEquippedLootSlot("Head/Neck", new EquippedLootSlot("Head"), new EquippedLootSlot("Neck")),
                new EquippedLootSlot("Arms"),
                new EquippedLootSlot("Hands"),
                new MultiEquippedLootSlot("Rings",
                    new DependentEquippedLootSlot("Ring", "Ring", true),
                    new DependentEquippedLootSlot("Ring", "Ring", false)),
                new EquippedLootSlot("Waist"),
                new EquippedLootSlot("Feet"),
                new HolySymbolLootSlot("Symbol"),
            };

            // Money is read back from the per-level strings whose names match the
            // PerLevelStringPropertyStorage attributes on CarriedMoney and BankedMoney.
            D20Currency money = new D20Currency();
            money.FromString(Workspace.GetPerLevelString("Carried Money", null));
            CarriedMoney = money;
            D20Currency bank = new D20Currency();
            bank.FromString(Workspace.GetPerLevelString("Stored Money", null));
            BankedMoney = bank;

            UpdateTotalEncumbrance();
            UpdateLoad();

            UpdateCanAddSelectedBook();
        }

        /// <summary>
        /// Keeps the custom items of the "Other" category in step with Workspace. The current
        /// custom items there are indexed by element pointer. Each custom element found in
        /// Workspace either removes its own entry from that index, or, if it is new, gets a
        /// LootItem whose Owner is set to this. Entries still left in the index match no custom
        /// element and are removed from the category. ToDictionary throws if two custom items in
        /// "Other" share one element pointer.
        /// </summary>
        private unsafe void UpdateHouseruledItems()
        {
            LootCategory LOOT_OTHER = FindLootCategory("Other");

            Dictionary<IntPtr, KeyValuePair<LootItem, int>> existing = LOOT_OTHER.Items.Where(i => i.IsCustom)
                .Select((item, i) => new KeyValuePair<LootItem, int>(item, i))
                .ToDictionary(p => (IntPtr)p.Key.Element);

            RulesElement* re = null;
            while ((re = Workspace.IterateAllLoot(re)) != null)
            {
                if (Workspace.RulesElementCustom(re))
                {
                    if (existing.ContainsKey((IntPtr)re))
                        existing.Remove((IntPtr)re);
                    else
                        LootHelpers.CreateLootItem(Builder, re).Owner = this;
                }
            }

            // Remove unused
            foreach (var p in existing)
            {
                LOOT_OTHER.Items.Remove(p.Value.Key);
            }

            LootCategories.Refresh();
        }

        /// <summary>
        /// Picks the category type from the name; a name with no match, such as "Rods", gets a
        /// plain LootCategory. InitializeInternal calls it only for "Ritual" and "Alchemical
        /// Formula", and both of those become RitualCategory.
        /// </summary>
        static LootCategory CreateLootCategory(string name)
        {
            if (name.EqualsInvariant( "Weapons"))
            {
                return new WeaponCategory(name);
            }
            if (name.EqualsInvariant( "Magic Weapons") || name.EqualsInvariant( "Magic Armor"))
            {
                return new MagicEquipmentCategory(name);
            }
            if (name.EqualsInvariant( "Armor"))
            {
                return new ArmorCategory(name);
            }
            if (name.EqualsInvariant( "Ritual") || name.EqualsInvariant( "Alchemical Formula"))
            {
                return new RitualCategory(name);
            }

            return new LootCategory(name);
        }

        /// <summary>
        /// Takes CostOfSelectedLoot from carried money first and any shortfall from the bank.
        /// Example: with 10 gold carried, 100 banked and a cost of 25, carried money comes to -15.
        /// That is below zero, so the bank becomes 85 and carried money is reset to an empty
        /// currency. Each result goes through CashIn before it is stored, and BankedMoney is only
        /// written when the bank was drawn on.
        /// </summary>
        public void PayForSelectedLoot()
        {
            D20Currency cost = new D20Currency(CarriedMoney);
            D20Currency bank = null;

            cost.Subtract(CostOfSelectedLoot);

            if (cost.IsLess(D20Currency.Zero))
            {
                bank = new D20Currency(BankedMoney);
                bank.Add(cost);
                cost = new D20Currency();
            }

            cost.CashIn();
            CarriedMoney = cost;
            if (bank != null)
            {
                bank.CashIn();
                BankedMoney = bank;
            }
        }

        public void BuySelectedLoot()
        {
            BuyLoot(SelectedLoot);
        }

        public void AddSelectedLoot()
        {
            AddLoot(SelectedLoot);
        }

        /// <summary>
        /// Pays first and then adds, so the money change is in place before AddLoot calls
        /// Builder.Update.
        /// </summary>
        public void BuyLoot(LootItem item)
        {
            PayForSelectedLoot();
            AddLoot(item);
        }

        /// <summary>
        /// When item is the current selection, the ID comes from GetSelectedCharLootID, so a magic
        /// equipment choice keeps its base item. Any other item is added as its bare element with
        /// no special material. QuantityToAdd is reset to 1 after each add, and Builder.Update is
        /// called afterwards.
        /// </summary>
        public unsafe void AddLoot(LootItem item)
        {
            CharLootID charLootID = null;

            if (item == SelectedLoot)
            {
                charLootID = GetSelectedCharLootID();
            }
            else
            {
                charLootID = new CharLootID(Workspace, item.Element, null);
            }

            Workspace.AddLoot(charLootID, QuantityToAdd, 0);

            QuantityToAdd = 1;

            Builder.Update();
        }

        /// <summary>
        /// In magic equipment categories the selected loot is the special material and
        /// SelectedBaseEquipment is the base. In any other category the selected loot is the base
        /// and the material stays null. This is the same split that UpdateCostOfSelectedLoot and
        /// ValidateSelectedLoot use.
        /// </summary>
        unsafe CharLootID GetSelectedCharLootID()
        {
            RulesElement* specialMaterial = null;
            RulesElement* baseEquipment = null;

            if (SelectedCategory is MagicEquipmentCategory)
            {
                baseEquipment = SelectedBaseEquipment.Element;
                specialMaterial = SelectedLoot.Element;
            }
            else
            {
                baseEquipment = SelectedLoot.Element;
            }

            return new CharLootID(Workspace, baseEquipment, specialMaterial);
        }

        public LootCategory SelectedCategory
        {
            get { return selectedCategory; }
            set
            {
                this.UpdatePropertyValue<GearPageData, LootCategory>("SelectedCategory", ref selectedCategory, value);
            }
        }

        [OwnedList]
        public ObservableList<LootCategory> LootCategories
        {
            get { return lootCategories; }
            private set
            {
                this.UpdatePropertyValue<GearPageData, ObservableList<LootCategory>>("LootCategories", ref lootCategories, value);
            }
        }

        /// <summary>
        /// Yields the listed categories followed by RitualCategory and AlchemicalCategory, so
        /// UpdateInternal and FindLootCategory see all of them.
        /// </summary>
        public IEnumerable<LootCategory> AllLootCategories
        {
            get
            {
                foreach (var category in LootCategories)
                {
                    yield return category;
                }
                yield return RitualCategory;
                yield return AlchemicalCategory;
            }
        }

        LootCategory ritualCategory;
        [OwnedObject]
        public LootCategory RitualCategory
        {
            get { return ritualCategory; }
            set
            {
                this.UpdatePropertyValue<GearPageData, LootCategory>("RitualCategory", ref ritualCategory, value);
            }
        }

        LootCategory alchemicalCategory;
        [OwnedObject]
        public LootCategory AlchemicalCategory
        {
            get { return alchemicalCategory; }
            set
            {
                this.UpdatePropertyValue<GearPageData, LootCategory>("AlchemicalCategory", ref alchemicalCategory, value);
            }
        }

        [OwnedList]
        public ObservableList<LootItem> AllLoot
        {
            get { return allLoot; }
            private set
            {
                this.UpdatePropertyValue<GearPageData, ObservableList<LootItem>>("AllLoot", ref allLoot, value);
            }
        }

        ObservableList<LootItem> allLoot;

        [OwnedList]
        public ObservableList<CharacterLootItem> CharacterLoot
        {
            get { return characterLoot; }
            set
            {
                this.UpdatePropertyValue<GearPageData, ObservableList<CharacterLootItem>>("CharacterLoot", ref characterLoot, value);
            }
        }

        public ObservableList<CharacterLootItem> CharacterEquipment
        {
            get { return characterEquipment; }
            set
            {
                this.UpdatePropertyValue<GearPageData, ObservableList<CharacterLootItem>>("CharacterEquipment", ref characterEquipment, value);
            }
        }

        ObservableList<CharacterLootItem> characterLoot;
        ObservableList<CharacterLootItem> characterEquipment;

        UnequipDescription unequipItem;
        [OwnedObject]
        public UnequipDescription UnequipItem
        {
            get { return unequipItem; }
            set
            {
                this.UpdatePropertyValue<GearPageData, UnequipDescription>("UnequipItem", ref unequipItem, value);
            }
        }

        double totalEncumbrance;

        [DependentProperty(Name = "Load")]
        [CallUpdateMethod]
        public double TotalEncumbrance
        {
            get { return totalEncumbrance; }
            set
            {
                this.UpdatePropertyValue<GearPageData, double>("TotalEncumbrance", ref totalEncumbrance, value);
            }
        }

        /// <summary>
        /// Clamps a negative Workspace weight to zero before the coin weight is added. For example,
        /// -3 becomes 0, and with a coin weight of 2 the total encumbrance is 2.
        /// </summary>
        void UpdateTotalEncumbrance()
        {
            double weight = Workspace.StockStatWeight();
            if (weight < 0)
            {
                weight = 0;
            }
            weight += CarriedMoneyWeight;

            TotalEncumbrance = weight;
        }

        D20Currency carriedMoney;
        [InvalidateOnPropertyChange]
        [DependentProperty(Name = "CarriedMoneyWeight")]
        [PerLevelStringPropertyStorage(Name = "Carried Money")]
        [DependentProperty(Name = "TotalMoney")]
        public D20Currency CarriedMoney
        {
            get { return carriedMoney; }
            set
            {
                this.UpdatePropertyValue<GearPageData, D20Currency>("CarriedMoney", ref carriedMoney, value);
            }
        }

        /// <summary>
        /// Counts copper, silver, gold and platinum as one coin each and astral at a tenth, then
        /// adds one weight unit per full 50 coins. Example: 30 copper, 20 silver, 45 gold, no
        /// platinum and 50 astral give 30+20+45+0+5 = 100 coins, so the weight is 2; 99 coins would
        /// give 1.
        /// </summary>
        void UpdateCarriedMoneyWeight()
        {
            double coins = CarriedMoney.Copper + CarriedMoney.Silver + CarriedMoney.Gold + CarriedMoney.Platinum + CarriedMoney.Astral / 10.0;

            CarriedMoneyWeight = Math.Floor(coins / 50);
        }

        double carriedMoneyWeight;

        [CallUpdateMethod]
        [DependentProperty(Name = "TotalEncumbrance")]
        public double CarriedMoneyWeight
        {
            get { return carriedMoneyWeight; }
            set
            {
                this.UpdatePropertyValue<GearPageData, double>("CarriedMoneyWeight", ref carriedMoneyWeight, value);
            }
        }

        LootItem selectedLoot;

        [DependentProperty(Name = "CanAddSelectedLoot")]
        [DependentProperty(Name = "CostOfSelectedLoot")]
        public LootItem SelectedLoot
        {
            get { return selectedLoot; }
            set
            {
                this.UpdatePropertyValue<GearPageData, LootItem>("SelectedLoot", ref selectedLoot, value);
            }
        }

        /// <summary>
        /// Looks up the catalogue item named "Scroll of " followed by the selected loot's name, and
        /// returns null if none matches.
        /// </summary>
        public LootItem SelectedScroll
        {
            get
            {
                return AllLoot.FirstOrDefault(i => i.Name.EqualsInvariant("Scroll of " + SelectedLoot.Name));
            }
        }

        CharacterLootItem selectedCharacterLoot;
        [DependentProperty(Name = "CanDeleteCharacterLoot")]
        public CharacterLootItem SelectedCharacterLoot
        {
            get { return selectedCharacterLoot; }
            set
            {
                this.UpdatePropertyValue<GearPageData, CharacterLootItem>("SelectedCharacterLoot", ref selectedCharacterLoot, value);
            }
        }

        bool canDeleteCharacterLoot;

        [CallUpdateMethod]
        public bool CanDeleteCharacterLoot
        {
            get { return canDeleteCharacterLoot; }
            set
            {
                this.UpdatePropertyValue<GearPageData, bool>("CanDeleteCharacterLoot", ref canDeleteCharacterLoot, value);
            }
        }

        void UpdateCanDeleteCharacterLoot()
        {
            // True exactly when some character item is selected.
            CanDeleteCharacterLoot = (SelectedCharacterLoot != null);
        }

        /// <summary>
        /// Starts at 1, and AddLoot sets it back to 1 after every add.
        /// </summary>
        int quantityToAdd = 1;
        LootItem selectedBaseEquipment;

        [DependentProperty(Name = "CostOfSelectedLoot")]
        [DependentProperty(Name = "CanAddSelectedLoot")]
        public LootItem SelectedBaseEquipment
        {
            get { return selectedBaseEquipment; }
            set
            {
                this.UpdatePropertyValue<GearPageData, LootItem>("SelectedBaseEquipment", ref selectedBaseEquipment, value);
            }
        }

        [DependentProperty(Name = "CostOfSelectedLoot")]
        public int QuantityToAdd
        {
            get { return quantityToAdd; }
            set
            {
                this.UpdatePropertyValue<GearPageData, int>("QuantityToAdd", ref quantityToAdd, value);
            }
        }
        
        void UpdateCanAddSelectedLoot()
        {
            CanAddSelectedLoot = ValidateSelectedLoot();
        }

        /// <summary>
        /// Magic equipment needs both a special material and a base item, and Workspace.IsValidLoot
        /// must accept the pair. Every other category needs only a selected item.
        /// </summary>
        private unsafe bool ValidateSelectedLoot()
        {
            if (SelectedCategory is MagicEquipmentCategory)
            {
                return SelectedLoot != null &&
                        SelectedBaseEquipment != null &&
                        Workspace.IsValidLoot(SelectedBaseEquipment.Element, SelectedLoot.Element);
            }
            else
            {
                return SelectedLoot != null;
            }
        }

        void UpdateCanBuySelectedLoot()
        {
            // Compares against TotalMoney, which is carried plus banked, so an item can be buyable
            // when carried money alone is short. Example: 5 carried and 20 banked give 25, which
            // is not less than a cost of 22, so buying is allowed and PayForSelectedLoot takes the
            // other 17 from the bank.
            CanBuySelectedLoot = (CanAddSelectedLoot &&
                !(TotalMoney.CompareTo(CostOfSelectedLoot) < 0));
        }

        /// <summary>
        /// With no selection the cost is null rather than zero. For magic equipment the selected
        /// element becomes the special material and SelectedBaseEquipment supplies the base; with
        /// no base chosen the cost is left as no cost. Otherwise Workspace.LootCost fills in the
        /// unit cost, which is then multiplied by QuantityToAdd, so a unit cost of 15 with quantity
        /// 3 gives 45.
        /// </summary>
        unsafe void UpdateCostOfSelectedLoot()
        {
            if (SelectedLoot == null)
            {
                CostOfSelectedLoot = null;
                return;
            }

            D20Currency cost = new D20Currency();

            RulesElement* specialMaterial = null;
            RulesElement* baseEquipment = SelectedLoot.Element;

            if (SelectedCategory is MagicEquipmentCategory)
            {
                specialMaterial = baseEquipment;
                if (SelectedBaseEquipment == null)
                {
                    // leave the cost of selected loot as no cost
                    CostOfSelectedLoot = cost;
                    return;
                }
                else
                {
                    baseEquipment = SelectedBaseEquipment.Element;
                }
            }

            Workspace.LootCost(baseEquipment, specialMaterial, cost);

            cost.Multiply(QuantityToAdd);

            CostOfSelectedLoot = cost;
        }

        bool canBuySelectedLoot;

        [CallUpdateMethod]
        public bool CanBuySelectedLoot
        {
            get { return canBuySelectedLoot; }
            set
            {
                this.UpdatePropertyValue<GearPageData, bool>("CanBuySelectedLoot", ref canBuySelectedLoot, value);
            }
        }

        bool canAddSelectedBook;
        [DependentProperty(Name = "CanBuySelectedBook")]
        [CallUpdateMethod]
        public bool CanAddSelectedBook
        {
            get { return canAddSelectedBook; }
            set
            {
                this.UpdatePropertyValue<GearPageData, bool>("CanAddSelectedBook", ref canAddSelectedBook, value);
            }
        }

        void UpdateCanAddSelectedBook()
        {
            // Same as CanAddSelectedLoot, but also false when any owned entry already refers to
            // this same LootItem object, so the item can be held only once.
            CanAddSelectedBook = CanAddSelectedLoot
                && !CharacterLoot.Any(i => i.Item == SelectedLoot);
        }

        bool canBuySelectedBook;
        [CallUpdateMethod]
        public bool CanBuySelectedBook
        {
            get { return canBuySelectedBook; }
            set
            {
                this.UpdatePropertyValue<GearPageData, bool>("CanBuySelectedBook", ref canBuySelectedBook, value);
            }
        }

        void UpdateCanBuySelectedBook()
        {
            // Needs both the buy check, which covers affordability, and the not-already-owned
            // check.
            CanBuySelectedBook = CanBuySelectedLoot && CanAddSelectedBook;
        }

        bool canAddSelectedLoot;

        [DependentProperty(Name = "CanAddSelectedBook")]
        [DependentProperty(Name = "CanBuySelectedLoot")]
        [CallUpdateMethod]
        public bool CanAddSelectedLoot
        {
            get { return canAddSelectedLoot; }
            set
            {
                this.UpdatePropertyValue<GearPageData, bool>("CanAddSelectedLoot", ref canAddSelectedLoot, value);
            }
        }

        D20Currency costOfSelectedLoot;

        [DependentProperty(Name = "CanBuySelectedLoot")]
        [DependentProperty(Name = "CanBuySelectedBook")]
        [CallUpdateMethod]
        public D20Currency CostOfSelectedLoot
        {
            get { return costOfSelectedLoot; }
            set
            {
                this.UpdatePropertyValue<GearPageData, D20Currency>("CostOfSelectedLoot", ref costOfSelectedLoot, value);
            }
        }

        D20Currency bankedMoney;

        [PerLevelStringPropertyStorage(Name = "Stored Money")]
        [InvalidateOnPropertyChange]
        [DependentProperty(Name = "TotalMoney")]
        public D20Currency BankedMoney
        {
            get { return bankedMoney; }
            set
            {
                this.UpdatePropertyValue<GearPageData, D20Currency>("BankedMoney", ref bankedMoney, value);
            }
        }

        /// <summary>
        /// A null CarriedMoney or BankedMoney counts as nothing. The sum is built in a new
        /// D20Currency before it is stored.
        /// </summary>
        void UpdateTotalMoney()
        {
            D20Currency total = (CarriedMoney == null) ? new D20Currency() : new D20Currency(CarriedMoney);

            if (BankedMoney != null)
            {
                total.Add(BankedMoney);
            }

            TotalMoney = total;
        }

        D20Currency totalMoney;

        [CallUpdateMethod]
        [DependentProperty(Name = "CanBuySelectedLoot")]
        public D20Currency TotalMoney
        {
            get { return totalMoney; }
            private set
            {
                this.UpdatePropertyValue<GearPageData, D20Currency>("TotalMoney", ref totalMoney, value);
            }
        }

        ObservableList<IRulesEnginePropertyWrapper> equippedLoot;
        [OwnedList]
        public ObservableList<IRulesEnginePropertyWrapper> EquippedLoot
        {
            get { return equippedLoot; }
            set
            {
                this.UpdatePropertyValue<GearPageData, ObservableList<IRulesEnginePropertyWrapper>>("EquippedLoot", ref equippedLoot, value);
            }
        }

        LootCategory selectedRitualCategory;

        string ritualFilterType = "All";
        [CallOnChangedMethod]
        public string RitualFilterType
        {
            get { return ritualFilterType; }
            set
            {
                this.UpdatePropertyValue<GearPageData, string>("RitualFilterType", ref ritualFilterType, value);
            }
        }

        void OnRitualFilterTypeChanged()
        {
            // Refreshes the items of SelectedRitualCategory whenever the filter text changes.
            SelectedRitualCategory.Items.Refresh();
        }

        public LootCategory SelectedRitualCategory
        {
            get { return selectedRitualCategory; }
            set
            {
                this.UpdatePropertyValue<GearPageData, LootCategory>("SelectedRitualCategory", ref selectedRitualCategory, value);
            }
        }

        EncumbranceLoadDescription load;
        [CallUpdateMethod]
        public EncumbranceLoadDescription Load
        {
            get { return load; }
            set
            {
                this.UpdatePropertyValue<GearPageData, EncumbranceLoadDescription>("Load", ref load, value);
            }
        }

        /// <summary>
        /// Adds the Workspace load adjustment to strength and compares TotalEncumbrance with 10, 20
        /// and 50 times that figure, each bound inclusive. Example: STR 12 plus an adjustment of 2
        /// gives 14, so up to 140 is Normal, up to 280 Heavy, up to 700 Drag and anything above 700
        /// Overloaded; an encumbrance of 150 is Heavy.
        /// </summary>
        private void UpdateLoad()
        {
            int str = Workspace.StockStatSTR();
            str += Workspace.StockStatStrLoadAdjust();
            
            if (TotalEncumbrance <= str * 10)
            {
                Load = EncumbranceLoadDescription.Normal;
            }
            else if (TotalEncumbrance <= str * 20)
            {
                Load = EncumbranceLoadDescription.Heavy;
            }
            else if (TotalEncumbrance <= str * 50)
            {
                Load = EncumbranceLoadDescription.Drag;
            }
            else
            {
                Load = EncumbranceLoadDescription.Overloaded;
            }
        }

        /// <summary>
        /// Typed as object, with a boxed double of 265.0 as the starting value.
        /// </summary>
        object equipmentListHeight = 265.0;

        public object EquipmentListHeight
        {
            get { return equipmentListHeight; }
            set
            {
                this.UpdatePropertyValue<GearPageData, object>("EquipmentListHeight", ref equipmentListHeight, value);
            }
        }

        public LootCategory FindLootCategory(string name)
        {
            // Matches names invariantly across AllLootCategories and falls back to the category
            // named "Other". SingleOrDefault throws if two categories share the matched name.
            return AllLootCategories.SingleOrDefault(c => c.Name.EqualsInvariant(name))
                ?? FindLootCategory("Other");
        }

        private int deleteCount;

        public int DeleteCount
        {
            get { return deleteCount; }
            set
            {
                this.UpdatePropertyValue<GearPageData, int>("DeleteCount", ref deleteCount, value);
            }
        }
    }
}
