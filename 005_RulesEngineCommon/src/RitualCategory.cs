/*
 * A loot category for one ritual type splits the character's loot into books and scrolls of that
 * type, and can show known or unknown rituals depending on the owner's RitualFilterType.
 * UpdateInternal rebuilds Books and Scrolls from the owner's CharacterLoot, and Filter uses Books
 * to decide which rituals count as known. A custom grid view shows level, price, name and key
 * skill.
 */
using DataBinding;
using System.Linq;
using System.Windows.Controls;

namespace RulesEngineCommon
{
    public class RitualCategory : LootCategory
    {
        public RitualCategory(string name) : base(name)
        {
            Books = new ObservableList<CharacterLootItem>();
            Scrolls = new ObservableList<CharacterLootItem>();
        }

        public override bool Filter(LootItem lootItem)
        {
            if (!base.Filter(lootItem))
            {
                return false;
            }
            var known = Books.Any(i => i.Item == lootItem);
            // "Known" keeps only rituals the character has a book for, "Unknown" keeps only the
            // rest, and any other value keeps everything not already rejected.
            switch (Owner.RitualFilterType)
            {
                case "Known":
                    if (!known)
                    {
                        return false;
                    }
                    break;
                case "Unknown":
                    if (known)
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }

        protected unsafe override void UpdateInternal()
        {
            base.UpdateInternal();

            Books.Clear();
            Scrolls.Clear();

            foreach (var item in Owner.CharacterLoot)
            {
                if (item.Item == null)
                    continue;
                // Scroll elements are matched to the category with EqualsInvariant. Everything
                // else counts as a book, but its Type must equal Name exactly under ordinary
                // string equality.
                if (Workspace.RulesElement_type(item.Item.Element) == Workspace.StockTypeRitualScroll())
                {
                    if (item.Item.Type.EqualsInvariant(Name))
                    {
                        Scrolls.Add(item);
                    }
                }
                else if (item.Item.Type == Name)
                {
                    Books.Add(item);
                }
            }
            // Called after Books is rebuilt, since Filter's known check reads Books.
            Items.Refresh();
        }

        private ObservableList<CharacterLootItem> books;
        public ObservableList<CharacterLootItem> Books
        {
            get { return books; }
            set { this.UpdatePropertyValue(() => Books, ref books, value); }
        }

        private ObservableList<CharacterLootItem> scrolls;
        public ObservableList<CharacterLootItem> Scrolls
        {
            get { return scrolls; }
            set { this.UpdatePropertyValue(() => Scrolls, ref scrolls, value); }
        }

        protected override ViewBase CreateGridView()
        {
            return new GridView { Columns =
            {
                LevelColumn,
                PriceColumn,
                GridHelpers.BasicColumn("Ritual", "DisplayName"),
                GridHelpers.BasicColumn("Key Skill", "KeySkill")
            }};
        }
    }
}
