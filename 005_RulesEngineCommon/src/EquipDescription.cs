/*
 * Two equip descriptions for a staff, one as a weapon and one as an implement. Each calls the base
 * update first and then sets IsTwoHanded, so whatever the base computed for that flag is replaced.
 */
namespace RulesEngineCommon
{
    public class StaffAsWeaponEquipDescription : EquipDescription
    {
        public StaffAsWeaponEquipDescription(CharacterLootItem item) : base(item) 
        {
            Description += " (used two-handed)";
        }

        protected override void UpdateInternal()
        {
            base.UpdateInternal();
            IsTwoHanded = true;
        }
    }

    public class StaffAsImplEquipDescription : EquipDescription
    {
        public StaffAsImplEquipDescription(CharacterLootItem item) : base(item) 
        {
        }

        protected override void UpdateInternal() {
            base.UpdateInternal();
            IsTwoHanded = false;
        }
    }
}
