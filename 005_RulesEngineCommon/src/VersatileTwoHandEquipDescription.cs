/*
 * An equip option for using a versatile weapon in both hands; it appends a suffix to the label and
 * marks the equip as two-handed.
 */
namespace RulesEngineCommon
{
    public class VersatileTwoHandEquipDescription : EquipDescription
    {
        public VersatileTwoHandEquipDescription(CharacterLootItem item) :
            base(item) 
        {
            this.Description += " (used two-handed)";
        }

        protected override void UpdateInternal()
        {
            base.UpdateInternal();
            // Set after the base update so the base cannot leave a different value in place.
            IsTwoHanded = true;
        }
    }
}
