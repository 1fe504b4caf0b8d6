/*
 * Shows magic items in a grid with level, name and price columns; unlike the weapon and armor
 * grids, it applies no usability styling.
 */
namespace RulesEngineCommon
{
    using System.Windows.Controls;
    using DataBinding;

    public class MagicItemCategory : LootCategory
    {
        public MagicItemCategory(string name)
            : base(name)
        {
        }

        protected override ViewBase CreateGridView()
        {
            return new GridView
            {
                Columns =
                {
                    LevelColumn,
                    GridHelpers.BasicColumn("Magic Item", "DisplayName"),
                    PriceColumn
                }
            };
        }
    }
}
