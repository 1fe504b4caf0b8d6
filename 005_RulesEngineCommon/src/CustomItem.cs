/*
 * A loot item for custom rules elements that reports no category name and skips the base
 * category-membership setup.
 */
namespace RulesEngineCommon
{
    public class CustomItem : LootItem
    {
        public unsafe CustomItem(D20RulesEngine.RulesElement* element)
            : base(element)
        {
        }

        public override string CategoryName
        {
            get { return null; }
        }

        protected override void InitializeCategoryMembership()
        {
            // Do nothing.
        }
    }
}
