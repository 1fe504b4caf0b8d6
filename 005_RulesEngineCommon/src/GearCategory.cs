/*
 * A loot category that adds nothing to the base LootCategory.
 */
namespace RulesEngineCommon
{
    public class GearCategory : LootCategory
    {
        public GearCategory(string name)
            : base(name)
        {
        }
    }
}
