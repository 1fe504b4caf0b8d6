/*
 * Base for weapons and armor. Each update recomputes IsUsable from the workspace's proficiency
 * check. A shared style turns the displayed name crimson whenever IsUsable is false, and the
 * weapon and armor grids apply it to their name columns.
 */
namespace RulesEngineCommon
{
    using System.Windows;
    using System.Windows.Documents;
using System.Windows.Media;
    using System.Windows.Data;

    public abstract class EnchantableEquipmentItem : LootItem
    {
        bool isUsable;

        public unsafe EnchantableEquipmentItem(D20RulesEngine.RulesElement* element)
            : base(element)
        {
        }

        protected override unsafe void UpdateInternal()
        {
            base.UpdateInternal();
            IsUsable = Workspace.IsProficient(Element, null);
        }

        public bool IsUsable
        {
            get { return isUsable; }
            set { UpdatePropertyValue<EnchantableEquipmentItem, bool>("IsUsable", ref isUsable, value); }
        }

        /// <summary>
        /// One static style is shared by every grid that uses it; its trigger reads IsUsable from
        /// each row's data item.
        /// </summary>
        public static Style EquipmentNameStyle = new Style
        {
            Triggers =
            {
                new DataTrigger
                {
                    Binding = new Binding("IsUsable"),
                    Value = false,
                    Setters = { new Setter(TextElement.ForegroundProperty, Brushes.Crimson) }
                }
            }
        };
    }
}
