/*
 * An items control that shows any ContentControl item directly and wraps every other item in a new
 * ContentControl container.
 */
using System.Windows.Controls;
using System.Windows;

namespace XAMLUtilities.Controls
{
    public class ControlItemsControl : ItemsControl
    {
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ContentControl;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ContentControl();
        }
    }
}
