/*
 * Gives a view model an owner taken from the WPF visual tree above a given element.
 * AssignOwnership walks up the parents of View to the first DataContext that is an IViewModel
 * other than the view model itself. If the walk ends without one, it subscribes to Loaded on the
 * topmost ancestor reached and tries again when that element loads.
 */
using System.Windows;
using System.Windows.Media;

using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.ViewModel
{
	public class DependencyObjectViewModelOwnershipContext : IViewModelOwnershipContext
	{
		public DependencyObject View { get; set; }

		public void AssignOwnership(IOwnedObject viewModel)
		{
			DependencyObject lastParent = null;
			RoutedEventHandler handler = null;
			// The handler refers to itself so that it can detach from the previous ancestor and
			// attach to the new one on each retry.
			handler = (a , b) =>
						{
							if (lastParent != null)
							{
								((IInputElement)lastParent).RemoveHandler(FrameworkElement.LoadedEvent , handler);
							}

							// Null means an owner was assigned or View has no parent, and no
							// further retries are scheduled.
							lastParent = AssignOwnership(View , viewModel);
							if (lastParent != null)
							{
								((IInputElement)lastParent).AddHandler(FrameworkElement.LoadedEvent , handler);
							}
						};

			// The first attempt runs at once; a null event argument is fine because the handler
			// ignores it.
			handler(View , null);
		}

		/// <summary>
		/// Returns null once an owner is assigned; otherwise returns the topmost ancestor reached.
		/// If view has no parent at all, it returns null.
		/// </summary>
		private static DependencyObject AssignOwnership(DependencyObject view , IOwnedObject owned)
		{
			var parent = VisualTreeHelper.GetParent(view);
			
			// Walk up the tree until a view model owner is found
			// or until there is no parent in the tree.
			DependencyObject lastParent = parent;
			while (parent != null)
			{
				var context = parent.GetValue(FrameworkElement.DataContextProperty);
				// The view model's own DataContext is skipped so it never becomes its own owner.
				if (context != owned && context is IViewModel)
				{
					owned.Owner = context;
					return null;
				}

				lastParent = parent;

				parent = VisualTreeHelper.GetParent(parent);
			}

			return lastParent;
		}

		public static DependencyObjectViewModelOwnershipContext Get(DependencyObject obj)
		{
			return new DependencyObjectViewModelOwnershipContext {View = obj};
		}

		public IViewModelFactory GetFactory()
		{
			return ViewModel.GetFactory(View);
		}
	}
}
