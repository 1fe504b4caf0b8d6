/*
 * Panel model for workspace combo selections, built from a two-level holder. UpdatePanel creates a
 * WeaponWorkspaceHolder from the parent display, the stored selection names and this panel's type.
 * It then walks each header's Children and collects the items marked Selected into the flat
 * SelectedItems list. The serialized text comes from the holder's selected combos.
 */
namespace CharTracker
{
    using System.Collections.Generic;
    using DataBinding;
    using RulesEngineCommon;

    public class PanelModelComboWorkspace : PanelDataModelBase
    {
        private ObservableList<WorkspaceSelectionItem> _selectedItems;
        private WeaponWorkspaceHolder _comboHolder;
        private List<string> _selectionList;

        [OwnedList()]
        public ObservableList<WorkspaceSelectionItem> SelectedItems
        {
            get => _selectedItems;
            set => UpdatePropertyValue<PanelModelComboWorkspace, ObservableList<WorkspaceSelectionItem>>(nameof(SelectedItems), ref _selectedItems, value);
        }

        public WeaponWorkspaceHolder ComboHolder
        {
            get => _comboHolder;
            protected set => _comboHolder = value;
        }
        public List<string> SelectionList
        {
            get => _selectionList;
            protected set => _selectionList = value;
        }

        public PanelModelComboWorkspace(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type, List<string> selections) : base(builder, panel, type)
        {
            // Created before UpdatePanel, because UpdatePanel only clears and refills it.
            this.SelectedItems = new ObservableList<WorkspaceSelectionItem>();
            this.SelectionList = selections;
            UpdatePanel();
        }

        public override void UpdatePanel()
        {
            // The holder is rebuilt on every update, so it tracks the current SelectionList and
            // _type.
            this.ComboHolder = new WeaponWorkspaceHolder(_parent.ParentDisplay, this.SelectionList, _type);
            this.SelectedItems.Clear();

            // Headers themselves are never added, only their selected children, so SelectedItems
            // is flat even though the holder groups its items.
            foreach (WorkspaceSelectionHeader header in this.ComboHolder.GetWorkspaceWeapons)
            {
                foreach (WorkspaceSelectionItem item in header.Children)
                {
                    if (item.Selected)
                    {
                        this.SelectedItems.Add(item);
                    }
                }
            }
        }

        protected override string SerializeSpecific()
        {
            return ComboHolder.GetSelectedCombos();
        }
    }
}
