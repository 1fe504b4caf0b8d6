/*
 * Wraps one loot entry of the character, held as a pointer into the rules engine workspace, as a
 * bindable row for the gear page. UpdateInternal refreshes every property from the workspace and
 * resolves the matching catalog LootItem and enchantment through Owner. Save writes the editable
 * fields back, and Remove takes copies away, unequipping as needed. Both then ask the builder to
 * update. Element and ExtraInfoElement give the base item and its enchantment to the info panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RulesEngineCommon
{
    using D20RulesEngine;
    using DataBinding;

    public class CharacterLootItem : RulesEnginePropertyWrapperBase<GearPageData>, IRulesElementWrapper
    {
        public unsafe CharacterLootItem(CharLoot* loot)
        {
            Loot = loot;
        }

        protected override unsafe void UpdateInternal()
        {
            // With no loot pointer only ShowDamage is set, so the damage cell is shown; every
            // other property keeps its previous value.
            if (Loot == null)
            {
                ShowDamage = true;
                return;
            }

            CharLootID = new CharLootID(Workspace, Loot);

            RulesElement* element = Workspace.CharLootBase(Loot);
            // Custom elements are looked up among the "Other" category's items, and a new
            // CustomItem with the same owner is made when none matches. Other elements come from
            // AllLoot, where SingleOrDefault throws if two entries share the element.
            if (Workspace.RulesElementCustom(element))
            {
                LootCategory cat = Owner.FindLootCategory("Other");
                Item = cat.Items.FirstOrDefault(i => i.Element == element);
                if (Item == null)
                {
                    Item = new CustomItem(element);
                    Item.Owner = Owner;
                }
            }
            else
                Item = Owner.AllLoot.SingleOrDefault(l => l.Element == element);
            // Enchantment is assigned only when the loot has one, so it keeps its old value
            // otherwise; the cast gives null if the match is not an EnchantmentItem.
            RulesElement* enchant = Workspace.CharLootEnchant(Loot);
            if (enchant != null)
                Enchantment = Owner.AllLoot.SingleOrDefault(l => l.Element == enchant) as EnchantmentItem;

            Name = Workspace.CharLootName(Loot);
            DisplaySlot = Workspace.CharLootSlot(Loot);

            var itemSlot = Workspace.CharLootItemSlot(Loot);
            string[] translatedSlots;
            // Known slot names map through the case-insensitive table. Others are split on commas
            // and trimmed, so "Arms, Neck" becomes "Arms" and "Neck".
            if (!slotTranslations.TryGetValue(itemSlot, out translatedSlots))
                translatedSlots = itemSlot.Split(',').Select(s => s.Trim()).ToArray();

            Slots = translatedSlots;

            EquippedCount = Workspace.CharLootEquip(Loot);
            // Reset to zero on every refresh; nothing here counts placements.
            PlacedInSlotCount = 0;
            Quantity = Workspace.CharLootCount(Loot);
            IsSilver = Workspace.CharLootSilver(Loot);
            Weight = Workspace.CharLootWeight(Loot);
            Damage = Workspace.CharLootDamage(Loot);
            Notes = Workspace.CharLootNote(Loot);
            // Equipment copies its proficiency-based usability, and any other kind of loot counts
            // as usable.
            EnchantableEquipmentItem equip = Item as EnchantableEquipmentItem;
            if (equip != null) IsUsable = equip.IsUsable;
            else IsUsable = true;
            // Damage is shown for weapons and for items flagged illegal.
            ShowDamage = Item is WeaponItem || (Item != null && Item.IsIllegal);

            string displayName = Name;
            // The shown count is quantity times lot size, with lot size 1 when there is no catalog
            // item. For example, quantity 2 with lot size 10 gives "Arrows (20)", while quantity 1
            // with lot size 1 leaves the plain name.
            var lotSize = Item == null ? 1 : Item.LotSize;
            if (Quantity > 1 || lotSize > 1)
                displayName = String.Format("{0} ({1})", displayName, Quantity * lotSize);
            DisplayName = displayName;
        }

        /// <summary>
        /// Case-insensitive map from slot codes to equip slots: "off-hand" allows both hands, and
        /// both "one-hand" and "two-hands" map to the main hand.
        /// </summary>
        static Dictionary<string, string[]> slotTranslations = new Dictionary<string, string[]>(StringComparer.InvariantCultureIgnoreCase)
        {
            { "off-hand", new[] { "Main hand", "Off hand" } },
            { "one-hand", new[] { "Main hand" } },
            { "two-hands", new[] { "Main hand" } }
        };

        unsafe CharLoot* loot;
        CharLootID charLootID;
        LootItem item;
        bool isUsable;
        EnchantmentItem enchantment;
        string displayName;
        int quantity;
        string name;
        string displaySlot;
        string[] slots;
        bool isSilver;
        double weight;
        string damage;
        string notes;
        bool showDamage;
        int equippedCount;
        int placedInSlotCount;
        bool isEquipped;

        /// <summary>
        /// Nothing is saved when the name is empty. Without a catalog item, a new custom loot entry
        /// with count 1 is created and Loot is pointed at it before the fields are written into it.
        /// </summary>
        public unsafe void Save()
        {
            if (String.IsNullOrEmpty(Name)) return;

            if (Item == null)
            {
                Loot = Workspace.CustomLoot(Name, null, 1, 0);
            }

            Workspace.SetCharLootName(Loot, Name);
            Workspace.SetCharLootSilver(Loot, IsSilver);
            Workspace.SetCharLootWeight(Loot, Weight);
            Workspace.SetCharLootDamage(Loot, Damage);
            Workspace.SetCharLootNote(Loot, Notes);

            ((IRulesEnginePropertyWrapper)Builder).Update();
        }

        public unsafe CharLoot* Loot
        {
            get { return loot; }
            set
            {
                // The pointer is wrapped in an IntPtr so UpdatePropertyValue can compare and
                // notify. Because the ref target is a local copy, the callback must store the new
                // pointer back into the field.
                IntPtr currentPointer = new IntPtr(loot);
                base.UpdatePropertyValue<CharacterLootItem, IntPtr>("Loot", ref currentPointer, new IntPtr(value), d =>
                    {
                        loot = (CharLoot*)d.ToPointer();
                    });
            }
        }

        public CharLootID CharLootID
        {
            get { return charLootID; }
            set { base.UpdatePropertyValue("CharLootID", ref charLootID, value); }
        }

        public LootItem Item
        {
            get { return item; }
            set { base.UpdatePropertyValue("Item", ref item, value); }
        }

        public bool IsUsable
        {
            get { return isUsable; }
            set { base.UpdatePropertyValue("IsUsable", ref isUsable, value); }
        }

        public EnchantmentItem Enchantment
        {
            get { return enchantment; }
            set { base.UpdatePropertyValue("Enchantment", ref enchantment, value); }
        }

        public string DisplayName
        {
            get { return displayName; }
            set { base.UpdatePropertyValue("DisplayName", ref displayName, value); }
        }

        public int Quantity
        {
            get { return quantity; }
            set { base.UpdatePropertyValue("Quantity", ref quantity, value); }
        }

        public string Name
        {
            get { return name; }
            set { base.UpdatePropertyValue("Name", ref name, value); }
        }

        public string DisplaySlot
        {
            get { return displaySlot; }
            set { base.UpdatePropertyValue("DisplaySlot", ref displaySlot, value); }
        }

        public string[] Slots
        {
            get { return slots; }
            set { base.UpdatePropertyValue("Slots", ref slots, value); }
        }

        public bool IsSilver
        {
            get { return isSilver; }
            set { base.UpdatePropertyValue("IsSilver", ref isSilver, value); }
        }

        public double Weight
        {
            get { return weight; }
            set { base.UpdatePropertyValue("Weight", ref weight, value); }
        }

        public string Damage
        {
            get { return damage; }
            set { base.UpdatePropertyValue("Damage", ref damage, value); }
        }

        public string Notes
        {
            get { return notes; }
            set { base.UpdatePropertyValue("Notes", ref notes, value); }
        }

        public bool ShowDamage
        {
            get { return showDamage; }
            set { base.UpdatePropertyValue("ShowDamage", ref showDamage, value); }
        }

        [CallOnChangedMethod]
        public int EquippedCount
        {
            get { return equippedCount; }
            set { base.UpdatePropertyValue("EquippedCount", ref equippedCount, value); }
        }

        /// <summary>
        /// Keeps IsEquipped true exactly when at least one copy is equipped; for example,
        /// EquippedCount 2 gives true and 0 gives false.
        /// </summary>
        void OnEquippedCountChanged()
        {
            IsEquipped = EquippedCount > 0;
        }

        public int PlacedInSlotCount
        {
            get { return placedInSlotCount; }
            set { base.UpdatePropertyValue("PlacedInSlotCount", ref placedInSlotCount, value); }
        }

        public bool IsEquipped
        {
            get { return isEquipped; }
            set { base.UpdatePropertyValue("IsEquipped", ref isEquipped, value); }
        }

        /// <summary>
        /// Null when the row has no catalog item.
        /// </summary>
        public unsafe RulesElement* Element
        {
            get
            {
                return Item == null ? null : Item.Element;
            }
        }

        /// <summary>
        /// Unequips only the copies that would exceed what remains, capped at the number equipped.
        /// For example, count 5, equipped 3, remove 4 leaves 1 and unequips 2. Count 2, equipped 2,
        /// remove 3 gives -1 remaining, so the 3 to unequip is capped to 2.
        /// </summary>
        public unsafe void Remove(int number)
        {
            int equipped = Workspace.CharLootEquip(Loot);
            int remaining = Workspace.CharLootCount(Loot) - number;
            int unequip = 0;

            if (equipped > remaining)
                unequip = equipped - remaining;
            if (unequip > equipped)
                unequip = equipped;

            Workspace.AddLoot(new CharLootID(Workspace, Loot), -number, -unequip);
            ((IRulesEnginePropertyWrapper)Builder).Update();
        }

        /// <summary>
        /// Lets the info panel append the enchantment's text after the base item's.
        /// </summary>
        unsafe RulesElement* IRulesElementWrapper.ExtraInfoElement
        {
            get { return Enchantment == null ? null : Enchantment.Element; }
        }
    }
}
