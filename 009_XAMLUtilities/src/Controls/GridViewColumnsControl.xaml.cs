/*
 * Shows one item per GridViewColumn, each in a GridViewColumnsItem that takes the column's width,
 * cell binding, cell template and cell style, but displays the control's own DataContext. Each
 * item also feeds its measured width back into the column through reflection.
 */
namespace XAMLUtilities.Controls
{
	using System.Reflection;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Markup;

	public class GridViewColumnsItem : ContentControl
	{
		public static readonly DependencyProperty ColumnProperty =
			DependencyProperty.Register("Column", typeof (GridViewColumn),
				typeof (GridViewColumnsItem), new UIPropertyMetadata(null));

		static GridViewColumnsItem()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof (GridViewColumnsItem),
				new FrameworkPropertyMetadata(typeof (GridViewColumnsItem)));
		}

		public GridViewColumn Column
		{
			get { return (GridViewColumn) GetValue(ColumnProperty); }
			set { SetValue(ColumnProperty, value); }
		}

		/// <summary>
		/// Measures the content with unbounded space and raises the column's non-public
		/// DesiredWidth to the content width, but never lowers it. For example, a desired width of
		/// 80 with content of 120 becomes 120, while content of 50 leaves it at 80. Column must
		/// already be set.
		/// </summary>
		protected override Size MeasureOverride(Size constraint)
		{
			Size measured
				= base.MeasureOverride(new Size(double.PositiveInfinity, double.PositiveInfinity));

			PropertyInfo desiredWidthProp
				= typeof (GridViewColumn).GetProperty
					("DesiredWidth", BindingFlags.Instance | BindingFlags.NonPublic);
			double desiredWidth
				= (double) desiredWidthProp.GetValue(Column, null);
			if (measured.Width > desiredWidth)
				desiredWidthProp.SetValue(Column, measured.Width, null);
			return measured;
		}
	}

	public class GridViewColumnsControl : ItemsControl
	{
		private static PropertyInfo stateProperty = typeof (GridViewColumn).GetProperty(
			"State", BindingFlags.NonPublic | BindingFlags.Instance);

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
			// The DataContext still holds the column item at this point, so it has to be read
			// before it is replaced below.
			gItem.Column = gItem.DataContext as GridViewColumn;
			gItem.SetBinding(WidthProperty, new Binding("ActualWidth")
			{
				Source = gItem.Column
			});
			// Makes the DisplayMemberBinding below resolve against the control's data rather than
			// against the column.
			gItem.DataContext = DataContext;
			if (gItem.Column.DisplayMemberBinding != null)
			{
				gItem.SetBinding(ContentControl.ContentProperty, gItem.Column.DisplayMemberBinding);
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
			// After each layout pass, the column's non-public State is set to 2 unless it is
			// already 3.
			gItem.LayoutUpdated += (a, b) =>
			{
				if ((int) stateProperty.GetValue(gItem.Column, null) != 3)
				{
					stateProperty.SetValue(gItem.Column, (int) 2, null);
				}
			};
		}
	}
}
