/*
 * A single named equipment slot on the gear page builds its dropdown of candidate items from the
 * owning GearPageData's CharacterLoot and tracks which item currently fills it. UpdateInternal
 * runs inside Update with SuspendDirty set, so the CurrentEquipment it assigns there does not
 * trigger equipping. A later assignment, such as a user choice, does call Equip and then
 * Builder.Update. Subclasses override the equipped test, the candidate test and the description
 * factory.
 */
using DataBinding;
using System;
using System.Linq;

namespace RulesEngineCommon
{
    public class EquippedLootSlot : RulesEnginePropertyWrapperBase
    {
        private string name;
        public EquippedLootSlot(string name)
        {
            CandidateItems = new ObservableList<EquipDescriptionBase>();
            Name = name;
        }

        protected override void UpdateInternal()
        {
            // Candidates are rebuilt from scratch on each update.
            CandidateItems.Clear();

            foreach (var item in OwnershipHelpers.GetOwner<GearPageData>(this).CharacterLoot)
            {
                if (IsItemEquippedInThisSlot(item))
                {
                    CurrentEquipment = CreateEquipDescription(item);
                    // PlacedInSlotCount records how many slots have already claimed this item, so
                    // an item with EquippedCount 2 can fill two slots with the same name but not a
                    // third.
                    item.PlacedInSlotCount++;
                }
                if ((CurrentEquipment != null && CurrentEquipment.EquippedItem == item) || IsItemCandidate(item))
                {
                    AddCandidate(item);
                }
            }
            if (CurrentEquipment != null)
            {
                // The owner's UnequipItem entry goes first in the list, and only when something is
                // equipped.
                CandidateItems.Insert(0, OwnershipHelpers.GetOwner<GearPageData>(this).UnequipItem);
            }
            EnableSelection = CandidateItems.Count > 0;
        }
        protected virtual void AddCandidate(CharacterLootItem item)
        {
            CandidateItems.Add(CreateEquipDescription(item));
        }

        public virtual EquipDescriptionBase CreateEquipDescription(CharacterLootItem item)
        {
            return new EquipDescription(item) { Owner = Owner };
        }

        protected virtual bool IsItemEquippedInThisSlot(CharacterLootItem item)
        {
            // A slot claims an item only while it holds no equipment. The item must be marked
            // equipped, have unplaced copies left, and have a DisplaySlot that contains the slot
            // name, ignoring case.
            if (CurrentEquipment == null || CurrentEquipment.EquippedItem == null)
            {
                if (item.PlacedInSlotCount < item.EquippedCount && item.IsEquipped)
                {
                    return item.DisplaySlot.IndexOf(Name, StringComparison.InvariantCultureIgnoreCase) != -1;
                }
            }
            return false;
        }

        public virtual bool IsItemCandidate(CharacterLootItem i)
        {
            return i.Slots.Contains(Name, StringComparer.InvariantCultureIgnoreCase);
        }

        public string Name
        {
            get { return name; }
            set { this.UpdatePropertyValue(() => Name, ref name, value); }
        }

        private EquipDescriptionBase currentEquipment;
        public EquipDescriptionBase CurrentEquipment
        {
            get { return currentEquipment; }
            set
            {
                // Equip runs before the field is updated, so Equip still sees the old value
                // through CurrentEquipment. The != is a reference comparison, since only Equals is
                // overridden.
                var shouldEquip = !SuspendDirty && CurrentEquipment != value;
                if (shouldEquip)
                {
                    Equip(value);
                }
                this.UpdatePropertyValue(() => CurrentEquipment, ref currentEquipment, value);
                if (shouldEquip)
                {
                    Builder.Update();
                }
            }
        }

        protected virtual void Equip(EquipDescriptionBase equip)
        {
            equip.Equip(CurrentEquipment);
        }

        private ObservableList<EquipDescriptionBase> candidateItems;
        public ObservableList<EquipDescriptionBase> CandidateItems
        {
            get { return candidateItems; }
            set { this.UpdatePropertyValue(() => CandidateItems, ref candidateItems, value); }
        }

        private bool enableSelection;
        public bool EnableSelection
        {
            get { return enableSelection; }
            set { this.UpdatePropertyValue(() => EnableSelection, ref enableSelection, value); }
        }
    }

}
