/*
 * Makes every item that is not already a ContentControl be shown inside a new ContentControl
 * container.
 */
using System.Windows;
using System.Windows.Controls;

namespace DataBinding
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
