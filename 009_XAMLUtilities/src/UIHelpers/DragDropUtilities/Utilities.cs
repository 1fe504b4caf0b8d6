using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace XAMLUtilities.UIHelpers.DragDropUtilities
{
    public static class Utilities
    {
        /// <summary>
        /// The nearest ancestor (not the element itself) of the given type, through the visual tree
        /// and, for content elements, the logical tree; null when there is none.
        /// </summary>
        public static DependencyObject FindAncestor(Type ancestorType, DependencyObject element)
        {
            while (element != null)
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
                if (ancestorType.IsInstanceOfType(element))
                    return element;
            }
            return null;
        }

        /// <summary>
        /// Whether the items are laid out top to bottom, read from the panel holding the first
        /// container; null when there is no container or the panel is not a stack or wrap panel.
        /// </summary>
        public static bool? HasVerticalOrientation(ItemsControl itemsControl)
        {
            var container = itemsControl.ItemContainerGenerator.ContainerFromIndex(0) as FrameworkElement;
            var panel = container == null ? null : VisualTreeHelper.GetParent(container);
            if (panel is StackPanel stackPanel)
                return stackPanel.Orientation == Orientation.Vertical;
            if (panel is VirtualizingStackPanel virtualizingPanel)
                return virtualizingPanel.Orientation == Orientation.Vertical;
            if (panel is WrapPanel wrapPanel)
                return wrapPanel.Orientation == Orientation.Vertical;
            return null;
        }

        public static bool IsInFirstHalf(FrameworkElement container, Point clickedPoint, bool hasVerticalOrientation)
        {
            return hasVerticalOrientation ? clickedPoint.Y < container.ActualHeight / 2 : clickedPoint.X < container.ActualWidth / 2;
        }
    }
}
