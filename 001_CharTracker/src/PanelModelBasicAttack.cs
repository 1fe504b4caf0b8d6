/*
 * Panel model for basic attack weapons. UpdatePanel rebuilds a BasicAttackHolder from the parent
 * display and the stored selection names, then copies the weapons it marks Selected into
 * SelectedWeapons. SetSelections reads the holder's current choices back into SelectionList, so
 * the next rebuild starts from them. The serialized text comes straight from the holder.
 */
namespace CharTracker
{
    using System.Collections.Generic;
    using DataBinding;
    using RulesEngineCommon;

    public class PanelModelBasicAttack : PanelDataModelBase
    {
        private ObservableList<WeaponSelection> _selectedWeapons;
        private BasicAttackHolder _weaponHolder;
        private List<string> _selectionList;

        [OwnedList()]
        public ObservableList<WeaponSelection> SelectedWeapons
        {
            get => _selectedWeapons;
            set => UpdatePropertyValue<PanelModelBasicAttack, ObservableList<WeaponSelection>>(nameof(SelectedWeapons), ref _selectedWeapons, value);
        }

        public BasicAttackHolder WeaponHolder
        {
            get => _weaponHolder;
            protected set => _weaponHolder = value;
        }
        public List<string> SelectionList
        {
            get => _selectionList;
            protected set => _selectionList = value;
        }

        public PanelModelBasicAttack(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type, List<string> selections) : base(builder, panel, type)
        {
            // The list must exist before UpdatePanel runs, since UpdatePanel clears and refills it
            // rather than creating it.
            this.SelectedWeapons = new ObservableList<WeaponSelection>();
            this.SelectionList = selections;
            UpdatePanel();
        }

        public override void UpdatePanel()
        {
            // The holder is replaced on every update, so it always reflects the current
            // SelectionList.
            this.WeaponHolder = new BasicAttackHolder(_parent.ParentDisplay, this.SelectionList);
            // Clearing first keeps weapons from the previous holder out of the list; the same list
            // instance is reused rather than reassigned.
            this.SelectedWeapons.Clear();

            foreach (WeaponSelection weapon in this.WeaponHolder.GetBasicAttackWeapons)
            {
                if (weapon.Selected)
                {
                    this.SelectedWeapons.Add(weapon);
                }
            }
        }

        public void SetSelections()
        {
            this.SelectionList = WeaponHolder.GetSelectedWeaponsList();
        }

        protected override string SerializeSpecific()
        {
            return WeaponHolder.GetSelectedWeaponsString();
        }
    }
}
