/*
 * Presents an ICommand to the UI and adds display and state data to it. Name, Description and Icon
 * return values set on this view first; when unset, they fall back to the wrapped command's own
 * values. Through registrations in the static constructor, a model change also reports those three
 * properties as changed. The view also carries a command parameter, either fixed or read through a
 * delegate. It further holds visibility, default and cancel flags, a checked state, a command
 * target and child command views.
 */
using System;
using System.Windows;
using System.Windows.Input;

using XAMLUtilities.Attributes;
using XAMLUtilities.Commands.Interfaces;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.ViewModel
{
    public class CommandView : ViewModelBase<ICommand> , INamedObject , IHasIcon
    {
        #region Construction

        static CommandView()
        {
            IsCheckedProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(CommandView) , "IsChecked");
            CommandTargetProperty = PropertyUpdateData.GetPropertyUpdateData(typeof (CommandView) , "CommandTarget");
            SubCommandsProperty = PropertyUpdateData.GetPropertyUpdateData(typeof (CommandView) , "SubCommands");

            // Name, Description and Icon are computed from the model, so a model change must
            // re-notify them.
            ModelProperty.AddPropertyStores(typeof(CommandView), new DependentPropertyAttribute("Name") , 
                                            new DependentPropertyAttribute("Description") , new DependentPropertyAttribute("Icon"));
        }

        public CommandView()
        {
        }

        public CommandView(ICommand model) : base(model)
        {
        }

        #endregion

        #region INamedObject Implementation

        private string name;
        /// <summary>
        /// Lookup order is the local value, then the model as INamedObject, then as RoutedCommand.
        /// </summary>
        public string Name
        {
            get
            {
                if (name == null)
                {
                    var namedObject = Model as INamedObject;
                    if (namedObject != null)
                    {
                        return namedObject.Name;
                    }
                    
                    var routed = Model as RoutedCommand;
	                if (routed != null)
	                {
		                return routed.Name;
	                }
                }

                // An empty string set locally blocks the fallback and is returned as null. For
                // example, Name = "" skips both model checks and yields null.
                return name == string.Empty ? null : name;
            }

            set { this.UpdatePropertyValue(ref name, value); }
        }

        #endregion

        #region IHasIcon Implementation

        private object icon;
        /// <summary>
        /// A locally set icon wins; otherwise an IHasIcon model supplies it.
        /// </summary>
        public object Icon
        {
            get
            {
                if (icon == null)
                {
                    var hasIcon = Model as IHasIcon;
                    if (hasIcon != null)
                    {
                        return hasIcon.Icon;
                    }
                }

                return icon;
            }

            set { this.UpdatePropertyValue(ref icon, value); }
        }

        #endregion

        #region Properties

        private object description;
        public object Description
		{
			get
			{
                // RoutedUICommand.Text is checked before INamedCommand, so a model that is both
                // reports its Text.
                if (description == null)
                {
                    var interx = Model as RoutedUICommand;
                    if (interx != null)
                    {
                        return interx.Text;
                    }

                    var namedCommand = Model as INamedCommand;
                    if (namedCommand != null)
                    {
                        return namedCommand.Description;
                    }
                }

                return description;
			}
			set { this.UpdatePropertyValue(ref description, value); }
		}

		private bool useDefaultParameter;
		public bool UseDefaultParameter
		{
			get
			{
				// True only when the flag is set and Parameter resolves to null, including a
				// getter result. With the flag set and ParameterGetter returning 5, this is false.
				return useDefaultParameter && Parameter == null;
			}
			set { this.UpdatePropertyValue(ref useDefaultParameter , value); }
		}

		private bool useOwnerStateParameter;
		public bool UseOwnerStateParameter
		{
			get
			{
				return useOwnerStateParameter;
			}
			set { this.UpdatePropertyValue(ref useOwnerStateParameter , value); }
		}

        private object parameter;
		/// <summary>
		/// Changing Parameter also re-notifies UseDefaultParameter, whose value depends on it.
		/// </summary>
		[DependentProperty("UseDefaultParameter")]
        public object Parameter
        {
            get
            {
                // If the parameter is set then there is nothing to do here.
                if (parameter == null && ParameterGetter != null)
                {
                    // The getter runs on every read and its result is not stored; an explicitly
                    // set parameter takes precedence.
                    return ParameterGetter();
                }

                return parameter;
            }
            set { this.UpdatePropertyValue(ref parameter, value); }
        }

		private Func<object> parameterGetter;
		/// <summary>
		/// Replacing the getter re-notifies Parameter, since the value it yields may change.
		/// </summary>
		[DependentProperty("Parameter")]
		public Func<object> ParameterGetter
		{
			get { return parameterGetter; }
			set { this.UpdatePropertyValue(ref parameterGetter , value); }
		}

		/// <summary>
		/// Starts as Visibility.Visible, the enum's zero value.
		/// </summary>
		private Visibility visibility;
		public Visibility Visibility
		{
			get { return visibility; }
			set { this.UpdatePropertyValue(ref visibility , value); }
		}

		private bool isDefault;
		public bool IsDefault
		{
			get { return isDefault; }
			set { this.UpdatePropertyValue(ref isDefault , value); }
		}

		private bool isCancel;
		public bool IsCancel
		{
			get { return isCancel; }
			set { this.UpdatePropertyValue(ref isCancel , value); }
		}

		public static PropertyUpdatePropertyData IsCheckedProperty;
		private bool _IsChecked;
		public bool IsChecked
		{
			get { return IsCheckedProperty.GetPropertyValue(this , ref _IsChecked); }
			set { IsCheckedProperty.UpdatePropertyValue(this, ref _IsChecked, value); }
		}

        public static PropertyUpdatePropertyData CommandTargetProperty;
        private IInputElement _CommandTarget;
        public IInputElement CommandTarget
        {
            get { return CommandTargetProperty.GetPropertyValue(this, ref _CommandTarget); }
            set { CommandTargetProperty.UpdatePropertyValue(this, ref _CommandTarget, value); }
        }

        public static PropertyUpdatePropertyData SubCommandsProperty;
        private ObservableList<CommandView> _SubCommands;
        [OwnedList]
        [Lazy]
        public ObservableList<CommandView> SubCommands
        {
            get { return SubCommandsProperty.GetPropertyValue(this, ref _SubCommands); }
            set { SubCommandsProperty.UpdatePropertyValue(this, ref _SubCommands, value); }
        }

		#endregion

	}
}
