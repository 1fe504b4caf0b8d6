/*
 * An items control that wraps each item that is not already a ContentControl in a new
 * ContentControl, and shows ContentControl items as they are.
 */
using System.Windows;
using System.Windows.Controls;

namespace XAMLUtilities.Controls
{
    public class ContentItemsControl : ItemsControl
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ContentControl();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ContentControl;
        }
    }
}
