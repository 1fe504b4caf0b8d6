/*
 * A list wrapper that adds a filter, a clear-filter command, an icon and setting names.
 * RefreshFilter applies the filter's predicate to the list's view. It runs when the list reports
 * its view as initialized and when the filter reports a change. Name is stored on the wrapped
 * list, and SettingName passes derived names to the model and the filter.
 */
using System.Windows.Input;

using XAMLUtilities.Attributes;
using XAMLUtilities.Commands;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.ResourceKeys;
using XAMLUtilities.State.Interfaces;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.ViewModel
{
    public class FilterableList : ListViewModelWrapper , INamedObject , IHasIcon , ISettingsObject
    {
        #region Construction

        static FilterableList()
        {
            // When ListViewInitialized changes on the list, List_ListViewInitializedChanged is
            // called, so a filter set early is applied once the view exists.
            ListProperty.AddPropertyStores(typeof (FilterableList),
                                           new ListenForPropertyChangedAttribute("ListViewInitialized")
                                               {MethodName = "List_ListViewInitializedChanged"});
        }

        public FilterableList()
        {
        }

        /// <summary>
        /// The list is wrapped in a new ListViewModel, which becomes this wrapper's model.
        /// </summary>
        public FilterableList(string name , IObservableList list) : this(new ListViewModel(name , list))
        {
        }

        public FilterableList(IHaveState list) : base(list)
        {
        }
        #endregion

        #region Filtering Support

        private IFilter filter;
        private IFilter appliedFilter;
        /// <summary>
        /// The filter is owned and named by this list and is listened to with a strong reference;
        /// its changes reach Filter_Changed.
        /// </summary>
        [OwnedObject , ListenForPropertyChanged(Weak = false) , NameObject]
        public IFilter Filter
        {
            get { return filter; }
            set
            {
                this.UpdatePropertyValue(ref filter , value);
            }
        }

        /// <summary>
        /// Nothing happens until the list's view exists. The predicate is installed when the view
        /// has none or when the filter object was replaced, and other filter changes only refresh
        /// the view. This assumes that List and Filter are set.
        /// </summary>
        public void RefreshFilter()
        {
            if (List.ListViewInitialized)
            {
                // Example: the first call sees no view predicate and installs filter A. If Filter
                // is later replaced by B, A differs from B and B's predicate is installed. A
                // predicate already placed on the view by other code while appliedFilter is null
                // is left in place.
                if (List.ListView.Filter == null || (appliedFilter != null && appliedFilter != Filter))
                {
                    List.ListView.Filter = Filter.GetFilter();
                    appliedFilter = Filter;
                }

                // The refresh runs even when the predicate is unchanged, so edits inside the
                // filter take effect.
                List.ListView.Refresh();
            }
        }

        private void List_ListViewInitializedChanged()
        {
            RefreshFilter();
        }

        protected void Filter_Changed()
        {
            RefreshFilter();
        }

        #endregion

        #region Clearing Support

        private ICommand clearFilterCommand;
        [Lazy]
        public ICommand ClearFilterCommand
        {
            get { return clearFilterCommand; }
            set { this.UpdatePropertyValue(ref clearFilterCommand , value); }
        }

        protected ICommand CreateClearFilterCommand()
        {
            // Executing the command clears the current Filter's criteria rather than removing the
            // filter object.
            return new DelegateCommand
                       {
                           Icon = new IconView(StandardIconKeys.ResetIconKey),
                           Execute = a => Filter.Clear()
                       };
        }

        #endregion

        #region INamedObject Implementation

        public string Name
        {
            get { return List.Name; }
            set { List.Name = value; }
        }

        #endregion

        #region IHasIcon Implementation

        private object icon;

        public object Icon
        {
            get { return icon; }
            set { this.UpdatePropertyValue(ref icon , value); }
        }

        #endregion

        #region ISettingsObject Implementation

        private string settingName;
        public string SettingName
        {
            get { return settingName; }
            set
            {
                // Setting "Main" names the model "Main.List" and the filter "Main.Filter". Only
                // the model and filter present now are renamed; any assigned later keep their own
                // names.
                settingName = value;
                if (Model is ISettingsObject)
                {
                    ((ISettingsObject)Model).SettingName = string.Format("{0}.List" , value);
                }
                if (Filter is ISettingsObject)
                {
                    ((ISettingsObject)Filter).SettingName = string.Format("{0}.Filter" , value);
                }
            }
        }

        #endregion
    }
}
