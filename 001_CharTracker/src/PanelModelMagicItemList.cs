/*
 * Builds the magic item panel. The constructor reads each tier's use and milestone checkboxes from
 * workspace strings. UpdatePanel lays the character's magic, enchanted and implement loot into
 * rows: four WEAPON rows, one row per slot bucket, then unlabeled rows, with at least 25 rows in
 * all. Items are placed in passes, and each pass removes what it places from otherItems: first
 * equipped weapons, then any weapons, then one item per slot preferring equipped ones, and finally
 * everything left over.
 */
namespace CharTracker
{
    using DataBinding;
    using RulesEngineCommon;
    using D20RulesEngine;
    using System.Collections.Generic;

    public class PanelModelMagicItemList: PanelDataModelBase
    {
        private ObservableList<PanelItemModelMagicItem> _magicItemList;
        /// <summary>
        /// Per-tier use boxes: one heroic, two paragon and three epic, each loaded in the
        /// constructor from its own USAGE_ workspace string.
        /// </summary>
        private bool _heroicUse1;
        private bool _paragonUse1;
        private bool _paragonUse2;
        private bool _epicUse1;
        private bool _epicUse2;
        private bool _epicUse3;

        /// <summary>
        /// Milestone boxes, four per tier, loaded the same way as the use boxes.
        /// </summary>
        private bool _heroicMilestoneUse1;
        private bool _heroicMilestoneUse2;
        private bool _heroicMilestoneUse3;
        private bool _heroicMilestoneUse4;
        private bool _paragonMilestoneUse1;
        private bool _paragonMilestoneUse2;
        private bool _paragonMilestoneUse3;
        private bool _paragonMilestoneUse4;
        private bool _epicMilestoneUse1;
        private bool _epicMilestoneUse2;
        private bool _epicMilestoneUse3;
        private bool _epicMilestoneUse4;

        /// <summary>
        /// Milestone count, parsed again from the CUR_Milestones workspace text on every
        /// UpdatePanel.
        /// </summary>
        private int _milestones;

        [OwnedList()]
        public ObservableList<PanelItemModelMagicItem> MagicItemList
        {
            get => _magicItemList;
            set => UpdatePropertyValue<PanelModelMagicItemList, ObservableList<PanelItemModelMagicItem>>(nameof(MagicItemList), ref _magicItemList, value);
        }
        public bool HeroicUse1
        {
            get => _heroicUse1;
            set => UpdatePropertyValue<PanelModelMagicItemList, bool>(nameof(HeroicUse1), ref _heroicUse1, value);
        }
        public bool ParagonUse1
        {
            get => _paragonUse1;
            set => UpdatePropertyValue<PanelModelMagicItemList, bool>(nameof(ParagonUse1), ref _paragonUse1, value);
        }
        public bool ParagonUse2
        {
            get => _paragonUse2;
            set => UpdatePropertyValue<PanelModelMagicItemList, bool>(nameof(ParagonUse2), ref _paragonUse2, value);
        }
        public bool EpicUse1
        {
            get => _epicUse1;
            set => UpdatePropertyValue<PanelModelMagicItemList, bool>(nameof(EpicUse1), ref _epicUse1, value);
        }
        public bool EpicUse2
        {
            get => _epicUse2;
            set => UpdatePropertyValue<PanelModelMagicItemList, bool>(nameof(EpicUse2), ref _epicUse2, value);
        }
        public bool EpicUse3
        {
            get => _epicUse3;
            set => UpdatePropertyValue<PanelModelMagicItemList, bool>(nameof(EpicUse3), ref _epicUse3, value);
        }

        public bool HeroicMilestoneUse1
        {
            get => _heroicMilestoneUse1;
            set => UpdatePropertyValue<PanelModelMagicItemList, bool>(nameof(HeroicMilestoneUse1), ref _heroicMilestoneUse1, value);
        }
        public bool HeroicMilestoneUse2
        {
            get => _heroicMilestoneUse2;
            set => UpdatePropertyValue<PanelModelMagicItemList, bool>(nameof(HeroicMilestoneUse2), ref _heroicMilestoneUse2, value);
        }
        public bool HeroicMilestoneUse3
        {
            get => _heroicMilestoneUse3;
            set => UpdatePropertyValue<PanelModelMagicItemList, bool>(nameof(HeroicMilestoneUse3), ref _heroicMilestoneUse3, value);
        }
        public bool HeroicMilestoneUse4
        {
            get => _heroicMilestoneUse4;
            set => UpdatePropertyValue<PanelModelMagicItemList, bool>(nameof(HeroicMilestoneUse4), ref _heroicMilestoneUse4, value);
        }

        public bool ParagonMilestoneUse1
        {
            get => _paragonMilestoneUse1;
            set => UpdatePropertyValue<PanelModelMagicItemList, bool>(nameof(ParagonMilestoneUse1), ref _paragonMilestoneUse1, value);
        }
        public bool ParagonMilestoneUse2
        {
            get => _paragonMilestoneUse2;
            set => UpdatePropertyValue<PanelModelMagicItemList, bool>(nameof(ParagonMilestoneUse2), ref _paragonMilestoneUse2, value);
        }
        public bool ParagonMilestoneUse3
        {
            get => _paragonMilestoneUse3;
            set => UpdatePropertyValue<PanelModelMagicItemList, bool>(nameof(ParagonMilestoneUse3), ref _paragonMilestoneUse3, value);
        }
        public bool ParagonMilestoneUse4
        {
            get => _paragonMilestoneUse4;
            set => UpdatePropertyValue<PanelModelMagicItemList, bool>(nameof(ParagonMilestoneUse4), ref _paragonMilestoneUse4, value);
        }

        public bool EpicMilestoneUse1
        {
            get => _epicMilestoneUse1;
            set => UpdatePropertyValue<PanelModelMagicItemList, bool>(nameof(EpicMilestoneUse1), ref _epicMilestoneUse1, value);
        }
        public bool EpicMilestoneUse2
        {
            get => _epicMilestoneUse2;
            set => UpdatePropertyValue<PanelModelMagicItemList, bool>(nameof(EpicMilestoneUse2), ref _epicMilestoneUse2, value);
        }
        public bool EpicMilestoneUse3
        {
            get => _epicMilestoneUse3;
            set => UpdatePropertyValue<PanelModelMagicItemList, bool>(nameof(EpicMilestoneUse3), ref _epicMilestoneUse3, value);
        }
        public bool EpicMilestoneUse4
        {
            get => _epicMilestoneUse4;
            set => UpdatePropertyValue<PanelModelMagicItemList, bool>(nameof(EpicMilestoneUse4), ref _epicMilestoneUse4, value);
        }

        public int Milestones
        {
            get => _milestones;
            set => UpdatePropertyValue<PanelModelMagicItemList, int>(nameof(Milestones), ref _milestones, value);
        }

        public PanelModelMagicItemList(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type) : base(builder, panel, type)
        {
            D20Workspace ws = builder.Workspace;

            // The list is created here, before UpdatePanel, which only clears and refills it.
            this.MagicItemList = new ObservableList<PanelItemModelMagicItem>();

            // Each flag is read once at construction from a workspace string keyed by its box
            // name; UpdatePanel does not reload these flags.
            this.HeroicUse1 = BasicUtils.GetWorkspaceStringAsBool(ws, "USAGE_Magic Item Heroic Use Box 1");
            this.ParagonUse1 = BasicUtils.GetWorkspaceStringAsBool(ws, "USAGE_Magic Item Paragon Use Box 1");
            this.ParagonUse2 = BasicUtils.GetWorkspaceStringAsBool(ws, "USAGE_Magic Item Paragon Use Box 2");
            this.EpicUse1 = BasicUtils.GetWorkspaceStringAsBool(ws, "USAGE_Magic Item Epic Use Box 1");
            this.EpicUse2 = BasicUtils.GetWorkspaceStringAsBool(ws, "USAGE_Magic Item Epic Use Box 2");
            this.EpicUse3 = BasicUtils.GetWorkspaceStringAsBool(ws, "USAGE_Magic Item Epic Use Box 3");

            this.HeroicMilestoneUse1 = BasicUtils.GetWorkspaceStringAsBool(ws, "USAGE_Magic Item Heroic Milestone Box 1");
            this.HeroicMilestoneUse2 = BasicUtils.GetWorkspaceStringAsBool(ws, "USAGE_Magic Item Heroic Milestone Box 2");
            this.HeroicMilestoneUse3 = BasicUtils.GetWorkspaceStringAsBool(ws, "USAGE_Magic Item Heroic Milestone Box 3");
            this.HeroicMilestoneUse4 = BasicUtils.GetWorkspaceStringAsBool(ws, "USAGE_Magic Item Heroic Milestone Box 4");

            this.ParagonMilestoneUse1 = BasicUtils.GetWorkspaceStringAsBool(ws, "USAGE_Magic Item Paragon Milestone Box 1");
            this.ParagonMilestoneUse2 = BasicUtils.GetWorkspaceStringAsBool(ws, "USAGE_Magic Item Paragon Milestone Box 2");
            this.ParagonMilestoneUse3 = BasicUtils.GetWorkspaceStringAsBool(ws, "USAGE_Magic Item Paragon Milestone Box 3");
            this.ParagonMilestoneUse4 = BasicUtils.GetWorkspaceStringAsBool(ws, "USAGE_Magic Item Paragon Milestone Box 4");

            this.EpicMilestoneUse1 = BasicUtils.GetWorkspaceStringAsBool(ws, "USAGE_Magic Item Epic Milestone Box 1");
            this.EpicMilestoneUse2 = BasicUtils.GetWorkspaceStringAsBool(ws, "USAGE_Magic Item Epic Milestone Box 2");
            this.EpicMilestoneUse3 = BasicUtils.GetWorkspaceStringAsBool(ws, "USAGE_Magic Item Epic Milestone Box 3");
            this.EpicMilestoneUse4 = BasicUtils.GetWorkspaceStringAsBool(ws, "USAGE_Magic Item Epic Milestone Box 4");

            this.UpdatePanel();
        }

        public override unsafe void UpdatePanel()
        {
            D20Workspace ws = base.Builder.Workspace;
            this.MagicItemList.Clear();

            // Minimum row count. The panel never shows fewer rows than this and grows past it only
            // when leftover items need more room.
            int numItem = 25;

            this.Milestones = NumberHelpers.TryParseInt32Invariant(ws.GetTextString("CUR_Milestones"));

            List<CharLootHolder> otherItems = new List<CharLootHolder>();
            List<CharLootHolder> orderedItems = new List<CharLootHolder>();

            CharLootHolder clh = null;
            CharLoot* cl = null;
            RulesElement* baseElem;
            RulesElement* enchantElem;
            // IterateCharLoot is given the previous entry, starting from null, and returns null
            // after the last, so each loot entry is visited once.
            while (null != (cl = ws.IterateCharLoot(cl)))
            {
                // Entries with a count below one are skipped. Magic-item or enchanted loot is
                // kept, with isWeapon taken from IsMagicImplement. Otherwise only non-magic
                // implements are kept, always flagged as weapons, and other mundane loot is not
                // listed.
                if (ws.CharLootCount(cl) >= 1)
                {
                    baseElem = ws.CharLootBase(cl);
                    enchantElem = ws.CharLootEnchant(cl);
                    if (ws.RulesElement_type(baseElem) == ws.StockTypeMagicItem() || null != enchantElem)
                    {
                        otherItems.Add(new CharLootHolder(cl, baseElem, enchantElem, BasicUtils.IsMagicImplement(ws, baseElem)));
                    }
                    else if (BasicUtils.IsNonMagicImplement(ws, baseElem))
                    {
                        otherItems.Add(new CharLootHolder(cl, baseElem, enchantElem, true));
                    }
                }
            }

            // buckets holds the row labels and slots the matching Item Slot values; the two arrays
            // are parallel, so index 0 labels a Body-slot item as ARMOR. Ring appears twice so
            // that two rings can each get a row: the first ring pass takes one ring and removes
            // it, and the second finds the next.
            string[] buckets = new string[] { "Armor", "Arms", "Feet", "Hands", "Head", "Neck", "Ring", "Ring", "Waist" };
            string[] slots = new string[] { "Body", "Arms", "Feet", "Hands", "Head", "Neck", "Ring", "Ring", "Waist" };

            // Ensures room for the four weapon rows plus every bucket row (4 + 9 = 13); with
            // numItem at 25 it stays 25.
            numItem = (numItem < (4 + buckets.Length)) ? (4 + buckets.Length) : numItem;

            // Rows 0-3 are labeled WEAPON, rows 4-12 carry the upper-cased bucket labels, and the
            // rest are unlabeled; the passes below write items into these rows by index.
            for (int i = 0; i < numItem; i++)
            {
                string label;
                if (i < 4)
                {
                    label = "WEAPON";
                }
                else if (i < 4 + buckets.Length)
                {
                    label = buckets[i - 4].ToUpper();
                }
                else
                {
                    label = string.Empty;
                }

                this.MagicItemList.Add(new PanelItemModelMagicItem(label));
            }

            // pop out the weapons - first preference is gear that is equipped and is weapon type, then gear that is weapon type
            int itemIdx = 0;

            // i advances only when nothing was removed, because Remove shifts the next item into
            // slot i. The loop stops once itemIdx passes 3, so at most four weapon rows are
            // filled.
            for (int i = 0; i < otherItems.Count; )
            {
                bool remove = false;
                clh = otherItems[i];

                // First pass: take equipped items that are weapon type or flagged isWeapon, and
                // that are also enchanted or flagged. A weapon-type item with no enchantment and
                // no flag is skipped here.
                if (ws.CharLootEquip(clh.loot) > 0)
                {
                    if (ws.RulesElement_type(clh.elem) == ws.StockTypeWeapon() || clh.isWeapon)
                    {
                        if (null != clh.ench || clh.isWeapon)
                        {
                            MagicItemList[itemIdx++].SetItemData(ws, clh);
                            orderedItems.Add(clh);
                            otherItems.Remove(clh);
                            remove = true;
                            if (itemIdx > 3)
                                break;
                        }
                    }
                }

                if (!remove)
                {
                    i++;
                }
            }

            // Second pass: fill any weapon rows still free, using the same test but ignoring
            // whether the item is equipped.
            if (itemIdx <= 3)
            {
                for (int i = 0; i < otherItems.Count; )
                {
                    bool remove = false;
                    clh = otherItems[i];

                    if (ws.RulesElement_type(clh.elem) == ws.StockTypeWeapon() || clh.isWeapon)
                    {
                        if (null != otherItems[i].ench || clh.isWeapon)
                        {
                            MagicItemList[itemIdx++].SetItemData(ws, clh);
                            orderedItems.Add(clh);
                            otherItems.Remove(clh);
                            remove = true;
                            if (itemIdx > 3)
                                break;
                        }
                    }

                    if (!remove)
                    {
                        i++;
                    }
                }
            }

            // fill in the rest
            if (itemIdx < 4)
            {
                // Bucket rows start at row 4 even when fewer than four weapons were found, which
                // leaves the spare WEAPON rows empty.
                itemIdx = 4;
            }

            // For each slot, the first equipped match wins. Failing that, the first unequipped
            // match (alt) is used, and failing both, the row keeps its label but stays empty.
            // Either way, itemIdx advances exactly one row per bucket, so after this loop itemIdx
            // is 13.
            for (int cnt = 0; cnt < buckets.Length; cnt++)
            {
                bool loaded = false;
                CharLootHolder alt = null;
                string itemSlot;
                for (int i = 0; i < otherItems.Count; i++)
                {
                    clh = otherItems[i];

                    itemSlot = ws.RulesElementField(clh.elem, "Item Slot");
                    if (itemSlot == slots[cnt])
                    {
                        if (ws.CharLootEquip(clh.loot) > 0)
                        {
                            MagicItemList[itemIdx++].SetItemData(ws, clh);
                            orderedItems.Add(clh);
                            // The removal inside this for loop happens just before break, so the
                            // shifted indices are never read.
                            otherItems.Remove(clh);
                            loaded = true;
                            break;
                        }
                        else if (null == alt)
                        {
                            alt = clh;
                        }
                    }
                }

                if (!loaded)
                {
                    if (null != alt)
                    {
                        MagicItemList[itemIdx].SetItemData(ws, alt);
                        orderedItems.Add(alt);
                        otherItems.Remove(alt);
                    }

                    // itemIdx is advanced here only on the not-loaded path, because the loaded
                    // path has already incremented it.
                    itemIdx++;
                }
            }

            // pop out any left over items that don't fit elsewhere
            while (otherItems.Count > 0)
            {
                // Taking index 0 each time and removing it drains the leftovers in their original
                // order, writing them into rows from 13 onward.
                clh = otherItems[0];
                MagicItemList[itemIdx++].SetItemData(ws, clh);

                // After each write, a blank row is appended once itemIdx reaches numItem, so the
                // list always holds one row more than itemIdx and the next write has a target.
                if (itemIdx >= numItem)
                {
                    this.MagicItemList.Add(new PanelItemModelMagicItem(string.Empty));
                }

                orderedItems.Add(clh);
                otherItems.Remove(clh);
            }

            // If the leftovers did not reach the minimum, all numItem rows are kept.
            if (itemIdx < numItem)
            {
                itemIdx = numItem;
            }

            // Trims rows beyond itemIdx, such as the spare blank appended after the last leftover.
            // Example: 14 leftovers fill rows 13-26, leaving itemIdx at 27 with 28 rows, so one
            // row is removed.
            while (MagicItemList.Count > itemIdx)
            {
                MagicItemList.RemoveAt(MagicItemList.Count - 1);
            }
        }
    }
}
