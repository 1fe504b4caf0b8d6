/*
 * Wraps an armor rules element and copies its stats into bindable properties when it is
 * initialized. Each setter goes through UpdatePropertyValue, which takes the property name. Armor
 * sorts by armor bonus, then minimum enhancement, then masterwork status, and last by the base
 * comparison.
 */
using System;
using System.Linq;

namespace RulesEngineCommon
{
    using DataBinding;

    public class ArmorItem : EnchantableEquipmentItem
    {
        public unsafe ArmorItem(D20RulesEngine.RulesElement* elem)
            : base(elem)
        {
        }

        public override unsafe void InitializeInternal()
        {
            base.InitializeInternal();

            MinEnh = Workspace.RulesElementBaseField(Element, "Minimum Enhancement Bonus").TryParseInt32Invariant();
            Bonus = Workspace.RulesElementBaseField(Element, "Armor Bonus").TryParseInt32Invariant();
            Check = Workspace.RulesElementBaseField(Element, "Check").TryParseInt32Invariant();
            Speed = Workspace.RulesElementBaseField(Element, "Speed").TryParseInt32Invariant();

            // Masterwork is chosen only when the element's Gold field is exactly "Special".
            IsMasterWork = Workspace.RulesElementField(Element, "Gold") == "Special";
            BaseArmorName = Workspace.RulesElementBaseField(Element, "Armor Category");
            // Any category name containing "Shield", in any letter case, is merged into one
            // "Shields" group; "Heavy Shield" and "Light Shield" both become "Shields".
            if (BaseArmorName.IndexOf("Shield", StringComparison.InvariantCultureIgnoreCase) != -1)
                BaseArmorName = "Shields";
        }

        string baseArmorName;
        bool isMasterWork;
        int minEnh;
        int bonus;
        int check;
        int speed;

        public string BaseArmorName
        {
            get { return baseArmorName; }
            set { UpdatePropertyValue("BaseArmorName", ref baseArmorName, value); }
        }

        public bool IsMasterWork
        {
            get { return isMasterWork; }
            set { UpdatePropertyValue("IsMasterWork", ref isMasterWork, value); }
        }

        public int MinEnh
        {
            get { return minEnh; }
            set { UpdatePropertyValue("MinEnh", ref minEnh, value); }
        }

        public int Bonus
        {
            get { return bonus; }
            set { UpdatePropertyValue("Bonus", ref bonus, value); }
        }

        public int Check
        {
            get { return check; }
            set { UpdatePropertyValue("Check", ref check, value); }
        }

        public int Speed
        {
            get { return speed; }
            set { UpdatePropertyValue("Speed", ref speed, value); }
        }

        /// <summary>
        /// Loot that is not armor falls straight to the base comparison; armor is ordered by the
        /// three fields below in turn.
        /// </summary>
        protected override int CompareTo(LootItem other)
        {
            ArmorItem armor = other as ArmorItem;
            if (armor == null) return base.CompareTo(other);

            int c = Bonus.CompareTo(armor.Bonus);
            if (c != 0) return c;

            c = MinEnh.CompareTo(armor.MinEnh);
            if (c != 0) return c;

            // Bool comparison puts non-masterwork (false) before masterwork (true) when bonus and
            // minimum enhancement match.
            c = IsMasterWork.CompareTo(armor.IsMasterWork);
            if (c != 0) return c;

            return base.CompareTo(armor);
        }

        public override string CategoryName
        {
            get
            {
                // Any name containing "barding", in any letter case, is reported as Barding;
                // everything else is Armor.
                if (Name.ToLowerInvariant().Contains("barding"))
                    return "Barding";
                else
                    return "Armor";
            }
        }
    }
}
