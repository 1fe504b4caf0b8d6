/*
 * Builds the power list panel. UpdatePanel sorts the character's power elements into at-will,
 * encounter, daily and utility groups and pads each group with blank rows up to a minimum. It then
 * trims blank rows so the total fits 26 where possible, and emits the groups in that order, with a
 * header row before each of the last three. Each PanelItemModelPower also reads how many uses its
 * power has, and which use boxes are checked, from workspace strings.
 */
namespace CharTracker
{
    using DataBinding;
    using RulesEngineCommon;
    using D20RulesEngine;
    using System.Collections.Generic;

    public class PanelModelPowerList : PanelDataModelBase
    {
        private ObservableList<PanelItemModelPowerBase> _powerList;

        [OwnedList()]
        public ObservableList<PanelItemModelPowerBase> PowerList
        {
            get => _powerList;
            set => UpdatePropertyValue<PanelModelPowerList, ObservableList<PanelItemModelPowerBase>>(nameof(PowerList), ref _powerList, value);
        }

        public PanelModelPowerList(ICharacterBuilderState builder, MobilePanel panel, PanelTypes type) : base(builder, panel, type)
        {
            // Created before UpdatePanel, which only clears and refills it.
            this.PowerList = new ObservableList<PanelItemModelPowerBase>();
            this.UpdatePanel();
        }

        public override unsafe void UpdatePanel()
        {
            D20Workspace ws = base.Builder.Workspace;
            this.PowerList.Clear();

            List<PanelItemModelPower> atWills = new List<PanelItemModelPower>();
            List<PanelItemModelPower> encs = new List<PanelItemModelPower>();
            List<PanelItemModelPower> dailys = new List<PanelItemModelPower>();
            List<PanelItemModelPower> utils = new List<PanelItemModelPower>();

            CharElement* ele = null;
            RulesElement* rel = null;
            string powName;
            PowerListingTypes powSource;
            string powUseType;
            string powType;

            // IterateCharElements walks the power-type character elements, starting from null and
            // returning null after the last.
            while (null != (ele = ws.IterateCharElements(ele, ws.StockTypePower())))
            {
                rel = ws.CharToRulesElement(ele);
                powName = ws.RulesElementName(ele);

                if (powName.IndexOf("Basic Attack") <= -1) //filter out a power element that is a basic attack power
                {
                    powUseType = ws.RulesElementField(rel, "Power Usage");

                    // Encounter (Special) is treated as Encounter for both grouping and category.
                    if ("Encounter (Special)" == powUseType)
                    {
                        powUseType = "Encounter";
                    }

                    // powSource is the usage category; any usage other than Daily or Encounter
                    // counts as at-will.
                    if ("Daily" == powUseType)
                    {
                        powSource = PowerListingTypes.Daily;
                    }
                    else if ("Encounter" == powUseType)
                    {
                        powSource = PowerListingTypes.Encounter;
                    }
                    else
                    {
                        powSource = PowerListingTypes.AtWill;
                    }

                    powType = ws.RulesElementField(rel, "Power Type");

                    // Only utility powers keep their power type, and all others are grouped by
                    // usage, so a daily utility goes to utils with category Daily.
                    if ("Utility" != powType)
                    {
                        powType = powUseType;
                    }

                    // A non-utility power whose usage matches none of these branches gets no row.
                    // The final argument is false only for at-will powers.
                    if ("At-Will" == powType)
                    {
                        atWills.Add(new PanelItemModelPower(ws, PowerListingTypes.AtWill, powSource, rel, powName, false));
                    }
                    else if ("Encounter" == powType)
                    {
                        encs.Add(new PanelItemModelPower(ws, PowerListingTypes.Encounter, powSource, rel, powName, true));
                    }
                    else if ("Daily" == powType)
                    {
                        dailys.Add(new PanelItemModelPower(ws, PowerListingTypes.Daily, powSource, rel, powName, true));
                    }
                    else if ("Utility" == powType)
                    {
                        utils.Add(new PanelItemModelPower(ws, PowerListingTypes.Utility, powSource, rel, powName, true));
                    }
                }
            }

            // Each group shows at least 6 rows (8 for utilities); these minimums add up to exactly
            // maxRows.
            int numAtWill = atWills.Count > 6 ? atWills.Count : 6;
            int numEncs = encs.Count > 6 ? encs.Count : 6;
            int numDailys = dailys.Count > 6 ? dailys.Count : 6;
            int numUtils = utils.Count > 8 ? utils.Count : 8;

            int numPow = numAtWill + numEncs + numDailys + numUtils;
            bool discountUnusedRow = false;
            // Row budget for power rows only; the three header rows are added on top and are not
            // counted.
            const int maxRows = 26;

            // Each pass removes at most one blank row per group, in the order at-will, encounter,
            // daily, utility, and checks after each removal for exactly 26 rows. Example: 10
            // at-wills, 3 encounters, 2 dailies and 4 utilities start at 10+6+6+8=30. Pass one
            // gives 10,5,5,7 (27), and pass two cuts encounters to 4 and stops at 26.
            while (numPow > maxRows)
            {
                discountUnusedRow = false;

                // Only drop blank rows, one per category each pass
                if (numAtWill > atWills.Count)
                {
                    --numAtWill;
                    --numPow;
                    discountUnusedRow = true;
                }

                if (maxRows == numPow)
                {
                    break;
                }

                if (numEncs > encs.Count)
                {
                    --numEncs;
                    --numPow;
                    discountUnusedRow = true;
                }

                if (maxRows == numPow)
                {
                    break;
                }

                if (numDailys > dailys.Count)
                {
                    --numDailys;
                    --numPow;
                    discountUnusedRow = true;
                }

                if (maxRows == numPow)
                {
                    break;
                }

                if (numUtils > utils.Count)
                {
                    --numUtils;
                    --numPow;
                    discountUnusedRow = true;
                }

                // When no group has a blank row left, the real powers alone exceed the budget, and
                // the list stays longer than 26.
                if (!discountUnusedRow)
                {
                    break;
                }
            }

            // Real powers come first, then blank rows that carry the group's category with a null
            // element and null name.
            for (int i = 0; i < numAtWill; i++)
            {
                if (i < atWills.Count)
                {
                    this.PowerList.Add(atWills[i]);
                }
                else
                {
                    this.PowerList.Add(new PanelItemModelPower(ws, PowerListingTypes.Blank, PowerListingTypes.AtWill, null, null, false));
                }
            }

            // No header is emitted for at-will powers, so the list starts directly with them.
            this.PowerList.Add(new PanelItemModelPowerHeader(PowerListingTypes.Header, "ENCOUNTER POWERS"));
            for (int i = 0; i < numEncs; i++)
            {
                if (i < encs.Count)
                {
                    this.PowerList.Add(encs[i]);
                }
                else
                {
                    this.PowerList.Add(new PanelItemModelPower(ws, PowerListingTypes.Blank, PowerListingTypes.Encounter, null, null, false));
                }
            }

            this.PowerList.Add(new PanelItemModelPowerHeader(PowerListingTypes.Header, "DAILY POWERS"));
            for (int i = 0; i < numDailys; i++)
            {
                if (i < dailys.Count)
                {
                    this.PowerList.Add(dailys[i]);
                }
                else
                {
                    this.PowerList.Add(new PanelItemModelPower(ws, PowerListingTypes.Blank, PowerListingTypes.Daily, null, null, false));
                }
            }

            this.PowerList.Add(new PanelItemModelPowerHeader(PowerListingTypes.Header, "UTILITY POWERS"));
            for (int i = 0; i < numUtils; i++)
            {
                if (i < utils.Count)
                {
                    this.PowerList.Add(utils[i]);
                }
                else
                {
                    this.PowerList.Add(new PanelItemModelPower(ws, PowerListingTypes.Blank, PowerListingTypes.Utility, null, null, false));
                }
            }
        }
    }

    /// <summary>
    /// Common base for list rows, holding the row's listing type and display name; header rows use
    /// it with Type set to Header.
    /// </summary>
    public class PanelItemModelPowerBase : NotifyPropertyChangedBase, IOwnedObject
    {
        private PowerListingTypes _type;
        private string _name;

        public object Owner { get; set; }

        public PowerListingTypes Type
        {
            get => _type;
            protected set => _type = value;
        }
        public string Name
        {
            get => _name;
            set => UpdatePropertyValue<PanelItemModelPower, string>(nameof(Name), ref _name, value);
        }

        public PanelItemModelPowerBase(PowerListingTypes type, string name)
        {
            this.Type = type;
            this.Name = name;
        }
    }

    /// <summary>
    /// Section header row, carrying only a type and a label.
    /// </summary>
    public class PanelItemModelPowerHeader : PanelItemModelPowerBase
    {
        public PanelItemModelPowerHeader(PowerListingTypes type, string name) : base(type, name) { }
    }

    /// <summary>
    /// One power row, real or blank. Type is the listing type or Blank, and Category is the usage
    /// group that decides how uses are counted.
    /// </summary>
    public class PanelItemModelPower : PanelItemModelPowerBase
    {
        private D20Workspace _ws;
        private unsafe RulesElement* _rulesElem;
        private PowerListingTypes _category;
        /// <summary>
        /// 0 for at-will powers; otherwise the element's encounter use count, or 1 for a blank row.
        /// Only the first four uses get a used flag.
        /// </summary>
        private int _numUses;
        private bool _isInSpellbook;
        private bool _isUsed1;
        private bool _isUsed2;
        private bool _isUsed3;
        private bool _isUsed4;

        public PowerListingTypes Category
        {
            get => _category;
            protected set => _category = value;
        }
        public int NumUses
        {
            get => _numUses;
            set => UpdatePropertyValue<PanelItemModelPower, int>(nameof(NumUses), ref _numUses, value);
        }

        public bool IsInSpellbook
        {
            get => _isInSpellbook;
            set => UpdatePropertyValue<PanelItemModelPower, bool>(nameof(IsInSpellbook), ref _isInSpellbook, value);
        }

        public bool IsUsed1
        {
            get => _isUsed1;
            set => UpdatePropertyValue<PanelItemModelPower, bool>(nameof(IsUsed1), ref _isUsed1, value);
        }

        public bool IsUsed2
        {
            get => _isUsed2;
            set => UpdatePropertyValue<PanelItemModelPower, bool>(nameof(IsUsed2), ref _isUsed2, value);
        }

        public bool IsUsed3
        {
            get => _isUsed3;
            set => UpdatePropertyValue<PanelItemModelPower, bool>(nameof(IsUsed3), ref _isUsed3, value);
        }

        public bool IsUsed4
        {
            get => _isUsed4;
            set => UpdatePropertyValue<PanelItemModelPower, bool>(nameof(IsUsed4), ref _isUsed4, value);
        }

        public unsafe PanelItemModelPower(D20Workspace ws, PowerListingTypes type, PowerListingTypes cat, RulesElement* elem, string name, bool spellbook) : base(type, name)
        {
            _ws = ws;
            _rulesElem = elem;
            this.Category = cat;
            this.IsInSpellbook = spellbook;

            // include handling of empty power slots
            if (null != elem)
            {
                // Each used flag is read from a workspace string: the first from USAGE_ plus the
                // name, and later ones append 2, 3 or 4. Example: a power named Foo with 2 uses
                // reads USAGE_Foo and USAGE_Foo2.
                this.NumUses = (PowerListingTypes.AtWill == cat) ? 0 : ws.RulesElementEncounterUses(elem);
                string postfix = "USAGE_" + this.Name;

                if (this.NumUses > 0)
                {
                    this.IsUsed1 = BasicUtils.GetWorkspaceStringAsBool(ws, postfix);
                }

                if (this.NumUses > 1)
                {
                    this.IsUsed2 = BasicUtils.GetWorkspaceStringAsBool(ws, postfix + "2");
                }

                if (this.NumUses > 2)
                {
                    this.IsUsed3 = BasicUtils.GetWorkspaceStringAsBool(ws, postfix + "3");
                }

                if (this.NumUses > 3)
                {
                    this.IsUsed4 = BasicUtils.GetWorkspaceStringAsBool(ws, postfix + "4");
                }
            }
            else
            {
                // Blank slots have no element to query, so they show one use unless at-will, and
                // no used flags are loaded.
                this.NumUses = (PowerListingTypes.AtWill == cat) ? 0 : 1;
            }
        }
    }
}
