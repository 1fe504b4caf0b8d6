/*
 * Classifies a magic rules element by its Magic Item Type field: armor or Arms Slot Item gives
 * MAGIC ARMOR, and any other value gives MAGIC WEAPONS.
 */
using System;
using D20RulesEngine;
using DataBinding;

namespace RulesEngineCommon
{
	public class EnchantmentItem : MagicItem
	{
		public unsafe EnchantmentItem(RulesElement* elem) : base(elem) { }
		public override unsafe string CategoryName
		{
			get
			{
				string s = Workspace.RulesElementBaseField(Element, "Magic Item Type");
				if (s.EqualsInvariant("armor") || s.EqualsInvariant("Arms Slot Item"))
					return "MAGIC ARMOR";
				return "MAGIC WEAPONS";
			}
		}
	}
}
