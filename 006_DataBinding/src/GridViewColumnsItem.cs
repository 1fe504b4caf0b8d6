using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace DataBinding
{
	/// <summary>
	/// Instead of just using GridViewColumn as the content of a ItemsControl, is designed
	/// so the width of the columns as sized to fit all the content.
	/// </summary>
	public class GridViewColumnsItem : ContentControl
	{
		public static readonly DependencyProperty ColumnProperty = DependencyProperty.Register("Column", typeof(GridViewColumn), typeof(GridViewColumnsItem), new UIPropertyMetadata(null));

		static GridViewColumnsItem()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewColumnsItem), new FrameworkPropertyMetadata(typeof(GridViewColumnsItem)));
		}

		public GridViewColumn Column { get { return (GridViewColumn)GetValue(ColumnProperty); } set { SetValue(ColumnProperty, value); } }

		protected override Size MeasureOverride(Size constraint)
		{
			// Content is measured without limits, so the width reflects the full content rather
			// than the space offered.
			var result = base.MeasureOverride(new Size(double.PositiveInfinity, double.PositiveInfinity));

			var columnDesiredWidthProperty = typeof(GridViewColumn).GetProperty("DesiredWidth", BindingFlags.NonPublic | BindingFlags.Instance);

			double columnWidth = (double)columnDesiredWidthProperty.GetValue(Column, null);

			// The column width only grows, so it ends up as wide as the widest item measured in
			// that column.
			if (result.Width > columnWidth)
				columnDesiredWidthProperty.SetValue(Column, result.Width, null);

			return result;
		}
	}
}
