/*
 * Wraps any enumerable as a list view model that supplies a WPF items control, a shared collection
 * view, and add, delete, edit and reset commands. The Model collection is the hub. Changing it
 * drops the cached ListView and points the original add and delete commands at the new list when
 * it is an IList, and edits to the list re-evaluate SameAfterReset. Commands come in layers:
 * OriginalAddCommand and OriginalDeleteCommand act on the list, AddCommand and DeleteCommand
 * default to them but can be replaced, and the matching CommandView wrappers are cleared whenever
 * the command they wrap changes. View builds a fresh control from ViewCreator on each read, with
 * this object as its data context.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Media;
using XAMLUtilities.State;
using System.ComponentModel;
using XAMLUtilities.Commands.Interfaces;
using XAMLUtilities.ResourceKeys;
using XAMLUtilities.Attributes;
using XAMLUtilities.State.Interfaces;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.Commands;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.Controls;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.OwnedObjects.Interfaces;
using System.Collections;
using System.Windows.Documents;
using System.Collections.Specialized;
using XAMLUtilities.GeneralHelpers;
using System.Linq;

namespace XAMLUtilities.ViewModel
{
    public class ListViewModel : BaseHaveState, ICanReset, ISupportInfo, IOwnedObject, INotifyPropertyChanged, INamedObject, IEnumerable<object>
    {
        static ListViewModel()
        {
            // Registered once for the type, before any instance exists, so every ListViewModel's
            // Model gets the weak collection-changed store. Model_CollectionChanged below takes
            // the matching event args.
            ModelProperty.AddPropertyStores(typeof(ListViewModel), new ListenForCollectionChangedAttribute() { Weak = true });
        }

        /// <summary>
        /// All constructors funnel into ListViewModel(IEnumerable), so Model and the default
        /// ViewCreator are set before ViewID and Name.
        /// </summary>
        public ListViewModel() : this (null, null)
        { }
        public ListViewModel(string name) : this (name, null)
        {}
        public ListViewModel(string name, IEnumerable list) : this(list)
        {
            // ViewID and Name start out equal; either can be changed later on its own.
            ViewID = name;
            Name = name;
        }
        public ListViewModel(IEnumerable items)
        {
            Model = items;
            // Default creator; assigning another ViewCreator changes what View builds on its next
            // read.
            ViewCreator = () =>
                {
                    return new ControlItemsControl();
                };
        }
        protected void Model_CollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // SameAfterReset is computed from the list's Count, so any add, remove or clear can
            // change it.
            SameAfterResetProperty.InvalidateProperty(this);
        }
        protected override void OnModelChanged(object oldValue)
        {
            base.OnModelChanged(oldValue);
            // Drops the collection view built over the old collection so that it can be recreated
            // for the new one.
            ListView = null;
            // A model that is not an IList leaves both commands with a null List.
            OriginalDeleteCommand.List = Model as IList;
            OriginalAddCommand.List = Model as IList;
        }

        public static PropertyUpdatePropertyData ItemsPanelProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ListViewModel), "ItemsPanel");
        private ItemsPanelTemplate _ItemsPanel;
        public ItemsPanelTemplate ItemsPanel
        {
            get
            {
                return ItemsPanelProperty.GetPropertyValue(this, ref _ItemsPanel);
            }
            set
            {
                ItemsPanelProperty.UpdatePropertyValue(this, ref _ItemsPanel, value);
            }
        }

        /// <summary>
        /// A Transparent brush, unlike a null one, still receives mouse hits wherever it is
        /// applied.
        /// </summary>
        Brush background = Brushes.Transparent;
        public Brush Background
        {
            get { return background; }
            set { this.UpdatePropertyValue("Background", ref background, value); }
        }
        string name;
        [NameObject]
        public string Name
        {
            get { return name; }
            set { this.UpdatePropertyValue("Name", ref name, value); }
        }
        public static PropertyUpdatePropertyData ListViewProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ListViewModel), "ListView");
        private ICollectionView _ListView;
        [Lazy]
        public ICollectionView ListView
        {
            get { return ListViewProperty.GetPropertyValue(this, ref _ListView); }
            set { ListViewProperty.UpdatePropertyValue(this, ref _ListView, value); }
        }
        /// <summary>
        /// CollectionViewSource keeps one default view per collection. Every caller given the same
        /// Model therefore shares that view's sort, filter, grouping and current item.
        /// </summary>
        protected virtual ICollectionView CreateListView()
        {
            ICollectionView listView;
            IEnumerable valueCollection;
            valueCollection = (IEnumerable)Model;
            listView = CollectionViewSource.GetDefaultView(valueCollection);
            return listView;
        }
        public bool ListViewInitialized
        {
            // Reads the backing field, so checking does not force the lazy view to be built.
            get { return _ListView != null; }
        }
        void ListView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        public bool PromptForDelete
        {
            // Stored on OriginalDeleteCommand rather than here, and raises no change notification
            // of its own.
            get
            {
                return OriginalDeleteCommand.Prompt;
            }
            set
            {
                OriginalDeleteCommand.Prompt = value;
            }
        }

        bool allowDrop;
        bool allowDrag;

        public bool AllowDrop
        {
            get { return allowDrop; }
            set { this.UpdatePropertyValue("AllowDrop", ref allowDrop, value); }
        }
        public bool AllowDrag
        {
            get { return allowDrag; }
            set { this.UpdatePropertyValue("AllowDrag", ref allowDrag, value); }
        }

        bool enableVirtualization = true;
        public bool EnableVirtualization
        {
            get { return enableVirtualization; }
            set { this.UpdatePropertyValue("EnableVirtualization", ref enableVirtualization, value); }
        }

        string displayMemberPath;
        public string DisplayMemberPath
        {
            get { return displayMemberPath; }
            set { this.UpdatePropertyValue("DisplayMemberPath", ref displayMemberPath, value); }
        }
        StyleSelector itemContainerStyleSelector;
        public StyleSelector ItemContainerStyleSelector
        {
            get { return itemContainerStyleSelector; }
            set { this.UpdatePropertyValue("ItemContainerStyleSelector", ref itemContainerStyleSelector, value); }
        }

        Func<ItemsControl> viewCreator;
        [DependentProperty("View")]
        public Func<ItemsControl> ViewCreator
        {
            get { return viewCreator; }
            set { this.UpdatePropertyValue("ViewCreator", ref viewCreator, value); }
        }

        ScrollBarVisibility horizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return horizontalScrollBarVisibility; }
            set { this.UpdatePropertyValue("HorizontalScrollBarVisibility", ref horizontalScrollBarVisibility, value); }
        }

        private DeleteCommand _OriginalDeleteCommand;
        public static PropertyUpdatePropertyData OriginalDeleteCommandProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ListViewModel), "OriginalDeleteCommand");
        [OwnedObject]
        [Lazy]
        public DeleteCommand OriginalDeleteCommand
        {
            get { return OriginalDeleteCommandProperty.GetPropertyValue(this, ref _OriginalDeleteCommand); }
            set { OriginalDeleteCommandProperty.UpdatePropertyValue(this, ref _OriginalDeleteCommand, value); }
        }

        private INamedCommand _DeleteCommand;
        public static PropertyUpdatePropertyData DeleteCommandProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ListViewModel), "DeleteCommand");
        [OwnedObject(Weak=true)]
        [Lazy]
        [DependentProperty("DeleteCommandView")]
        [CallOnChangedMethod]
        public INamedCommand DeleteCommand
        {
            get { return DeleteCommandProperty.GetPropertyValue(this, ref _DeleteCommand); }
            set { DeleteCommandProperty.UpdatePropertyValue(this, ref _DeleteCommand, value); }
        }
        /// <summary>
        /// Clearing DeleteCommandView lets it be rebuilt around the new command instead of keeping
        /// a view of the old one.
        /// </summary>
        protected void OnDeleteCommandChanged()
        {
            DeleteCommandView = null;
        }
        /// <summary>
        /// By default, DeleteCommand and OriginalDeleteCommand are the same object. Assigning
        /// DeleteCommand swaps the command that DeleteCommandView wraps, while
        /// OriginalDeleteCommand keeps tracking the Model list.
        /// </summary>
        protected INamedCommand CreateDeleteCommand()
        {
            return OriginalDeleteCommand;
        }

        private CommandView _DeleteCommandView;
        public static PropertyUpdatePropertyData DeleteCommandViewProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ListViewModel), "DeleteCommandView");
        [Lazy]
        [OwnedObject]
        public CommandView DeleteCommandView
        {
            get { return DeleteCommandViewProperty.GetPropertyValue(this, ref _DeleteCommandView); }
            set { DeleteCommandViewProperty.UpdatePropertyValue(this, ref _DeleteCommandView, value); }
        }
        protected CommandView CreateDeleteCommandView()
        {
            // Unlike the add view, this one sets UseOwnerStateParameter.
            return new CommandView(DeleteCommand) { UseOwnerStateParameter = true };
        }


        private AddCommand _OriginalAddCommand;
        public static PropertyUpdatePropertyData OriginalAddCommandProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ListViewModel), "OriginalAddCommand");
        [Lazy]
        public AddCommand OriginalAddCommand
        {
            get { return OriginalAddCommandProperty.GetPropertyValue(this, ref _OriginalAddCommand); }
            set { OriginalAddCommandProperty.UpdatePropertyValue(this, ref _OriginalAddCommand, value); }
        }
        private ITransactionCommand _AddCommand;
        public static PropertyUpdatePropertyData AddCommandProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ListViewModel), "AddCommand");
        [Lazy]
        [DependentProperty("AddCommandView")]
        [OwnedObject(Weak=true)]
        [CallOnChangedMethod]
        public ITransactionCommand AddCommand
        {
            get { return AddCommandProperty.GetPropertyValue(this, ref _AddCommand); }
            set { AddCommandProperty.UpdatePropertyValue(this, ref _AddCommand, value); }
        }
        /// <summary>
        /// Same pattern as OnDeleteCommandChanged, for the add side.
        /// </summary>
        protected void OnAddCommandChanged()
        {
            AddCommandView = null;
        }
        /// <summary>
        /// Defaults AddCommand to OriginalAddCommand, which OnModelChanged keeps pointed at the
        /// Model list when it is an IList.
        /// </summary>
        protected ITransactionCommand CreateAddCommand()
        {
            return OriginalAddCommand;
        }

        private CommandView _AddCommandView;
        public static PropertyUpdatePropertyData AddCommandViewProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ListViewModel), "AddCommandView");
        [Lazy]
        [OwnedObject]
        public CommandView AddCommandView
        {
            get { return AddCommandViewProperty.GetPropertyValue(this, ref _AddCommandView); }
            set { AddCommandViewProperty.UpdatePropertyValue(this, ref _AddCommandView, value); }
        }
        protected CommandView CreateAddCommandView()
        {
            return new CommandView(AddCommand);
        }

        ITransactionCommand editCommand;
        [OwnedObject]
        public ITransactionCommand EditCommand
        {
            get
            {
                // Created on first read through the setter, so the new command goes through the
                // same update path as an assigned one.
                if (editCommand == null)
                {
                    EditCommand = new EditCommand();
                }
                return editCommand;
            }
            set { this.UpdatePropertyValue("EditCommand", ref editCommand, value); }
        }

        ITransactionCommand editCopyCommand;
        [OwnedObject]
        public ITransactionCommand EditCopyCommand
        {
            get
            {
                if (editCopyCommand == null)
                {
                    // Same lazy creation as EditCommand, but with CreateCopy set and its own name,
                    // description and icon.
                    EditCopyCommand = new EditCommand() { CreateCopy = true, Name = "Edit a Copy", Description = "Create and edit a Copy",
                    Icon = new IconView (StandardIconKeys.EditCopyIconKey) };
                }
                return editCopyCommand;
            }
            set { this.UpdatePropertyValue("EditCopyCommand", ref editCopyCommand, value); }
        }

        /// <summary>
        /// Created eagerly, unlike ItemCommands, which is made on first read.
        /// </summary>
        ObservableList<object> commands=new ObservableList<object>();
        [OwnedList]
        public ObservableList<object> Commands
        {
            get { return commands; }
            set { this.UpdatePropertyValue("Commands", ref commands, value); }
        }

        ObservableList<CommandView> itemCommands;
        public ObservableList<CommandView> ItemCommands
        {
            get
            {
                // Created on first read through the setter, so the new empty list goes through the
                // same update path as an assigned one.
                if (itemCommands == null)
                {
                    ItemCommands = new ObservableList<CommandView>();
                }
                return itemCommands;
            }
            set { this.UpdatePropertyValue("ItemCommands", ref itemCommands, value); }
        }
        ICommand defaultCommand;
        public ICommand DefaultCommand
        {
            get { return defaultCommand; }
            set { this.UpdatePropertyValue("DefaultCommand", ref defaultCommand, value); }
        }

        /// <summary>
        /// Resource key that View passes to SetResourceReference, so the style is resolved from
        /// resources and follows later changes to that resource.
        /// </summary>
        object styleKey = "ListViewModelStyle";
        public object StyleKey
        {
            get { return styleKey; }
            set { this.UpdatePropertyValue("StyleKey", ref styleKey, value); }
        }

        public virtual ItemsControl View
        {
            get
            {
                if (ViewCreator != null)
                {
                    // Each read builds a new control and nothing is cached, so every consumer of
                    // View gets its own control.
                    ItemsControl view = ViewCreator();
                    // Keeps an empty list at least 20 device-independent units tall.
                    view.MinHeight = 20;
                    view.DataContext = this;
                    // StyleKey is read once per build; changing it later does not restyle controls
                    // already built.
                    view.SetResourceReference(FrameworkElement.StyleProperty, StyleKey);
                    if (HostState)
                    {
                        StateManagement.SetStateHost(view, this);
                    }
                    var menu = new ContextMenu() { DataContext = this };
                    // The menu's style comes from a fixed resource key, independent of StyleKey.
                    menu.SetResourceReference(FrameworkElement.StyleProperty, "ListViewContextMenuStyle");
                    view.ContextMenu = menu;
                    return view;
                }
                // Null when no ViewCreator is set.
                return null;
            }
        }
        bool allowAdd = true;
        public bool AllowAdd
        {
            get { return allowAdd; }
            set { this.UpdatePropertyValue("AllowAdd", ref allowAdd, value); }
        }
        bool allowRemove = true;
        public bool AllowRemove
        {
            get { return allowRemove; }
            set { this.UpdatePropertyValue("AllowRemove", ref allowRemove, value); }
        }



        public static PropertyUpdatePropertyData AllowResetProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ListViewModel), "AllowReset");
        private bool _AllowReset = true;
        public bool AllowReset
        {
            get { return AllowResetProperty.GetPropertyValue(this, ref _AllowReset); }
            set { AllowResetProperty.UpdatePropertyValue(this, ref _AllowReset, value); }
        }
        public bool AllowAddAndRemove
        {
            // Write-only shortcut. Setting it assigns both AllowAdd and AllowRemove, each through
            // its own setter.
            set 
            { 
                AllowAdd = value;
                AllowRemove = value;
            } 
        }
        private CommandView _ResetCommand;
        public static PropertyUpdatePropertyData ResetCommandProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ListViewModel), "ResetCommand");
        [OwnedObject]
        [Lazy]
        public CommandView ResetCommand
        {
            get { return ResetCommandProperty.GetPropertyValue(this, ref _ResetCommand); }
            set { ResetCommandProperty.UpdatePropertyValue(this, ref _ResetCommand, value); }
        }
        protected CommandView CreateResetCommand()
        {
            // The reset command is given this object, which implements ICanReset, as its Owner.
            return new CommandView(new ResetCommand() { Owner = this });
        }
        public void Reset()
        {
            // Only IList models are cleared; any other enumerable is left unchanged.
            if (Model is IList)
            {
                    ((IList)Model).Clear();
            }
        }
        public static PropertyUpdatePropertyData SameAfterResetProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ListViewModel), "SameAfterReset");
        public bool SameAfterReset
        {
            get
            {
                // For example, an empty List<T> gives true, a list with one item gives false, and
                // a non-IList model gives false even when it has no items.
                return Model is IList && ((IList)Model).Count == 0;
            }
        }
        public string ResetDescription
        {
            // A fixed label, not built from Name.
            get { return "Clear List"; }
        }

        private string _ResetConfirmationString;
        public static PropertyUpdatePropertyData ResetConfirmationStringProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ListViewModel), "ResetConfirmationString");
        [Lazy]
        public string ResetConfirmationString
        {
            get { return ResetConfirmationStringProperty.GetPropertyValue(this, ref _ResetConfirmationString); }
            set { ResetConfirmationStringProperty.UpdatePropertyValue(this, ref _ResetConfirmationString, value); }
        }
        public string CreateResetConfirmationString()
        {
            // For example, a Name of "Files" gives "Are you sure you want to remove all Files?",
            // and a null Name leaves a blank where the name goes.
            return string.Format("Are you sure you want to remove all {0}?", Name);
        }

        private object _InfoObject;
        public static PropertyUpdatePropertyData InfoObjectProperty =  PropertyUpdateData.GetPropertyUpdateData(typeof(ListViewModel), "InfoObject");
        public object InfoObject  
        {
            get { return InfoObjectProperty.GetPropertyValue(this, ref _InfoObject); }
            set { InfoObjectProperty.UpdatePropertyValue(this, ref _InfoObject, value); }
        }



        public System.Windows.Documents.Inline Header
        {
            // Built by FormattingHelpers from this object on every read.
            get { return FormattingHelpers.GetHeader(this); }
        }

        public IEnumerator<object> GetEnumerator()
        {
            // Before the collection view exists, enumeration yields nothing even when Model holds
            // items. Afterwards, items come in the view's order with its filter applied, and
            // checking first avoids creating the view just to enumerate.
            if (ListViewInitialized)
            {
                return ListView.Cast<object>().GetEnumerator();
            }
            return Enumerable.Empty<object>().GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // The non-generic form forwards to the generic one, so both see the same items.
            return GetEnumerator();
        }
    }
}
