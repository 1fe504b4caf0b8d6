/*
 * Shows weapons in a grid and hides large weapons unless the ShowLargeWeapons setting is on. While
 * the category has an owner, it listens to the application settings and refreshes its items when
 * that setting changes, so the filter is applied again. Its base-items view sorts weapons by name.
 */
namespace RulesEngineCommon
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows.Controls;
    using DataBinding;
    using RulesEngineCommon.Properties;

    public class WeaponCategory : EnchantableEquipmentCategory
    {
        public WeaponCategory(string name)
            : base(name)
        {
        }

        protected override void OnOwnerChanged()
        {
            base.OnOwnerChanged();

            // The static settings object holds a reference to this category while the handler is
            // attached; clearing the owner detaches it.
            if (Owner != null) Settings.Default.PropertyChanged += Default_PropertyChanged;
            else Settings.Default.PropertyChanged -= Default_PropertyChanged;
        }

        void Default_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this setting affects the filter, so any other setting change is ignored.
            if (e.PropertyName == "ShowLargeWeapons")
                Items.Refresh();
        }

        protected override ViewBase CreateGridView()
        {
            return new GridView
            {
                Columns =
                {
                    GridHelpers.Style(GridHelpers.BasicColumn("Weapon", "DisplayName"), EnchantableEquipmentItem.EquipmentNameStyle),
                    GridHelpers.BasicColumn("Category"),
                    GridHelpers.Format(GridHelpers.BasicColumn("Prof.", "Proficiency"), NumberFormat.NumberWithSign),
                    GridHelpers.BasicColumn("Damage"),
                    PriceColumn,
                    GridHelpers.BasicColumn("Group"),
                    GridHelpers.BasicColumn("Properties"),
                    WeightColumn
                }
            };
        }

        /// <summary>
        /// Created on the first read of BaseItemsView, so the name sort is added only once.
        /// </summary>
        ICollectionView baseView;

        public override ICollectionView BaseItemsView
        {
            get
            {
                if (baseView == null)
                {
                    baseView = new ObservableListView(Items);
                    baseView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                }
                return baseView;
            }
        }

        public override bool Filter(LootItem lootItem)
        {
            if (!base.Filter(lootItem)) return false;

            var weapon = lootItem as WeaponItem;
            // Loot that is not a weapon passes. A weapon is hidden only when it is large and the
            // setting is off.
            return weapon == null || !weapon.IsLarge || Settings.Default.ShowLargeWeapons;
        }
    }
}
