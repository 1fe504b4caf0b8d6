/*
 * Gives a view model an owner by walking up the visual tree from a view to the nearest ancestor
 * whose DataContext is a different view model. If the walk reaches a root without finding one, the
 * context waits for that root's Loaded event and retries, so an owner is found once the view is
 * attached higher up.
 */
using System.Windows;
using System.Windows.Media;

namespace DataBinding
{
    public class DependencyObjectViewModelOwnershipContext : IViewModelOwnershipContext
    {
        public DependencyObject View { get; set; }

        public void AssignOwnership(IOwnedObject viewModel)
        {
            DependencyObject lastParent = null;
            RoutedEventHandler handler = null;
            // Before each retry the handler unhooks itself from the previous root, and it hooks
            // the new root only while no owner has been found.
            handler = (s, e) =>
            {
                if (lastParent != null)
                    ((IInputElement)lastParent).RemoveHandler(FrameworkElement.LoadedEvent, handler);
                lastParent = AssignOwnership(this.View, viewModel);
                if (lastParent != null)
                    ((IInputElement)lastParent).AddHandler(FrameworkElement.LoadedEvent, handler);
            };
            handler(this.View, null);
        }

        static DependencyObject AssignOwnership(DependencyObject view, IOwnedObject owned)
        {
            var parent = VisualTreeHelper.GetParent(view);
            var last = parent;
            while (parent != null)
            {
                var context = parent.GetValue(FrameworkElement.DataContextProperty);
                if (context != owned && context is IViewModel)
                {
                    owned.Owner = context;
                    return null;
                }
                last = parent;
                parent = VisualTreeHelper.GetParent(parent);
            }

            // Null means an owner was set, or that the view had no parent at all; otherwise this
            // is the topmost ancestor reached.
            return last;
        }

        public static DependencyObjectViewModelOwnershipContext Get(DependencyObject obj)
        {
            return new DependencyObjectViewModelOwnershipContext { View = obj };
        }

        public IViewModelFactory GetFactory()
        {
            return ViewModel.GetFactory(View);
        }
    }
}
