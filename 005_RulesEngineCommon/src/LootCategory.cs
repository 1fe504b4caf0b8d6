/*
 * A named category on the gear page holds LootItem entries and provides the grid columns to show
 * them. The view is built once per instance through the virtual CreateGridView, so subclasses such
 * as RitualCategory supply their own columns. Filter decides which items are visible and by
 * default hides internal ones.
 */
using DataBinding;
using System.Windows.Controls;

namespace RulesEngineCommon
{
    public class LootCategory : RulesEnginePropertyWrapperBase<GearPageData>
    {
        /// <summary>
        /// A .NET custom format with positive, negative and zero sections. The empty negative
        /// section reuses the positive one, and a weight of zero shows "---".
        /// </summary>
        static public string WeightFormat = ",# lb.;;---";

        private string _name;
        public LootCategory(string name)
        {
            Name = name;
            Items = new ObservableList<LootItem>();
        }

        public string Name
        {
            get { return _name; }
            private set {this.UpdatePropertyValue(() => Name, ref _name, value); }
        }

        protected static GridViewColumn WeightColumn
        {
            get { return GridHelpers.RightAlign(GridHelpers.Format(GridHelpers.BasicColumn("Weight", "Weight"), WeightFormat)); }
        }
        protected static GridViewColumn PriceColumn
        {
            get { return GridHelpers.BasicColumn("Price").RightAlign(); }
        }
        protected static GridViewColumn LevelColumn
        {
            // The format "##;-##;*" shows zero levels as "*".
            get { return GridHelpers.Format(GridHelpers.BasicColumn("Lvl", "Level").RightAlign(), "##;-##;*"); }
        }
        /// <summary>
        /// Each access builds a new GridView, so every category gets its own column objects.
        /// </summary>
        public static GridView DefaultView
        {
            get
            {
                return new GridView { Columns =
                {
                    GridHelpers.BasicColumn("Item", "DisplayName"),
                    PriceColumn,
                    WeightColumn
                }};
            }
        }

        private ViewBase view;
        public ViewBase View
        {
            get
            {
                // Cached after the first access; later changes to CreateGridView results are not
                // picked up.
                if (view == null)
                {
                    view = CreateGridView();
                }
                return view;
            }
        }
        protected virtual ViewBase CreateGridView()
        {
            return DefaultView;
        }

        private ObservableList<LootItem> _items;
        public ObservableList<LootItem> Items
        {
            get { return _items; }
            set { this.UpdatePropertyValue(() => Items, ref _items, value); }
        }

        public virtual bool Filter(LootItem lootItem)
        {
            return !lootItem.IsInternal;
        }
    }
}
