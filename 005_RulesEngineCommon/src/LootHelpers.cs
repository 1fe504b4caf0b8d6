/*
 * Maps a rules element to the loot item class for its stock type. It returns null for improvised
 * weapons, Lodging gear and unrecognised types. Magic items typed armor or weapon become
 * EnchantmentItem and other magic items become MagicItem; ritual scrolls are also built as
 * MagicItem.
 */
using System;
using System.Linq;
using D20RulesEngine;

namespace RulesEngineCommon
{
	public static class LootHelpers
	{
		public static unsafe LootItem CreateLootItem(this ICharacterBuilderState builder, RulesElement* loot)
		{
			var ws = builder.Workspace;
			var type = ws.RulesElement_type(loot);
			if (type == ws.StockTypeArmor())
				return new ArmorItem(loot);
			else if (type == ws.StockTypeWeapon())
			{
				// The category is lowercased first, so this match on improvised ignores case.
				if (ws.RulesElementBaseField(loot, "Weapon Category").ToLower().IndexOf("improvised") != -1)
					return null;
				return new WeaponItem(loot);
			}
			else if (type == ws.StockTypeGear())
			{
				var cat = ws.RulesElementBaseField(loot, "Category");
				if (cat == "Lodging")
					return null;
				return new GearItem(loot);
			}
			else if (type == ws.StockTypeMagicItem())
			{
				var magicItemType = ws.RulesElementBaseField(loot, "Magic Item Type").ToLower();
				// An Arms-slot item whose name contains shield is treated as armor, whatever its
				// Magic Item Type field says.
				if (ws.RulesElementBaseField(loot, "Item Slot") == "Arms" && ws.RulesElementName(loot).ToLower().Contains("shield"))
					magicItemType = "armor";
				if (magicItemType == "armor" || magicItemType == "weapon")
					return new EnchantmentItem(loot);
				else return new MagicItem(loot);
			}
			else if (type == ws.StockTypeRitual())
				return new RitualItem(loot);
			else if (type == ws.StockTypeRitualScroll())
				return new MagicItem(loot);
			return null;
		}
	}
}
