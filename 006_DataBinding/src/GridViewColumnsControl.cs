/*
 * An ItemsControl whose items are GridViewColumn objects. Each column is wrapped in a
 * GridViewColumnsItem that renders that column's cell for the control's own DataContext. The item
 * is sized to the column's actual width and styled with the column's cell style.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Reflection;

namespace DataBinding
{
    public class GridViewColumnsControl : ItemsControl
    {
        static PropertyInfo stateProperty = typeof(GridViewColumn).GetProperty("State", BindingFlags.Instance | BindingFlags.NonPublic);

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridViewColumnsItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is GridViewColumnsItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            GridViewColumnsItem gItem = element as GridViewColumnsItem;

            // At this point the container's DataContext holds the column item. It must be read
            // here, before the assignment below replaces it with the row data.
            gItem.Column = gItem.DataContext as GridViewColumn;
            // listen to the column's size
            gItem.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = gItem.Column });

            gItem.DataContext = DataContext;

            // copy the display member value using the column's binding
            if (gItem.Column.DisplayMemberBinding != null)
            {
                // The column's binding now resolves against the control's DataContext, so the item
                // shows the same value a GridView cell would.
                gItem.SetBinding(GridViewColumnsItem.ContentProperty, gItem.Column.DisplayMemberBinding);
                gItem.ContentStringFormat = gItem.Column.DisplayMemberBinding.StringFormat;
            }
            else
            {
                gItem.Content = DataContext;
            }

            if (gItem.Column.CellTemplate != null)
            {
                gItem.ContentTemplate = gItem.Column.CellTemplate;
            }

            gItem.Style = SortableListViewResources.GetCellStyle(gItem.Column);

            gItem.LayoutUpdated += delegate(object sender, EventArgs e)
            {
                // Runs on every layout pass of the item. Through the reflected non-public State
                // property, it writes 2 unless the column's state is 3.
                if ((int)stateProperty.GetValue(gItem.Column, null) != 3)
                {
                    stateProperty.SetValue(gItem.Column, 2, null);
                }
            };
        }
    }
}
