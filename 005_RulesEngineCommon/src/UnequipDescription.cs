/*
 * An equip option labeled "(unequip this slot)". Choosing it unequips whatever held the slot
 * before, and unequipping it does nothing.
 */
namespace RulesEngineCommon
{
    public class UnequipDescription : EquipDescriptionBase
    {
        public UnequipDescription()
        {
            this.Description = "(unequip this slot)";
        }

        public override void Equip(EquipDescriptionBase oldValue)
        {
            if (oldValue != null)
                oldValue.Unequip();
        }

        public override void Unequip()
        {
            // Do nothing.
        }
    }
}
