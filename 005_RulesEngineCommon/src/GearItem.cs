/*
 * Sorts mundane gear into headings and extra categories. CategoryName lowercases the element's
 * Category field, so "Mount" gives MOUNTS, "Ammunition" gives AMMUNITION, and anything else gives
 * ADVENTURING GEAR. Category membership also puts ammunition under adventuring gear and files
 * implements, totems, holy symbols and books into their own groups.
 */
using System;
using System.Collections.Generic;

namespace RulesEngineCommon
{
    using D20RulesEngine;
    using DataBinding;

    public class GearItem : LootItem
    {
        public unsafe GearItem(RulesElement* elem)
            : base(elem)
        {
        }

        public override unsafe string CategoryName
        {
            get
            {
                string category = Workspace.RulesElementBaseField(Element, "Category");
                if (category.ToLower() == "mount")
                    return "MOUNTS";
                if (category.ToLower() == "ammunition")
                    return "AMMUNITION";
                return "ADVENTURING GEAR";
            }
        }

        protected override unsafe void InitializeCategoryMembership()
        {
            base.InitializeCategoryMembership();

            // This check is case-sensitive, unlike CategoryName, so only the exact value
            // "AMMUNITION" adds the extra membership.
            if (Workspace.RulesElementBaseField(Element, "Category") == "AMMUNITION")
                AddToCategory("ADVENTURING GEAR");

            // The prefix is removed and an "s" added, so "Implement, Rod" joins the "Rods"
            // category.
            if (Name.StartsWith("Implement, "))
                AddToCategory(Name.Remove(0, "Implement, ".Length) + "s");
            else if (Name.EqualsInvariant("Totem"))
                AddToCategory("Totems");
            else if (Name.EqualsInvariant("Holy Symbol"))
                AddToCategory("Holy Symbols");
            else if (Name.EqualsInvariant("Spellbook") || Name.EqualsInvariant("Ritual Book"))
                AddToCategory("Tomes");
        }
    }
}
