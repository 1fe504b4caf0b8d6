/*
 * A holy symbol slot, together with the equip descriptions that slots place in their candidate
 * lists. Unlike ordinary slots, the holy symbol slot keeps its state in the
 * "_INTERNAL_EquippedSymbol" workspace text string rather than in loot counts. Equipping writes an
 * item name there, and the equipped check compares item names against it. EquipDescription instead
 * changes the loot's equipped count through AddLoot, and records whether a versatile weapon is
 * used two-handed.
 */
using DataBinding;
using System;

namespace RulesEngineCommon
{
    public class HolySymbolLootSlot : EquippedLootSlot
    {
        public HolySymbolLootSlot(string name) : base(name)
        {
        }

        public override unsafe bool IsItemCandidate(CharacterLootItem i)
        {
            // An item qualifies if its magic item type or its name matches "Holy Symbol"; loot
            // entries without an Item are never candidates.
            return i.Item != null && (Workspace.RulesElementField(i.Item.Element, "Magic Item Type").EqualsInvariant("Holy Symbol")
                    || i.Item.Name.EqualsInvariant("Holy Symbol"));
        }
        protected override bool IsItemEquippedInThisSlot(CharacterLootItem item)
        {
            // Ignores counts and DisplaySlot; an item is in the slot exactly when its name equals
            // the stored text string.
            return item.Name.EqualsInvariant(Workspace.GetTextString("_INTERNAL_EquippedSymbol"));
        }
        public override EquipDescriptionBase CreateEquipDescription(CharacterLootItem item)
        {
            return new EquipHolySymbol(item) { Owner = Owner };
        }
    }

    public abstract class EquipDescriptionBase : RulesEnginePropertyWrapperBase
    {
        private string description;
        public string Description
        {
            get { return description; }
            set { this.UpdatePropertyValue(() => Description, ref description, value); }
        }

        private CharacterLootItem equippedItem;
        public CharacterLootItem EquippedItem
        {
            get { return equippedItem; }
            set { this.UpdatePropertyValue(() => EquippedItem, ref equippedItem, value); }
        }

        /// <summary>
        /// Two descriptions are equal only when they have the same runtime type and wrap the same
        /// item, so a plain description and a two-handed one for one weapon stay distinct.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || (obj.GetType() != GetType()))
            {
                return false;
            }
            return Equals(obj as EquipDescriptionBase);
        }

        /// <summary>
        /// Matches Equals: the hash comes from the wrapped item, with 0 when there is none.
        /// </summary>
        public override int GetHashCode()
        {
            if (EquippedItem != null)
                return EquippedItem.GetHashCode();
            return 0;
        }

        protected virtual bool Equals(EquipDescriptionBase other)
        {
            return EquippedItem == other.EquippedItem;
        }

        public abstract void Equip(EquipDescriptionBase oldValue);
        public abstract void Unequip();
    }

    public class EquipDescription : EquipDescriptionBase
    {
        public EquipDescription(CharacterLootItem item)
        {
            EquippedItem = item;
            Description = item.Name;
        }

        protected override void UpdateInternal()
        {
            base.UpdateInternal();
            // Two-handed means DisplaySlot equals "two-hands". The suffix is added only for
            // weapons whose Properties text contains "versatile", ignoring case.
            IsTwoHanded = EquippedItem.DisplaySlot.EqualsInvariant("two-hands");

            var weaponItem = EquippedItem.Item as WeaponItem;

            if (weaponItem != null && IsTwoHanded && weaponItem.Properties.IndexOf("versatile", StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                //Weapon has a versatile property and equipped display slot indicates being used two-handed
                Description += " (used two-handed)";
            }
        }
        private bool isTwoHanded;
        public bool IsTwoHanded
        {
            get { return isTwoHanded; }
            set { this.UpdatePropertyValue(() => IsTwoHanded, ref isTwoHanded, value); }
        }

        public override unsafe void Equip(EquipDescriptionBase oldValue)
        {
           // The flag is written as "1" or "0" before the loot count changes, so the engine sees
           // the handedness together with the equip.
           bool used_two_handed = this is VersatileTwoHandEquipDescription;
            Workspace.SetTextString("_INTERNAL_VersatileUsedTwoHanded", used_two_handed ? "1" : "0");

            // Raises the equipped count of this loot entry by one; Unequip lowers it by one.
            Workspace.AddLoot(EquippedItem.CharLootID, 0, 1);
        }

        public override unsafe void Unequip()
        {
            if (EquippedItem != null)
            {
                Workspace.AddLoot(EquippedItem.CharLootID, 0, -1);
            }
        }
    }
    public class EquipHolySymbol : EquipDescription
    {
        public EquipHolySymbol(CharacterLootItem item)
            : base(item)
        {
        }
        /// <summary>
        /// Holy symbols store only the item name and leave loot counts unchanged; Unequip writes an
        /// empty string.
        /// </summary>
        public override void Equip(EquipDescriptionBase oldValue)
        {
            Workspace.SetTextString("_INTERNAL_EquippedSymbol", EquippedItem.Name);
        }
        public override void Unequip()
        {
            Workspace.SetTextString("_INTERNAL_EquippedSymbol", "");
        }

    }
}
