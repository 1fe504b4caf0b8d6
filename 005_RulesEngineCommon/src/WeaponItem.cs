/*
 * Wraps a weapon rules element, copying size, proficiency, damage, group, properties and weapon
 * category into bindable properties when it is initialized. Large weapons sort after the others,
 * and ties fall back to the base comparison. The category name is always "Weapons".
 */
using System;

namespace RulesEngineCommon
{
    using DataBinding;

    public class WeaponItem : EnchantableEquipmentItem
    {
        public unsafe WeaponItem(D20RulesEngine.RulesElement* elem)
            : base(elem)
        {
        }

        public override unsafe void InitializeInternal()
        {
            base.InitializeInternal();

            // Large only when the Size field is "large" in any letter case; any other size, or an
            // empty one, counts as not large.
            IsLarge = String.Equals(Workspace.RulesElementBaseField(Element, "Size"), "large", StringComparison.InvariantCultureIgnoreCase);
            Proficiency = Workspace.RulesElementBaseField(Element, "Proficiency Bonus").TryParseInt32Invariant();
            string damage = Workspace.RulesElementBaseField(Element, "Damage");
            // A die code with no count gets a leading 1, so "d8" becomes "1d8"; "2d6" and an empty
            // field are unchanged.
            if (!String.IsNullOrEmpty(damage) && damage[0] == 'd')
                damage = "1" + damage;
            Damage = damage;
            Group = Workspace.RulesElementBaseField(Element, "Group");
            Properties = Workspace.RulesElementBaseField(Element, "Properties");
            Category = Workspace.RulesElementBaseField(Element, "Weapon Category");
        }

        bool isLarge;
        string category;
        int proficiency;
        string damage;
        string group;
        string properties;

        protected override int CompareTo(LootItem other)
        {
            var weap = other as WeaponItem;

            // A non-weapon gives 0 here and goes to the base comparison. Between weapons, false
            // sorts before true, so non-large weapons come first.
            int c = weap == null ? 0 : IsLarge.CompareTo(weap.IsLarge);
            if (c != 0) return c;

            return base.CompareTo(other);
        }

        public bool IsLarge
        {
            get { return isLarge; }
            set { UpdatePropertyValue("IsLarge", ref isLarge, value); }
        }

        public string Category
        {
            get { return category; }
            set { UpdatePropertyValue("Category", ref category, value); }
        }

        public int Proficiency
        {
            get { return proficiency; }
            set { UpdatePropertyValue("Proficiency", ref proficiency, value); }
        }

        public string Damage
        {
            get { return damage; }
            set { UpdatePropertyValue("Damage", ref damage, value); }
        }

        public string Group
        {
            get { return group; }
            set { UpdatePropertyValue("Group", ref group, value); }
        }

        public string Properties
        {
            get { return properties; }
            set { UpdatePropertyValue("Properties", ref properties, value); }
        }

        public override string CategoryName
        {
            get { return "Weapons"; }
        }
    }
}
