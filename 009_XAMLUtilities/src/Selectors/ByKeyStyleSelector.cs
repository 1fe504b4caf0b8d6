/*
 * Returns the style found by looking up Key from the container, ignoring the item. FindResource
 * searches the element and its ancestors and throws if the key is absent. A resource that is not a
 * Style gives null.
 */
using System.Windows;
using System.Windows.Controls;

namespace XAMLUtilities.Selectors
{
    public class ByKeyStyleSelector : StyleSelector
    {
        public ByKeyStyleSelector() : base() { }
        public ByKeyStyleSelector(object key) : this()
        { Key = key; }
        public object Key { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            var fe = container as FrameworkElement;
            return fe.FindResource(Key) as Style;
        }
    }
}
