/*
 * Provides WPF command classes that run typed actions, manage edit transactions and apply text
 * styles. CommandBase checks and casts the untyped ICommand parameter, can clone it, and forwards
 * to ExecuteOverride, while holding CanExecuteChanged subscribers only by weak reference.
 * TransactionCommand and its subclasses keep the object being edited in CurrentObject, with
 * ActionCommand settling a transaction by committing or reverting and optionally ending it through
 * RevertState. EditingCommand swaps a host's CurrentState to an edit state on execute and restores
 * it on RevertState, so each execute must be balanced by a RevertState. The remaining classes are
 * delegate-driven, asynchronous, style, filter and copy commands plus shorthand generic aliases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XAMLUtilities.Commands.Interfaces;
using System.Windows.Input;
using XAMLUtilities.NotificationProperties;
using System.ComponentModel;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.WeakReferenceUtilities;
using System.Collections;
using XAMLUtilities.UIHelpers;
using XAMLUtilities.ViewModel;
using XAMLUtilities.Attributes;
using XAMLUtilities.Editing.Interfaces;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.Editing;
using XAMLUtilities.State.Interfaces;
using XAMLUtilities.ViewModel.Interfaces;
using System.Windows;
using System.Reflection;
using System.Windows.Documents;
using System.Windows.Controls;
using XAMLUtilities.ResourceKeys;

namespace XAMLUtilities.Commands
{
    /// <summary>
    /// Base for every command here; ICommand members are implemented explicitly and route through
    /// the protected typed overrides.
    /// </summary>
    public abstract class CommandBase<TParameterType, TOwnerType> : BaseOwnedObject<TOwnerType>, INamedCommand where TOwnerType : class
    {
        /// <summary>
        /// Subscribers are kept as weak references so a command does not keep its listeners alive;
        /// dead entries are pruned on add, remove and fire.
        /// </summary>
        private List<XAMLUtilities.WeakReferenceUtilities.WeakReference<EventHandler>> canExecuteChanged = new List<XAMLUtilities.WeakReferenceUtilities.WeakReference<EventHandler>>();

        protected abstract void ExecuteOverride(TParameterType parameter);

        bool ICommand.CanExecute(object parameter)
        {
            // A parameter of the wrong type gives false without calling the override; with
            // TParameterType string, passing 5 returns false, while null always reaches
            // CanExecuteOverride.
            return (parameter == null || parameter is TParameterType) && CanExecuteOverride((TParameterType)parameter);
        }

        /// <summary>
        /// Default allows execution; subclasses narrow it.
        /// </summary>
        protected virtual bool CanExecuteOverride(TParameterType parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                canExecuteChanged.RemoveAll(w => !w.IsAlive);
                canExecuteChanged.Add(new XAMLUtilities.WeakReferenceUtilities.WeakReference<EventHandler>(value));
            }
            remove
            {
                canExecuteChanged.RemoveAll(w => !w.IsAlive);
                // Removal only matches if the wrapper type treats two wrappers of the same handler
                // as equal, since a new wrapper is built here.
                canExecuteChanged.Remove(new XAMLUtilities.WeakReferenceUtilities.WeakReference<EventHandler>(value));
            }
        }

        /// <summary>
        /// Call whenever a condition behind CanExecuteOverride changes so bound controls requery.
        /// </summary>
        public void FireCanExecuteChanged()
        {
            if (canExecuteChanged.Count > 0)
            {
                // Collected listeners are dropped before the loop so only live targets are
                // invoked.
                canExecuteChanged.RemoveAll(w => !w.IsAlive);
                foreach (var handler in canExecuteChanged)
                {
                    handler.Target(this, EventArgs.Empty);
                }
            }
        }

        void ICommand.Execute(object parameter)
        {
            // When set, the override gets the result of ListHelpers.Clone instead of the caller's
            // object, so changes made by the command stay off the original.
            if (CloneParameter)
            {
                parameter = XAMLUtilities.GeneralHelpers.ListHelpers.Clone(parameter, null);
            }
            ExecuteOverride((TParameterType)parameter);
        }

        private string name;
        public string Name
        {
            get { return name; }
            set { this.UpdatePropertyValue("Name", ref name, value); }
        }

        private object icon;
        public object Icon
        {
            get { return icon; }
            set { this.UpdatePropertyValue("Icon", ref icon, value); }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set { this.UpdatePropertyValue("Description", ref description, value); }
        }

        /// <summary>
        /// Raises CanExecuteChanged so that state tied to running is re-evaluated by bound
        /// controls.
        /// </summary>
        protected void OnIsRunningChanged()
        {
            FireCanExecuteChanged();
        }

        /// <summary>
        /// Descriptor shared by all instances; the getter and setter of CloneParameter go through
        /// it rather than the backing field directly.
        /// </summary>
        public static PropertyUpdatePropertyData CloneParameterProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(CommandBase), "CloneParameter");
        private bool _CloneParameter;
        public bool CloneParameter
        {
            get { return CloneParameterProperty.GetPropertyValue(this, ref _CloneParameter); }
            set { CloneParameterProperty.UpdatePropertyValue(this, ref _CloneParameter, value); }
        }

    }

    /// <summary>
    /// Adds a transaction around a single object: CurrentObject holds it, CommitChanges or
    /// RevertChanges settle edits, and RevertState ends the transaction.
    /// </summary>
    public abstract class TransactionCommand<TParameterType, TOwnerType> : CommandBase<TParameterType, TOwnerType>, ITransactionCommand
        where TParameterType : class
        where TOwnerType : class
    {
        private TParameterType currentObject;
        public TParameterType CurrentObject
        {
            get { return currentObject; }
            set { this.UpdatePropertyValue("CurrentObject", ref currentObject, value); }
        }

        public static PropertyUpdatePropertyData ActionCommandProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(TransactionCommand<TParameterType, TOwnerType>), "ActionCommand");
        private INamedCommand _ActionCommand;
        
        /// <summary>
        /// Marked lazy and owned; its value is read and written through ActionCommandProperty.
        /// </summary>
        [Lazy]
        [OwnedObject]
        public INamedCommand ActionCommand
        {
            get { return ActionCommandProperty.GetPropertyValue(this, ref _ActionCommand); }
            set { ActionCommandProperty.UpdatePropertyValue(this, ref _ActionCommand, value); }
        }

        /// <summary>
        /// Builds the command a view uses to finish a transaction. With Save false and
        /// EndTransaction true, RevertChanges runs first and then RevertState clears CurrentObject;
        /// with EndTransaction false the object stays current for more edits.
        /// </summary>
        protected INamedCommand CreateActionCommand()
        {
            DelegateCommand<TransactionParameter> command = new DelegateCommand<TransactionParameter>()
            {
                Execute = (p) =>
                    {
                        if (p.Save)
                        {
                            CommitChanges();
                        }
                        else
                        {
                            RevertChanges();
                        }
                        if (p.EndTransaction)
                        {
                            RevertState();
                        }
                    }
            };
            return command;
        }

        private bool createCopy;

        /// <summary>
        /// Only objects implementing IRootEditableViewModel are reverted; other values are left as
        /// they are.
        /// </summary>
        public virtual void RevertChanges()
        {
            var editable = CurrentObject as IRootEditableViewModel;
            if (editable != null)
            {
                editable.RevertChanges();
            }
        }

        /// <summary>
        /// After committing the editable object, the owning IApplicationViewModel found through the
        /// ownership chain is told to save.
        /// </summary>
        public virtual void CommitChanges()
        {
            var editable = CurrentObject as IRootEditableViewModel;
            if (editable != null)
            {
                editable.CommitChanges();
            }
            OwnershipHelpers.GetOwner<IApplicationViewModel>(this).Save();
        }

        /// <summary>
        /// Clearing CurrentObject marks the transaction as ended.
        /// </summary>
        public virtual void RevertState()
        {
            CurrentObject = null;
        }

        public bool CreateCopy
        {
            get { return createCopy; }
            set { this.UpdatePropertyValue("CreateCopy", ref createCopy, value); }
        }
    }

    /// <summary>
    /// Lets callers plug behaviour in through delegates instead of subclassing.
    /// </summary>
    public class DelegateTransactionCommand<TParameterType, TOwnerType> : TransactionCommand<TParameterType, TOwnerType> 
        where TParameterType : class
        where TOwnerType : class
    {
        public Action<TParameterType> Execute { get; set; }
        public Action OnRevertState { get; set; }
        public Action OnRevertChanges { get; set; }
        public Action OnCommitChanges { get; set; }

        public override void RevertState()
        {
            // Base logic runs before the callback, so by the time OnRevertState runs CurrentObject
            // is already null.
            base.RevertState();
            if (OnRevertState != null)
            {
                OnRevertState();
            }
        }

        public override void RevertChanges()
        {
            // The editable object is reverted before OnRevertChanges runs.
            base.RevertChanges();
            if (OnRevertChanges != null)
            {
                OnRevertChanges();
            }
        }

        public override void CommitChanges()
        {
            // Commit and application save happen before OnCommitChanges runs.
            base.CommitChanges();
            if (OnCommitChanges != null)
            {
                OnCommitChanges();
            }
        }

        protected override void ExecuteOverride(TParameterType parameter)
        {
            // A missing Execute delegate makes executing a no-op.
            if (Execute != null)
            {
                Execute(parameter);
            }
        }
    }

   

    /// <summary>
    /// Puts a wrapper view model into an edit state on an edit host and restores the host's
    /// previous state when the transaction ends.
    /// </summary>
    public abstract class EditingCommand : DelegateTransactionCommand<IWrapperViewModel, IOwnedObject>
    {
        /// <summary>
        /// The host's state captured at execute time; RevertState writes it back.
        /// </summary>
        private object previousState;
        public object PreviousState
        {
            get { return previousState; }
            set { this.UpdatePropertyValue("PreviousState", ref previousState, value); }
        }

        /// <summary>
        /// Host whose CurrentState was replaced on execute; cleared by RevertState so a second
        /// revert does not restore again.
        /// </summary>
        private IHaveState editHost;

        public IHaveState EditHost
        {
            get { return editHost; }
            set { this.UpdatePropertyValue("EditHost", ref editHost, value); }
        }

        /// <summary>
        /// Undoes ExecuteOverride in reverse: clears what is being edited, restores the host's
        /// state, unregisters the owning IState from StatesToClose and finally clears
        /// CurrentObject.
        /// </summary>
        public override void RevertState()
        {
            var rootEdit = CurrentObject as IRootEditableViewModel;
            if (rootEdit != null)
            {
                // When the root edits a separate object, that object's own ThingToEdit is cleared
                // before the root link is dropped.
                if (rootEdit.ThingToEdit != rootEdit)
                {
                    rootEdit.ThingToEdit.ThingToEdit = null;
                }
                rootEdit.ThingToEdit = null;
                rootEdit.ClearEditableComponents();
            }
            if (EditHost != null)
            {
                EditHost.CurrentState = PreviousState;
            }
            EditHost = null;
            var applicationState = OwnershipHelpers.GetOwner<IApplicationState>(this);
            if (applicationState != null)
            {
                // Matches the Add done in EnterEditState, so the owning state is no longer listed
                // for closing.
                applicationState.StatesToClose.Remove(OwnershipHelpers.GetOwner<IState>(this));
            }
            base.RevertState();
        }

        /// <summary>
        /// Finds the host the same way ExecuteOverride does and returns true when its current state
        /// is an IEditState whose wrapped Model equals the parameter's Model, so executing twice on
        /// the same model does not stack a second edit state.
        /// </summary>
        protected bool AlreadyInEditMode(IWrapperViewModel parameter)
        {
            IRootEditableViewModel rootEditable = parameter as IRootEditableViewModel;

            IHaveState host = EditHost;

            if (rootEditable == null)
            {
                // A plain wrapper is edited on the nearest IHaveState owner of this command's
                // owner; a root editable supplies its own host.
                host = OwnershipHelpers.GetOwner<IHaveState>(Owner);
            }
            else
            {
                host = rootEditable.GetEditHost();
            }
            if (host != null)
            {
                var targetState = host.CurrentState as IOwnedObject;
                if (host != null && host.CurrentState is IEditState && targetState != null && ((IWrapperViewModel)targetState).Model == parameter.Model)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Registers the owning IState with the application state's StatesToClose; RevertState
        /// removes it again.
        /// </summary>
        protected virtual void EnterEditState(IWrapperViewModel parameter)
        {
            var appState = OwnershipHelpers.GetOwner<IApplicationState>(this);
            if (appState != null)
            {
                appState.StatesToClose.Add(OwnershipHelpers.GetOwner<IState>(this));
            }
        }

        /// <summary>
        /// Order matters: EnterEditState runs first, then the host's current state is saved into
        /// PreviousState before being replaced, and only then does the Execute delegate run.
        /// </summary>
        protected override void ExecuteOverride(IWrapperViewModel parameter)
        {
            if (AlreadyInEditMode(parameter))
            {
                // Already editing this model, so nothing is changed and no state is saved.
                return;
            }
            EnterEditState(parameter);
            var rootEdit = parameter as IRootEditableViewModel;
            object currentState;
            if (rootEdit != null)
            {
                // A root editable supplies its own edit state object; otherwise the wrapper itself
                // becomes the host's state.
                currentState = rootEdit.GetEditState(this);
                EditHost = rootEdit.GetEditHost();
            }
            else
            {
                currentState = parameter;
                EditHost = OwnershipHelpers.GetOwner<IHaveState>(Owner);
            }
            CurrentObject = parameter;
            if (editHost != null)
            {
                PreviousState = editHost.CurrentState;
                EditHost.CurrentState = currentState;
            }
            base.ExecuteOverride(parameter);
        }
    }

    /// <summary>
    /// Adds a new item to List and edits it; if the edit is reverted before any commit, the item is
    /// removed again.
    /// </summary>
    public class AddCommand : EditingCommand
    {
        public AddCommand()
        {
            Description = "Create New";
            Icon = new IconView(AddIconKey);
        }

        /// <summary>
        /// This constructor only sets List.
        /// </summary>
        public AddCommand(IList list)
        {
            List = list;
        }


        private IList list;
        public IList List
        {
            get { return list; }
            set { this.UpdatePropertyValue("List", ref list, value); }
        }
        /// <summary>
        /// The parameter is only an input to ListHelpers.CreateNewObject; editing continues on the
        /// newly created object.
        /// </summary>
        protected override void ExecuteOverride(IWrapperViewModel parameter)
        {
            var list = List;
            var newObject = ListHelpers.CreateNewObject(list, parameter) as IWrapperViewModel;
            
            // A created wrapper without a model aborts the add before anything is put into List or
            // any state is changed.
            if (newObject != null && newObject.Model == null)
            {
                return;
            }
            base.ExecuteOverride(newObject);
        }

        /// <summary>
        /// Tracks whether CommitChanges ran since the item was added; reset in EnterEditState.
        /// </summary>
        private bool committed = false;
        public bool Committed
        {
            get { return committed; }
            set { this.UpdatePropertyValue("Committed", ref committed, value); }
        }

        /// <summary>
        /// The two keys share the owning type and differ only in their id, so they resolve to
        /// separate resources.
        /// </summary>
        public static ResourceKey AddIconKey = new ComponentResourceKey(typeof(AddCommand), 0);
        public static ResourceKey NewIconKey = new ComponentResourceKey(typeof(AddCommand), 1);

        public override void CommitChanges()
        {
            Committed = true;
            base.CommitChanges();
        }

        /// <summary>
        /// Example: add, revert with no commit, and the new item leaves List; add, commit, then
        /// revert and it stays.
        /// </summary>
        public override void RevertChanges()
        {
            if (!Committed)
            {
                this.List.Remove(CurrentObject);
            }
            base.RevertChanges();
        }

        /// <summary>
        /// The new object is put into List before base registration, so it is visible in the list
        /// while being edited.
        /// </summary>
        protected override void EnterEditState(XAMLUtilities.ViewModel.Interfaces.IWrapperViewModel parameter)
        {
            Committed = false;
            this.List.Add(parameter);
            base.EnterEditState(parameter);
        }
    }

    /// <summary>
    /// Fixes the owner type to object for commands that do not need a typed owner.
    /// </summary>
    public abstract class CommandBase<TParameterType> : CommandBase<TParameterType, object>
    {
    }

    /// <summary>
    /// Applies a named Style to the selected text of a rich text box by setting an inherited
    /// attached key; the property-changed handler turns the key into local values.
    /// </summary>
    public class ApplyStyleCommand : CommandBase<RichTextEditField>
    {
        /// <summary>
        /// Registered with Inherits so text elements below the one carrying the key see the same
        /// value.
        /// </summary>
        public static readonly DependencyProperty AppliedStyleKeyProperty =
            DependencyProperty.RegisterAttached("AppliedStyleKey", typeof(string), typeof(TextElement),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, AppliedStyleKeyChanged));

        public static string GetAppliedStyleKey(DependencyObject obj)
        {
            return (string)obj.GetValue(AppliedStyleKeyProperty);
        }

        public static void SetAppliedStyleKey(DependencyObject obj, string value)
        {
            obj.SetValue(AppliedStyleKeyProperty, value);
        }

        /// <summary>
        /// When the key changes, every property set by the old style is cleared, then the new
        /// style's setters are applied as local values.
        /// </summary>
        private static void AppliedStyleKeyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var element = sender as FrameworkContentElement;
            if (element == null)
            {
                return;
            }
            if (e.OldValue != null)
            {
                // Keys are looked up as resources from the element, so a key not found in scope
                // makes FindResource throw.
                var oldStyle = element.FindResource(e.OldValue) as Style;
                foreach (var setter in GetSetters(oldStyle))
                {
                    element.ClearValue(setter.Property);
                }
            }
            if (e.NewValue != null)
            {
                var newStyle = element.FindResource(e.NewValue) as Style;
                foreach (var setter in GetSetters(newStyle))
                {
                    element.SetValue(setter.Property, setter.Value);
                }
            }
        }

        /// <summary>
        /// The list built from BasedOn is reversed, so if it starts at the derived style, base
        /// setters are applied first and derived setters overwrite them; non-Setter entries such as
        /// event setters are skipped.
        /// </summary>
        private static IEnumerable<Setter> GetSetters(Style style)
        {
            return Enumerable.Reverse(style.ToList(s => s.BasedOn)).SelectMany(s => s.Setters).OfType<Setter>();
        }




        public static PropertyUpdatePropertyData StyleKeyProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ApplyStyleCommand), "StyleKey");
        private string _StyleKey;
        public string StyleKey
        {
            get { return StyleKeyProperty.GetPropertyValue(this, ref _StyleKey); }
            set { StyleKeyProperty.UpdatePropertyValue(this, ref _StyleKey, value); }
        }

        /// <summary>
        /// TextRange.ApplyPropertyValue only accepts properties the internal text schema lists as
        /// inline formatting properties; overwriting slot 0 of that list with
        /// AppliedStyleKeyProperty lets the selection accept it, displacing whatever property held
        /// that slot.
        /// </summary>
        static ApplyStyleCommand()
        {
            Type textSchemaType = typeof(TextRange).Assembly.GetType("System.Windows.Documents.TextSchema");
            FieldInfo inlinePropertiesFieldInfo = textSchemaType.GetField("_inlineProperties", BindingFlags.NonPublic | BindingFlags.Static);
            object[] inlineProperties = inlinePropertiesFieldInfo.GetValue(null) as object[];
            inlineProperties[0] = AppliedStyleKeyProperty;
        }

        /// <summary>
        /// Works on the text box held by the parameter's HostingTextBox reference; focus is
        /// returned to it even when the selection is empty.
        /// </summary>
        protected override void ExecuteOverride(RichTextEditField parameter)
        {
            var textBox = parameter.HostingTextBox.Target;
            if (!textBox.Selection.IsEmpty)
            {
                textBox.Selection.ApplyPropertyValue(AppliedStyleKeyProperty, StyleKey);
                // The field refreshed is the text box's DataContext, which need not be the
                // parameter itself.
                var richTextEditField = textBox.DataContext as RichTextEditField;
                richTextEditField.UpdateValue();
            }
            textBox.Focus();
        }
    }

    /// <summary>
    /// Command driven by optional Execute and CanExecute delegates.
    /// </summary>
    public class DelegateCommand<TParameterType> : CommandBase<TParameterType>
    {
        private Predicate<TParameterType> canExecute;
        public Predicate<TParameterType> CanExecute
        {
            get { return canExecute; }
            set { this.UpdatePropertyValue("CanExecute", ref canExecute, value); }
        }

        private Action<TParameterType> execute;
        public Action<TParameterType> Execute
        {
            get { return execute; }
            set { this.UpdatePropertyValue("Execute", ref execute, value); }
        }

        /// <summary>
        /// A CanExecute predicate decides when present; without one the command is only executable
        /// once Execute is set.
        /// </summary>
        protected override bool CanExecuteOverride(TParameterType parameter)
        {
            if (CanExecute != null)
            {
                return CanExecute(parameter);
            }
            return Execute != null;
        }

        protected override void ExecuteOverride(TParameterType parameter)
        {
            if (Execute != null)
            {
                Execute(parameter);
            }
        }
    }

    /// <summary>
    /// Runs ExecuteAsync off the calling thread, then runs Execute back on the calling thread's
    /// dispatcher, blocking re-execution meanwhile.
    /// </summary>
    public class AsyncDelegateCommand<TParameterType> : DelegateCommand<TParameterType>
    {
        public static PropertyUpdatePropertyData IsRunningProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(AsyncDelegateCommand<TParameterType>), "IsRunning");
        private bool _IsRunning;
        [CallOnChangedMethod]
        public bool IsRunning
        {
            get { return IsRunningProperty.GetPropertyValue(this, ref _IsRunning); }
            set { IsRunningProperty.UpdatePropertyValue(this, ref _IsRunning, value); }
        }

        /// <summary>
        /// Raises CanExecuteChanged so controls disable while running and re-enable afterwards.
        /// </summary>
        protected void OnIsRunningChanged()
        {
            FireCanExecuteChanged();
        }

        protected override bool CanExecuteOverride(TParameterType parameter)
        {
            // While a run is in progress the command reports false regardless of the delegates.
            if (IsRunning)
            {
                return false;
            }
            return base.CanExecuteOverride(parameter);
        }

        public static PropertyUpdatePropertyData ExecuteAsyncProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(AsyncDelegateCommand<TParameterType>), "ExecuteAsync");
        private Action<TParameterType> _ExecuteAsync;
        public Action<TParameterType> ExecuteAsync
        {
            get { return ExecuteAsyncProperty.GetPropertyValue(this, ref _ExecuteAsync); }
            set { ExecuteAsyncProperty.UpdatePropertyValue(this, ref _ExecuteAsync, value); }
        }

        /// <summary>
        /// Without ExecuteAsync nothing runs, not even Execute.
        /// </summary>
        protected override void ExecuteOverride(TParameterType parameter)
        {
            if (ExecuteAsync != null)
            {
                this.IsRunning = true;
                // Captured on the calling thread, normally the UI thread, so completion work is
                // marshalled back to it.
                var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

                AsyncCallback del = ar=>
                    dispatcher.BeginInvoke(new Action(() =>
                    {
                        // EndInvoke rethrows any exception from ExecuteAsync here, on the
                        // dispatcher thread. In that case Execute does not run, but IsRunning
                        // is still reset.
                        try
                        {
                            ExecuteAsync.EndInvoke(ar);
                            base.ExecuteOverride(parameter);
                        }
                        finally
                        {
                            this.IsRunning = false;
                        }
                    }));

                // The delegate's asynchronous invoke runs ExecuteAsync on a worker thread; the
                // callback only posts work to the captured dispatcher.
                ExecuteAsync.BeginInvoke(parameter, del, null);
            }
        }
    }

    /// <summary>
    /// Non-generic form taking an object parameter.
    /// </summary>
    public class AsyncDelegateCommand : AsyncDelegateCommand<object>
    {

    }

    /// <summary>
    /// Clears the filter passed as the parameter.
    /// </summary>
    public class ClearFilterCommand : CommandBase<IFilter>
    {
        public ClearFilterCommand()
        {
            this.Icon = new IconView(StandardIconKeys.ResetIconKey);
            this.Description = "Clear Filter";
        }
        protected override void ExecuteOverride(IFilter parameter)
        {
            parameter.Clear();
        }
    }

    /// <summary>
    /// Fixes both parameter and owner type to object.
    /// </summary>
    public abstract class CommandBase : CommandBase<object>
    {
    }

    /// <summary>
    /// Prepares clipboard-style export of the parameter using the configured formats and width.
    /// </summary>
    public class CopyCommand : CommandBase
    {
        public static PropertyUpdatePropertyData FormatsProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(CopyCommand), "Formats");
        private ObservableList<string> _Formats;

        /// <summary>
        /// Lazy, so the format list is read and written through FormatsProperty rather than created
        /// in a constructor.
        /// </summary>
        [Lazy]
        public ObservableList<string> Formats
        {
            get {return FormatsProperty.GetPropertyValue(this, ref _Formats); }
            set { FormatsProperty.UpdatePropertyValue(this, ref _Formats, value); }
        }

        public static PropertyUpdatePropertyData WidthProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(CopyCommand), "Width");
        private double _Width;
        public double Width
        {
            get { return WidthProperty.GetPropertyValue(this, ref _Width); }
            set { WidthProperty.UpdatePropertyValue(this, ref _Width, value); }
        }


        /// <summary>
        /// Width and Formats are passed through unchanged to ObjectExport.PrepareDataObject.
        /// </summary>
        protected override void ExecuteOverride(object parameter)
        {
            ObjectExport.PrepareDataObject(parameter, Width, Formats);
        }
    }

    /// <summary>
    /// Non-generic delegate command taking an object parameter.
    /// </summary>
    public class DelegateCommand : DelegateCommand<object>
    {

    }

    /// <summary>
    /// Delegate transaction command whose owner type is fixed to object.
    /// </summary>
    public class DelegateTransactionCommand<TParameterType> : DelegateTransactionCommand<TParameterType, object>
        where TParameterType : class
    {

    }
}
