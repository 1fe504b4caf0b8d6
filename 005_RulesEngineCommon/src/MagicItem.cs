/*
 * Derives a magic item's category heading from its rules element.
 */
using System;

namespace RulesEngineCommon
{
    using D20RulesEngine;

    public class MagicItem : LootItem
    {
        public unsafe MagicItem(RulesElement* elem)
            : base(elem)
        {
        }

        public override unsafe string CategoryName
        {
            get
            {
                // Ritual scrolls go under SCROLLS whatever their magic item type is.
                if (Workspace.RulesElement_type(Element) == Workspace.StockTypeRitualScroll())
                    return "SCROLLS";

                string magicItemType = Workspace.RulesElementBaseField(Element, "Magic Item Type");
                // An empty type field gives OTHER.
                if (magicItemType == "") return "OTHER";
                magicItemType = magicItemType.ToUpper();
                switch (magicItemType)
                {
                    case "ALCHEMICAL":
                        return "ALCHEMICAL ITEMS";
                    default:
                        // Types are pluralized by adding "S" unless they already end in S or are
                        // AMMUNITION; for example, "ring" becomes "RINGS" and "arms" stays "ARMS".
                        if (!magicItemType.EndsWith("S") && magicItemType != "AMMUNITION")
                            magicItemType += "S";
                        return magicItemType;
                }
            }
        }
    }
}
