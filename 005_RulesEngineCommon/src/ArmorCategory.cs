/*
 * Shows armor in a grid with name, armor bonus, check, speed, price and weight columns, and colors
 * the names of armor the character cannot use. A base-items view, built on first use, groups armor
 * by its base armor name and sorts on the items themselves rather than on a property. The normal
 * filter admits only non-masterwork armor, while the enchantable-item filter drops that
 * restriction.
 */
using System.ComponentModel;

namespace RulesEngineCommon
{
    using System.Windows.Controls;
    using System.Windows.Data;
    using DataBinding;

    public class ArmorCategory : EnchantableEquipmentCategory
    {
        public ArmorCategory(string name)
            : base(name)
        {
        }

        protected override ViewBase CreateGridView()
        {
            return new GridView
            {
                Columns =
                {
                    GridHelpers.Style(GridHelpers.BasicColumn("Armor", "DisplayName"), EnchantableEquipmentItem.EquipmentNameStyle),
                    GridHelpers.Format(GridHelpers.BasicColumn("Armor Bonus", "Bonus"), NumberFormat.NumberWithSign),
                    GridHelpers.Format(GridHelpers.BasicColumn("Check", "Check"), NumberFormat.NumberWithSign),
                    GridHelpers.Format(GridHelpers.BasicColumn("Speed", "Speed"), NumberFormat.NumberWithSign),
                    PriceColumn,
                    WeightColumn
                }
            };
        }

        /// <summary>
        /// Built on the first read of BaseItemsView and reused afterwards, so the sort and group
        /// descriptions are added only once.
        /// </summary>
        ICollectionView baseView;

        public override ICollectionView BaseItemsView
        {
            get
            {
                if (baseView == null)
                {
                    baseView = new ObservableListView(Items);
                    // A null property path makes the sort compare the items themselves, so the
                    // order comes from the items' own comparison.
                    baseView.SortDescriptions.Add(new SortDescription(null, ListSortDirection.Ascending));
                    baseView.GroupDescriptions.Add(new PropertyGroupDescription("BaseArmorName"));
                }
                return baseView;
            }
        }

        /// <summary>
        /// Admits an item only if the base filter passes, the item is an ArmorItem and it is not
        /// masterwork; any other loot type is rejected.
        /// </summary>
        public override bool Filter(LootItem lootItem)
        {
            if (!base.Filter(lootItem)) return false;

            ArmorItem armor = lootItem as ArmorItem;
            return armor != null && !armor.IsMasterWork;
        }

        /// <summary>
        /// Applies only the base filter, so masterwork armor is still offered here even though
        /// Filter hides it.
        /// </summary>
        public override bool FilterEnchantableItem(LootItem item)
        {
            return base.Filter(item);
        }
    }
}
