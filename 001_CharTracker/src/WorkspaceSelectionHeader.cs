/*
 * Groups workspace items under one named, expandable header for a bound tree view. Changing
 * IsExpanded raises PropertyChanged so the view follows, while Children reports its own adds and
 * removes as an ObservableCollection.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace CharTracker {
    public class WorkspaceSelectionHeader : INotifyPropertyChanged {
        private string _itemname;



        public event PropertyChangedEventHandler PropertyChanged;
        public string ItemName {
            get {
                return _itemname;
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
    
        public ObservableCollection<WorkspaceSelectionItem> Children {
            get;
            set;
        }

        /// <summary>
        /// A header starts expanded with an empty child list, and its name is fixed here because
        /// ItemName has no setter.
        /// </summary>
        public WorkspaceSelectionHeader(string n) {
            _itemname = n;
            _isExpanded = true;
            Children = new ObservableCollection<WorkspaceSelectionItem>();
        }

        protected void OnPropertyChanged(string name) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
