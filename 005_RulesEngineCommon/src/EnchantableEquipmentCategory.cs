/*
 * Base for loot categories whose items can be enchanted; each subclass supplies a base-items view,
 * and the enchantable-item filter defaults to the normal filter unless overridden.
 */
namespace RulesEngineCommon
{
    using System.ComponentModel;
    using System.Windows.Controls;

    public abstract class EnchantableEquipmentCategory : LootCategory
    {
        public abstract ICollectionView BaseItemsView { get; }

        public EnchantableEquipmentCategory(string name)
            : base(name)
        {
        }

        public virtual bool FilterEnchantableItem(LootItem item)
        {
            return Filter(item);
        }
    }
}
