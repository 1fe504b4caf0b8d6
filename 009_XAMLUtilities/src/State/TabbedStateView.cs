/*
 * Hosts switchable states shown as tabs, wrapping the current state in an IWrapperViewModel whose
 * default is a new DefaultView. States holds the tab objects, and ChangeStateCommands is built
 * from it on first read, one command view per state. When the current state changes, it is pushed
 * into the wrapper's Model before the base handling runs.
 */
namespace XAMLUtilities.State
{
    using XAMLUtilities.Attributes;
    using XAMLUtilities.NotificationProperties;
    using XAMLUtilities.ViewModel;

    /// <summary>
    /// Class TabbedStateView.
    /// </summary>
    public class TabbedStateView : BaseHaveState<XAMLUtilities.ViewModel.Interfaces.IWrapperViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TabbedStateView"/> class.
        /// </summary>
        public TabbedStateView()
        {            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TabbedStateView"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        public TabbedStateView(XAMLUtilities.ViewModel.Interfaces.IWrapperViewModel model)
            : base(model)
        {
        }

        /// <summary>
        /// Creates the model.
        /// </summary>
        /// <returns>IWrapperViewModel.</returns>
        public override XAMLUtilities.ViewModel.Interfaces.IWrapperViewModel CreateModel()
        {
            return new DefaultView();
        }

        private ObservableList<object> states;

        /// <summary>
        /// Gets or sets the states.
        /// </summary>
        /// <value>The states.</value>
        [OwnedList(Weak = true)]
        public ObservableList<object> States
        {
            // Created on first read and assigned through the setter, so the new list goes through
            // UpdatePropertyValue like any other assignment.
            get { return states ?? (States = new ObservableList<object>()); }
            set { this.UpdatePropertyValue("States", ref states, value); }
        }

        protected override void OnCurrentStateChanged()
        {
            // The wrapper model shows the current state, so it is updated before the base change
            // handling runs.
            Model.Model = CurrentState;
            base.OnCurrentStateChanged();
        }

        private ObservableList<CommandView> changeStateCommands;

        public ObservableList<CommandView> ChangeStateCommands
        {
            get
            {
                // Built on first read from States; the second function maps a command back to its
                // Parameter as an INamedObject, which is null when the Parameter is not one.
                return this.changeStateCommands ?? 
                    (this.ChangeStateCommands = States.Transform(
                    obj =>
                        {
                            CommandView commandView;
                            // Objects that implement IState supply their own ChangeState command
                            // view; any other object gets a new one bound to ChangeStateCommand,
                            // with the object as parameter and owner.
                            var state = obj as Interfaces.IState;
                            if (state != null)
                            {
                                commandView = state.ChangeState;
                            }
                            else
                            {
                                // Objects without IHasIcon get a null icon.
                                object icon = obj is XAMLUtilities.ViewModel.Interfaces.IHasIcon ? (obj as XAMLUtilities.ViewModel.Interfaces.IHasIcon).Icon : null;

                                commandView = new CommandView(ChangeStateCommand)
                                {
                                    Icon = icon,
                                    Parameter = obj,
                                    Name = GeneralHelpers.GeneralHelpers.GetName(obj),
                                    Description = GeneralHelpers.GeneralHelpers.GetDescription(obj),
                                    ViewID = "ChangeState",
                                    Owner = obj,
                                };

                            }

                            // This runs for both branches, so it replaces the "ChangeState" ViewID
                            // and also changes the command view an IState object exposes.
                            commandView.ViewID = "TabButton";
                            return commandView;
                        }, 
                        command => command.Parameter as XAMLUtilities.ViewModel.Interfaces.INamedObject));
            }

            set
            {
                this.UpdatePropertyValue("ChangeStateCommands", ref this.changeStateCommands, value);
            }
        }
    }
}
