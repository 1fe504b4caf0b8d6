/*
 * Supports sortable GridView lists through attached properties on columns that hold each column's
 * sort direction, sort property name and cell style. Header clicks cycle a column through
 * unsorted, ascending and descending. Sorting goes through the list's ListCollectionView, whose
 * CustomSort is a ChainedComparer that starts with a PropertyComparer. InitializeView installs
 * that comparer when the list's View changes and reapplies any stored direction, while
 * SortByColumn sets the comparer's parameters and refreshes.
 */
namespace XAMLUtilities.Controls
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Concurrent;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Data;
	using System.Reflection;

	using XAMLUtilities.GeneralHelpers;
	using XAMLUtilities.Sorting;
	using XAMLUtilities.UIHelpers.DragDropUtilities;

	public partial class SortableListViewResources : ResourceDictionary
	{
		public static ResourceKey SortAscendingTemplateKey = new ComponentResourceKey(typeof(SortableListViewResources), 0);
		public static ResourceKey SortDescendingTemplateKey = new ComponentResourceKey(typeof(SortableListViewResources), 1);
		public static ResourceKey SortIndicatorBrushKey = new ComponentResourceKey(typeof(SortableListViewResources), 2);

		/// <summary>
		/// Set to true on the GridView by SortByColumn after it has run.
		/// </summary>
		public static readonly DependencyProperty IsSortInitializedProperty =
			DependencyProperty.RegisterAttached("IsSortInitialized",
				typeof (bool), typeof (SortableListViewResources),
				new UIPropertyMetadata(false));

		public static readonly DependencyProperty SortDirectionProperty =
			DependencyProperty.RegisterAttached("SortDirection",
				typeof (ListSortDirection?), typeof (SortableListViewResources),
				new UIPropertyMetadata(null));

		/// <summary>
		/// Names the property to sort a column by; when it is unset, SortByColumn uses the path of
		/// the column's DisplayMemberBinding instead.
		/// </summary>
		public static readonly DependencyProperty SortPropertyProperty =
			DependencyProperty.RegisterAttached("SortProperty", typeof (string),
				typeof (GridViewColumn), new UIPropertyMetadata(null));

		public static readonly DependencyProperty CellStyleProperty =
			DependencyProperty.RegisterAttached("CellStyle", typeof (Style),
				typeof (SortableListViewResources), new UIPropertyMetadata(null));

		public static bool GetIsSortInitialized(DependencyObject obj)
		{
			return (bool) obj.GetValue(IsSortInitializedProperty);
		}

		public static void SetIsSortInitialized(DependencyObject obj, bool value)
		{
			obj.SetValue(IsSortInitializedProperty, value);
		}

		public static ListSortDirection? GetSortDirection(GridViewColumn obj)
		{
			return (ListSortDirection?) obj.GetValue(SortDirectionProperty);
		}

		public static void SetSortDirection(GridViewColumn obj, ListSortDirection? value)
		{
			obj.SetValue(SortDirectionProperty, value);
		}

		public static string GetSortProperty(GridViewColumn obj)
		{
			return (string) obj.GetValue(SortPropertyProperty);
		}

		public static void SetSortProperty(GridViewColumn obj, string value)
		{
			obj.SetValue(SortPropertyProperty, value);
		}

		public static Style GetCellStyle(DependencyObject obj)
		{
			return (Style) obj.GetValue(CellStyleProperty);
		}

		public static void SetCellStyle(DependencyObject obj, Style value)
		{
			obj.SetValue(CellStyleProperty, value);
		}

		private static PropertyInfo columnDesiredWidthProperty = typeof (GridViewColumn).GetProperty("DesiredWidth",
			BindingFlags.NonPublic | BindingFlags.Instance);

		public static double GetDesiredWidth(GridViewColumn column)
		{
			return (double) columnDesiredWidthProperty.GetValue(column, null);
		}

		public SortableListViewResources()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Order of the click cycle; null means unsorted.
		/// </summary>
		private static ListSortDirection?[] directions = new ListSortDirection?[]
		{
			null,
			ListSortDirection.Ascending,
			ListSortDirection.Descending
		};

		private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
		{
			ItemsControl owner = Utilities.FindAncestor(typeof (ItemsControl), sender as DependencyObject) as ItemsControl;
			GridViewColumnHeader columnHeader = sender as GridViewColumnHeader;
			// Only Normal headers belong to a column, so padding and floating headers are ignored.
			if (columnHeader == null || columnHeader.Role != GridViewColumnHeaderRole.Normal)
			{
				return;
			}
			ListSortDirection? direction
				= GetSortDirection(columnHeader.Column);
			// Advances one step and wraps around. Null is at index 0 and becomes Ascending, while
			// Descending at index 2 gives (2 + 1) % 3 = 0, which is null again.
			direction = directions[(Array.IndexOf(directions, direction) + 1) % directions.Length];

			// Falls back to the default view of ItemsSource, then Items, when ItemsSource is not a
			// collection view. SortByColumn casts the result to ListCollectionView.
			SortByColumn(owner.GetValue(ListView.ViewProperty) as GridView, owner.ItemsSource as ICollectionView
				?? CollectionViewSource.GetDefaultView(owner.ItemsSource) ?? owner.Items, columnHeader.Column, direction);
		}

		/// <summary>
		/// Makes column the only sorted column and stores direction on it. It then sorts the view
		/// by that column, or clears the column sort when direction is null, running the work
		/// through SlowOperationHelper under the name "Sort".
		/// </summary>
		public static void SortByColumn(GridView grid, ICollectionView view, GridViewColumn column,
			ListSortDirection? direction)
		{
			if (grid != null)
			{
				foreach (GridViewColumn other in grid.Columns)
				{
					if (other != column)
					{
						SetSortDirection(other, null);
					}
				}
			}
			SetSortDirection(column, direction);
			ChainedComparer comparer = (ChainedComparer) ((ListCollectionView) view).CustomSort;
			// A null CustomSort means the view has not been initialized. InitializeView installs
			// the comparer and, because column already carries a non-null direction, finds it and
			// calls back into this method, which then does the sorting. The local comparer stays
			// null, so this call does not sort again. With a null direction, only the comparer is
			// installed.
			if (comparer == null)
			{
				InitializeView(grid, view);
			}
			if (comparer != null)
			{
				PropertyComparer pc = comparer.Comparers[0] as PropertyComparer;
				if (direction != null)
				{
					// Without a SortProperty, the DisplayMemberBinding path is used, so a binding
					// to "Name" sorts by "Name"; any other kind of binding leaves propertyName
					// null.
					string propertyName = GetSortProperty(column);
					if (propertyName == null)
					{
						Binding b = column.DisplayMemberBinding as Binding;
						if (b != null)
						{
							propertyName = b.Path.Path;
						}
					}
					SlowOperationHelper.Instance.DoPossiblySlowAction("Sort", () =>
					{
						// The view is refreshed only when SetParameters returns true.
						if(pc.SetParameters(view, direction, propertyName))
							((ListCollectionView) view).Refresh();
					});
				}
				else
				{
					SlowOperationHelper.Instance.DoPossiblySlowAction("Sort", () =>
					{
						// Clearing the comparer's property name removes the column sort, and the
						// view refreshes only if a name had been set.
						if (pc.PropertyName != null)
						{
							pc.PropertyName = null;
							((ListCollectionView) view).Refresh();
						}
					});
				}
			}
			SetIsSortInitialized(grid, true);
		}

		public static readonly DependencyProperty BindableViewValueProperty =
			DependencyProperty.RegisterAttached("BindableViewValue", typeof (BindableValue),
				typeof (SortableListViewResources), new UIPropertyMetadata(null));

		public static BindableValue GetBindableViewValue(DependencyObject obj)
		{
			return (BindableValue) obj.GetValue(BindableViewValueProperty);
		}

		public static void SetBindableViewValue(DependencyObject obj, BindableValue value)
		{
			obj.SetValue(BindableViewValueProperty, value);
		}

		/// <summary>
		/// Passes SortedListView_ViewChanged as the handler for changes to the owning ListView's
		/// View property, with BindableViewValueProperty used for the binding.
		/// </summary>
		private void GridViewHeaderRowPresenter_Loaded(object sender, EventArgs e)
		{
			ListView owner = Utilities.FindAncestor(typeof(ListView), sender as DependencyObject) as ListView;
			BindableValue.EnableBoundPropertyChanged(owner, true, ListView.ViewProperty,
				BindableViewValueProperty, this.SortedListView_ViewChanged);
		}

		private void SortedListView_ViewChanged(object sender, EventArgs e)
		{
			ListView list = sender as ListView;
			GridView grid = list.View as GridView;
			// Uses the same fallback as a header click: ItemsSource if it is a collection view,
			// then its default view, then Items.
			InitializeView(grid, list.ItemsSource as ICollectionView
				?? CollectionViewSource.GetDefaultView(list.ItemsSource) ?? list.Items);
		}

		public static void InitializeView(GridView grid, ICollectionView view)
		{
			if (grid != null)
			{
				// The first column that still holds a direction is the one whose sort gets
				// restored.
				GridViewColumn column = (from c in grid.Columns
				                        where GetSortDirection(c) != null
				                        select c).FirstOrDefault();
				// Installed once per view. The PropertyComparer goes first because SortByColumn
				// reads Comparers[0] as a PropertyComparer.
				if (((ListCollectionView) view).CustomSort == null)
				{
					((ListCollectionView) view).CustomSort = new ChainedComparer
					{
						Comparers = { new PropertyComparer(), Comparer.Default }
					};
				}
				if (column != null)
				{
					SortByColumn(grid, view, column, GetSortDirection(column));
				}

				// Auto-sized columns (NaN width) that have been laid out are fixed at their
				// current width, so NaN with an ActualWidth of 85 becomes 85. Columns with an
				// ActualWidth of 0 stay auto.
				foreach (GridViewColumn col in grid.Columns)
				{
					if (Double.IsNaN(col.Width) && col.ActualWidth != 0)
					{
						col.Width = col.ActualWidth;
					}
				}
			}
		}
	}
}
