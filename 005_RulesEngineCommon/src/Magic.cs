/*
 * Gear-page wrappers for rules elements that can be bought or owned as loot. When its owner is
 * set, a LootItem reads name, weight, cost, type, level and count from its element, then adds
 * itself to a loot category found by name on the GearPageData owner. IsIllegal is derived from
 * IsCustom and IsHouseruled. Items sort by level and then by name. RitualItem adds a key skill and
 * chooses its category from its type.
 */
using D20RulesEngine;
using DataBinding;
using System;
using System.Windows.Controls;

namespace RulesEngineCommon
{
    public abstract class LootItem : RulesEnginePropertyWrapperBase<GearPageData>, IRulesElementWrapper, System.IComparable
    {
        private string displayName;
        public string DisplayName
        {
            get { return displayName; }
            set { this.UpdatePropertyValue(() => DisplayName, ref displayName, value); }
        }

        private int lotSize;
        public int LotSize
        {
            get { return lotSize; }
            set { this.UpdatePropertyValue(() => LotSize, ref lotSize, value); }
        }

        private int level;
        public int Level
        {
            get { return level; }
            set { this.UpdatePropertyValue(() => Level, ref level, value); }
        }


        public abstract string CategoryName { get; }

        public unsafe LootItem(RulesElement* elem)
        {
            Element = elem;
        }

        public override unsafe void InitializeInternal()
        {
            base.InitializeInternal();

            // A null element leaves every field at its default and joins no category.
            if (Element == null) return;
            Name = Workspace.RulesElementName(Element).Trim();
            Weight = Workspace.RulesElementBaseField(Element, "Weight").TryParseInt32Invariant();
            Price = CalculateCost();
            Type = Workspace.RulesElementField(Element, "type");
            IsCustom = Workspace.RulesElementCustom(Element);
            IsInternal = Workspace.RulesElementField(Element, "InternalOnly").TryParseInt32Invariant() != 0;
            Level = Workspace.RulesElementField(Element, "Level").TryParseInt32Invariant();
            // The element's "count" field, parsed with 1 passed as the fallback, gives the lot
            // size. A lot of 30 named "Arrows" displays as "Arrows (30)".
            LotSize = Workspace.RulesElementField(Element, "count").TryParseInt32Invariant(1);
            DisplayName = Name;
            if (LotSize > 1)
            {
                DisplayName += " (" + LotSize + ")";
            }
            InitializeCategoryMembership();
        }
        protected virtual void InitializeCategoryMembership()
        {
            // Custom elements always go to "Other"; other items join CategoryName unless it is
            // null.
            if (!IsCustom)
            {
                if (CategoryName != null)
                {
                    AddToCategory(CategoryName);
                }
            }
            else
            {
                AddToCategory("Other");
            }
        }

        protected unsafe virtual D20Currency CalculateCost()
        {
            var cost = new D20Currency();
            Workspace.LootCost(Element, null, cost);

            return cost;
        }

        protected void AddToCategory(string categoryName)
        {
            // The category must already exist on the owner, since Items is used directly.
            var category = Owner.FindLootCategory(categoryName);
            category.Items.Add(this);
        }

        protected override unsafe void UpdateInternal()
        {
            base.UpdateInternal();
            if (Element != null)
            {
                // House-rule status is re-read on every update, while the other fields are read
                // only once at initialization.
                IsHouseruled = Workspace.RulesElementHouserule(Element);
            }
        }


        /// <summary>
        /// Held as an IntPtr so the pointer can go through UpdatePropertyValue.
        /// </summary>
        private IntPtr _element;
        public unsafe RulesElement* Element
        {
            get { return (RulesElement*)_element.ToPointer(); }
            set { UpdatePropertyValue("Element", ref _element, new IntPtr(value)); }
        }


        private string type;
        public string Type
        {
            get { return type; }
            set { this.UpdatePropertyValue(() => Type, ref type, value); }
        }

        private bool isInternal;
        public bool IsInternal
        {
            get { return isInternal; }
            set { this.UpdatePropertyValue(() => IsInternal, ref isInternal, value); }
        }

        private string name;
        public string Name
        {
            get { return name; }
            protected set { this.UpdatePropertyValue(() => Name, ref name, value); }
        }

        private D20Currency price;
        public D20Currency Price
        {
            get { return price; }
            set { this.UpdatePropertyValue(() => Price, ref price, value); }
        }

        private int weight;
        public int Weight
        {
            get { return weight; }
            set { this.UpdatePropertyValue(() => Weight, ref weight, value); }
        }

        private bool isHouseruled;
        [DependentProperty(Name = "IsIllegal")]
        public bool IsHouseruled
        {
            get { return isHouseruled; }
            set { this.UpdatePropertyValue(() => IsHouseruled, ref isHouseruled, value); }
        }

        private bool isCustom;
        [DependentProperty(Name = "IsIllegal")]
        public bool IsCustom
        {
            get { return isCustom; }
            set { this.UpdatePropertyValue(() => IsCustom, ref isCustom, value); }
        }

        private bool isIllegal;
        [CallUpdateMethod]
        public bool IsIllegal
        {
            get { return isIllegal; }
            set { this.UpdatePropertyValue(() => IsIllegal, ref isIllegal, value); }
        }

        /// <summary>
        /// Computes IsIllegal as true when the item is custom or house-ruled. The attributes above
        /// tie this value to those two properties.
        /// </summary>
        protected void UpdateIsIllegal()
        {
            IsIllegal = IsCustom || IsHouseruled;
        }

        unsafe RulesElement* IRulesElementWrapper.ExtraInfoElement
        {
            get
            {
                return null;
            }
        }

        int System.IComparable.CompareTo(object obj)
        {
            return CompareTo(obj as LootItem);
        }
        /// <summary>
        /// Orders by Level first; equal levels fall back to the culture-sensitive string comparison
        /// of Name.
        /// </summary>
        protected virtual int CompareTo(LootItem other)
        {
            var result = Level.CompareTo(other.Level);
            if (result != 0)
            {
                return result;
            }
            return Name.CompareTo(other.Name);
        }
    }

    public class RitualItem : LootItem
    {
        public unsafe RitualItem(RulesElement* elem) : base(elem)
        {
        }

        public override unsafe void InitializeInternal()
        {
            base.InitializeInternal();

            KeySkill = Workspace.RulesElementField(Element, "Key Skill");
        }

        private string keySkill;
        public string KeySkill
        {
            get { return keySkill; }
            set { this.UpdatePropertyValue(() => KeySkill, ref keySkill, value); }
        }

        public override string CategoryName
        {
            get
            {
                // A null Type places the ritual under "Rituals"; otherwise the type text is the
                // category name.
                return Type ?? "Rituals";
            }
        }
    }
}
