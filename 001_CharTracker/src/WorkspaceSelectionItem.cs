/*
 * Holds one selectable workspace entry: a power name and a combined display name, raw pointers to
 * a weapon and a power, computed stats and attack and damage text. Only IsExpanded and Selected
 * raise change notifications. Everything else is set directly by whoever builds the item after
 * construction.
 */
using System;
using System.ComponentModel;
using D20RulesEngine;

namespace CharTracker {
    public class WorkspaceSelectionItem : INotifyPropertyChanged {
        private string _itemname;
        private string _combinedName;


        public event PropertyChangedEventHandler PropertyChanged;

        public string ItemName {
            get {
                return _itemname;
            }
        }

        public string CombinedName {
            get {
                return _combinedName;
            }
        }

        private bool _isExpanded;
        public bool IsExpanded {
            get {
                return _isExpanded;
            }
            set {
                _isExpanded = value;
                this.OnPropertyChanged("IsExpanded");
            }
        }

        private bool _selected = false;
        public bool Selected {
            get {
                return _selected;
            }
            set {
                _selected = value;
                this.OnPropertyChanged("Selected");
            }
        }

        /// <summary>
        /// These are raw pointers, so using them needs an unsafe context. The item only stores the
        /// addresses and never frees or copies what they point to.
        /// </summary>
        public unsafe CharLoot* Weapon {
            get;
            set;
        }

        public unsafe RulesElement* Power {
            get;
            set;
        }

        /// <summary>
        /// This property and the four strings below raise no PropertyChanged, so a bound view won't
        /// refresh if they change after binding.
        /// </summary>
        public D20PowerStats Stats {
            get;
            set;
        }

        public String AtkString {
            get;
            set;
        }

        public String DmgString {
            get;
            set;
        }

        public String WeaponName {
            get;
            set;
        }

        public String PowerName {
            get;
            set;
        }


        public WorkspaceSelectionItem(string powerName, string combinedName) {
            _itemname = powerName;
            _combinedName = combinedName;
        }

        protected void OnPropertyChanged(string name) {
            // Copying to a local keeps the null check and the call on the same delegate even if a
            // subscriber detaches in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

    }
}
