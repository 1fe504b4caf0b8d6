/*
 * Wraps an ICommand as a menu item whose Text, Description and CanExecute follow the command. The
 * static constructor ties those three properties to Model. When CanExecute is not set, it is
 * filled in from Model.CanExecute(Parameter). The model's CanExecuteChanged event invalidates
 * CanExecute, and the handler is moved when Model changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DataBinding
{
	/// <summary>
	/// Used to encapsulate a ICommand to provide the necessary items to display it in a menu.
	/// </summary>
	public class CommandView : ViewModelBase<ICommand>
	{
		#region Constructors

		static CommandView()
		{
			// Registered once per type in the static constructor, so instances never register it
			// again.
			PropertyUpdateData.AddPropertyStores(typeof(CommandView), "Model", new PropertyStorageAttribute[]
				{
					new DependentPropertyAttribute("Text"),
					new DependentPropertyAttribute("CanExecute"),
					new DependentPropertyAttribute("Description"),
				});
		}

		public CommandView()
		{
		}

		public CommandView(ICommand model) : base(model)
		{
		}

		#endregion

		protected override void AttachToModel()
		{
			base.AttachToModel();
			// Pairs with the unsubscribe in DetachFromModel; without it a replaced command would
			// keep invalidating this view.
			Model.CanExecuteChanged += Model_CanExecuteChanged;
		}

		protected override void DetachFromModel(ICommand oldValue)
		{
			base.DetachFromModel(oldValue);
			oldValue.CanExecuteChanged -= Model_CanExecuteChanged;
		}

		void Model_CanExecuteChanged(object sender, EventArgs e)
		{
			// InvalidateProperty notifies the stores and raises PropertyChanged for CanExecute,
			// even though no field changed here.
			InvalidateProperty("CanExecute");
		}

		#region Private Fields

		object text;
		object description;
		object parameter;
		bool canExecute;

		#endregion

		#region Public Properties

		public object Text
		{
			get
			{
				// An explicitly set text wins. Without one, a RoutedCommand supplies its Name, and
				// any other command gives null.
				if (text == null)
				{
					var routed = Model as RoutedCommand;
					if (routed != null)
						return routed.Name;
				}

				return text;
			}
			set { UpdatePropertyValue<CommandView, object>("Text", ref text, value); }
		}

		public object Description
		{
			get
			{
				// Same fallback as Text, but only a RoutedUICommand qualifies, and its Text
				// becomes the description.
				if (description == null)
				{
					var routed = Model as RoutedUICommand;
					if (routed != null)
						return routed.Text;
				}

				return description;
			}
			set { UpdatePropertyValue<CommandView, object>("Description", ref description, value); }
		}

		[DependentProperty("CanExecute")]
		public object Parameter
		{
			get { return parameter; }
			set { UpdatePropertyValue<CommandView, object>("Parameter", ref parameter, value); }
		}

		[CallUpdateMethod]
		public bool CanExecute
		{
			get
			{
				return canExecute;
			}
			set { UpdatePropertyValue<CommandView, bool>("CanExecute", ref canExecute, value); }
		}

		#endregion

		#region UpdateCanExecute

		private void UpdateCanExecute()
		{
			// With no model, CanExecute keeps whatever value it last had.
			if (Model != null)
				CanExecute = Model.CanExecute(Parameter);
		}

		#endregion
	}
}
