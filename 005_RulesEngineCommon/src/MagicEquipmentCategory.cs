/*
 * Loot category for enchantments, linked by its own name to a base equipment category: Magic
 * Weapons uses Weapons and Magic Armor uses Armor. Its filter accepts enchantment items or items
 * the base category calls enchantable, and its grid shows level, enchantment name and price.
 */
using System.Windows.Controls;
using System.Windows;
using DataBinding;

namespace RulesEngineCommon
{
	public class MagicEquipmentCategory : LootCategory
	{
		private EnchantableEquipmentCategory baseCategory;
		public MagicEquipmentCategory(string name) : base(name) { }
		public override void InitializeInternal()
		{
			base.InitializeInternal();
			// The name must match exactly; other names leave BaseCategory null, as does a found
			// category that is not an EnchantableEquipmentCategory.
			switch (this.Name)
			{
				case "Magic Weapons":
					BaseCategory = (Owner.FindLootCategory("Weapons") as EnchantableEquipmentCategory);
					break;
				case "Magic Armor":
					BaseCategory = (Owner.FindLootCategory("Armor") as EnchantableEquipmentCategory);
					break;
				default:
					BaseCategory = null;
					break;
			}
		}
		public override bool Filter(LootItem lootItem)
		{
			if (!base.Filter(lootItem))
				return false;
			return lootItem is EnchantmentItem || BaseCategory.FilterEnchantableItem(lootItem);
		}
		protected override ViewBase CreateGridView()
		{
			return new GridView
			{
				Columns = { LevelColumn, GridHelpers.BasicColumn("Enchantment", "DisplayName"), PriceColumn }
			};
		}
		public EnchantableEquipmentCategory BaseCategory
		{
			get { return this.baseCategory; }
			set { this.UpdatePropertyValue("BaseCategory", ref this.baseCategory, value); }
		}
	}
}
