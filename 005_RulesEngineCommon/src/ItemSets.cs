/*
 * Models item sets. AllItemSetsCategory holds one ItemSetCategory per set, groups them by tier in
 * a lazily built view, and maps an item's rules element to its set through the set-ID field.
 * ItemSet reads a set's name, description and owned-piece count from the workspace. It lazily
 * builds its ItemSetBenefit list from the comma-separated Benefits field, and Update pushes the
 * current piece count into those benefits so their Qualifies flag is raised again. SetItemName is
 * a sortable, name-keyed entry with set, double and houserule flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;

using D20RulesEngine;
using DataBinding;

namespace RulesEngineCommon
{
    public class AllItemSetsCategory : LootCategory
    {
        public List<ItemSetCategory> Sets;
        public ItemSetCategory Current { get; set; }
        ICollectionView baseView;

        // Add the ability to Find a particular set, given a rules element
        public unsafe ItemSetCategory Find(D20Workspace ws, RulesElement *elem) {
            string id = ws.RulesElementField(elem, "_Item_Set_ID");

            if (String.IsNullOrEmpty(id)) return null;

            RulesElement* set = ws.FindRulesElement(id, null);

            if (set == null) return null;

            foreach (ItemSetCategory i in Sets) {
                if (i.Name == ws.RulesElementName(set)) return i;
            }
            return null;
        }

        protected override ViewBase CreateGridView() {
            GridView view = new GridView();

            view.Columns.Add(LevelColumn);
            view.Columns.Add(GridHelpers.BasicColumn("Name", "Name"));
            view.Columns.Add(PriceColumn);
            view.Columns.Add(GridHelpers.BasicColumn("Item Slot", "Slot"));

            return view;
        }

        public ICollectionView BaseItemsView {
            get {
                // The view is built on first access and reused afterwards, grouped by each
                // ItemSetCategory's Tier.
                if (baseView == null) {
                    baseView = new ObservableListView(Sets);
                    baseView.GroupDescriptions.Add(new PropertyGroupDescription("Tier"));
                }
                return baseView;
            }
        }
        
        public unsafe AllItemSetsCategory(string name) : base(name)
        {
            Sets = new List<ItemSetCategory>();
            Items.Add(new GearItem(null));
            Current = null;
        }
    }

    public class ItemSetCategory : LootCategory, IRulesElementWrapper
    {
        /// <summary>
        /// Pointers cannot be generic type arguments, so the element is kept as an IntPtr for
        /// UpdatePropertyValue and converted back in the getter.
        /// </summary>
        public unsafe RulesElement* Element
        {
            get { return (RulesElement*)_element.ToPointer(); }
            set { this.UpdatePropertyValue<ItemSetCategory, IntPtr>("Element", ref _element, new IntPtr(value)); }
        }
        /// <summary>
        /// Item sets have no extra-info element, so this always returns null.
        /// </summary>
        unsafe RulesElement* IRulesElementWrapper.ExtraInfoElement { get { return null; } }
        private IntPtr _element;

        public string Tier {
            get { return _tier; }
            set { this.UpdatePropertyValue<ItemSetCategory, string>("Tier", ref _tier, value); }
        }
        private string _tier;

        public unsafe ItemSetCategory(D20Workspace ws, RulesElement *_elem) : base(ws.RulesElementName(_elem))
        {
            Tier = ws.RulesElementField(_elem, "Tier");
            Element = _elem;
        }
    }

    
    public class ItemSet : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public unsafe ItemSet(D20Workspace _ws, RulesElement *_set)
        {
            set = _set;
            ws = _ws;
            // At construction Update only raises SetCount, because Benefits has not been built
            // yet.
            Update();
        }
        public unsafe ItemSet(D20Workspace _ws, string id)
        {
            ws = _ws;
            set = ws.FindRulesElement(id, null);
            Update();
        }

        /// <summary>
        /// Raises SetCount first. Only if Benefits was already built does it read the workspace's
        /// current piece count once and pass it to every benefit. Before the first Benefits access
        /// there is nothing to refresh, because the list reads the count itself when it is built.
        /// </summary>
        public unsafe void Update()
        {
            OnPropertyChanged("SetCount");
            if (_benefits != null)
            {
                int pieces = ws.ItemSetCount(set);
                foreach (ItemSetBenefit b in _benefits)
                {
                    b.Update(pieces);
                }
            }
        }

        public unsafe string Name { get { return ws.RulesElementName(set); } }
        public unsafe string Description { get { return ws.RulesElementDescription(set); } }
        /// <summary>
        /// The Tier field is matched case-insensitively; any other value, including an empty one,
        /// counts as a tiered set.
        /// </summary>
        public unsafe bool IsGroupSet { get { return String.Equals(ws.RulesElementField(set, "Tier"), "Group", StringComparison.CurrentCultureIgnoreCase); } }
        public bool IsTieredSet { get { return !IsGroupSet; } }
        public unsafe string SetCount { 
            get { 
                return ws.ItemSetCount(set).ToString(); 
            }
            // Writes are ignored for tiered sets. For a group set, the count is stored as a text
            // string keyed by the set's ID plus " Set Count".
            set {
                if (IsGroupSet)
                {
                    string countID = ws.RulesElementID(set) + " Set Count";
                    ws.SetTextString(countID, value);
                }
            }
        }

        public unsafe List<ItemSetBenefit> Benefits
        {
            get
            {
                // The list is built once, on first access: each comma-separated ID in the Benefits
                // field is looked up and wrapped with the current piece count.
                if (_benefits == null)
                {
                    _benefits = new List<ItemSetBenefit>();
                    int pieces = ws.ItemSetCount(set);
                    string benefits = ws.RulesElementField(set, "Benefits");
                    string[] split = benefits.Split(',');
                    foreach (string s in split)
                    {
                        RulesElement* elem = ws.FindRulesElement(s, null);
                        _benefits.Add(new ItemSetBenefit(ws, elem, pieces));
                    }
                }
                return _benefits;
            }
        }
        private unsafe RulesElement* set;
        private D20Workspace ws;

        private List<ItemSetBenefit> _benefits;
    }

    public class ItemSetBenefit : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        public unsafe ItemSetBenefit(D20Workspace _ws, RulesElement *_benefit, int _pieces)
        {
            elem = _benefit;
            ws = _ws;
            ActualPieces = _pieces;
            Update(_pieces);
        }

        /// <summary>
        /// Stores the new count and raises Qualifies so bound views recompute it.
        /// </summary>
        public void Update(int _pieces) {
            ActualPieces = _pieces;
            OnPropertyChanged("Qualifies");
        }
        /// <summary>
        /// Read from the Piece Count field on every access. A missing or non-numeric value becomes
        /// 0, which makes the benefit qualify for any non-negative piece count.
        /// </summary>
        public unsafe int PiecesRequired { get { try { return Int32.Parse(ws.RulesElementField(elem, "Piece Count")); } catch (Exception e) { return 0; } } }
        /// <summary>
        /// For example, a benefit needing 4 pieces does not qualify with 3 owned, but does with 4
        /// or more.
        /// </summary>
        public bool Qualifies { get { return ActualPieces >= PiecesRequired; } }

        public unsafe string Description
        {
            get
            {
                return this.PiecesRequired.ToString() + ": " + ws.RulesElementDescription(elem);
            }
        }
        private unsafe RulesElement* elem;
        int ActualPieces;
        private D20Workspace ws;
    }

    public class SetIcon : UserControl
    {
        public SetIcon()
        {
        }
    }

    public class SetItemName : IComparable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Sorts by Name; the other object must be a SetItemName.
        /// </summary>
        public int CompareTo(object other) {
            return this.Name.CompareTo((other as SetItemName).Name);
        }

        public string Name { get; set; }
        public bool IsSet { get; set; }
        public bool IsDouble { get; set; }

        private bool _isHouserule;
        /// <summary>
        /// Only IsHouserule raises PropertyChanged, and only when its value actually changes; the
        /// other properties do not notify.
        /// </summary>
        public bool IsHouserule { 
            get { return _isHouserule; }
            set {
                if (_isHouserule != value) {
                    _isHouserule = value;
                    OnPropertyChanged("IsHouserule");
                }
            }
        }

        public SetItemName(string name, bool isset, bool ishouse) {
            Name = name;
            IsSet = isset;
            IsHouserule = ishouse;
            IsDouble = false;
        }
        public SetItemName(string name, bool isset, bool ishouse, bool isdouble) {
            Name = name;
            IsSet = isset;
            IsHouserule = ishouse;
            IsDouble = isdouble;
        }
    }

}
