/*
 * Code-behind for a resource dictionary that makes GridView ListViews sortable by header click.
 * Attached properties on each column hold its sort direction and optional sort path. On the
 * GridView, an index chooses which SortDescriptions slot the column sort occupies. A header click
 * moves that column's direction through unsorted, ascending and descending. SortByColumn then
 * clears the other columns and writes the slot. Loaded and Unloaded track changes to the
 * ListView's View, and InitializeView reapplies the saved direction whenever a view is attached.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Data;

namespace DataBinding
{
	public partial class SortableListViewResources : ResourceDictionary
	{
		#region ResourceKeys

		/// <summary>
		/// Each key pairs this type with a distinct id, so the three never resolve to the same
		/// resource.
		/// </summary>
		public static  ResourceKey SortAscendingTemplateKey = new ComponentResourceKey(typeof(SortableListViewResources), 0);
		public static ResourceKey SortDescendingTemplateKey = new ComponentResourceKey(typeof(SortableListViewResources), 1);
		public static ResourceKey RightAlignedTemplateKey = new ComponentResourceKey(typeof(SortableListViewResources), 2);

		#endregion

		#region Constructors

		public SortableListViewResources()
		{
			InitializeComponent();
		}

		#endregion

		#region DependencyProperties

		/// <summary>
		/// Defaults to false. SortByColumn sets it to true on the grid after every sort.
		/// </summary>
		public static readonly DependencyProperty IsSortInitializedProperty = DependencyProperty.RegisterAttached("IsSortInitialized", typeof(bool), typeof(SortableListViewResources), new UIPropertyMetadata(false));

		public static bool GetIsSortInitialized(DependencyObject obj)
		{
			return (bool)(obj.GetValue(IsSortInitializedProperty));
		}

		public static void SetIsSortInitialized(DependencyObject obj, bool value)
		{
			obj.SetValue(IsSortInitializedProperty, value);
		}

		#region SortDirection

		/// <summary>
		/// Null means unsorted. After SortByColumn, at most the clicked column keeps a non-null
		/// value.
		/// </summary>
		public static readonly DependencyProperty SortDirectionProperty = DependencyProperty.RegisterAttached("SortDirection", typeof(ListSortDirection?), typeof(SortableListViewResources), new UIPropertyMetadata(default(ListSortDirection?)));

		public static ListSortDirection? GetSortDirection(GridViewColumn obj)
		{
			return (ListSortDirection?)(obj.GetValue(SortDirectionProperty));
		}

		public static void SetSortDirection(GridViewColumn obj, ListSortDirection? value)
		{
			obj.SetValue(SortDirectionProperty, value);
		}

		#endregion

		#region SortProperty

		/// <summary>
		/// An explicit sort path. When it is null, SortByColumn uses the path of the column's
		/// DisplayMemberBinding.
		/// </summary>
		public static readonly DependencyProperty SortPropertyProperty = DependencyProperty.RegisterAttached("SortProperty", typeof(string), typeof(GridViewColumn), new UIPropertyMetadata(null));

		public static string GetSortProperty(GridViewColumn obj)
		{
			return (string)(obj.GetValue(SortPropertyProperty));
		}

		public static void SetSortProperty(GridViewColumn obj, string value)
		{
			obj.SetValue(SortPropertyProperty, value);
		}

		#endregion

		#region CellStyle

		public static readonly DependencyProperty CellStyleProperty = DependencyProperty.RegisterAttached("CellStyle", typeof(Style), typeof(SortableListViewResources), new UIPropertyMetadata(null));

		public static Style GetCellStyle(DependencyObject obj)
		{
			return (Style)(obj.GetValue(CellStyleProperty));
		}

		public static void SetCellStyle(DependencyObject obj, Style value)
		{
			obj.SetValue(CellStyleProperty, value);
		}

		#endregion

		#region IdealSize

		/// <summary>
		/// Looked up once by reflection on the non-public DesiredWidth member and reused by each
		/// GetDesiredWidth call.
		/// </summary>
		private static PropertyInfo columnDesiredWidthProperty = typeof(GridViewColumn).GetProperty("DesiredWidth", BindingFlags.NonPublic | BindingFlags.Instance);

		public static double GetDesiredWidth(GridViewColumn column)
		{
			return (double)columnDesiredWidthProperty.GetValue(column, null);
		}

		#endregion

		#region ColumnSortIndex

		/// <summary>
		/// The position in SortDescriptions that this grid's column sort writes to; defaults to 0.
		/// </summary>
		public static readonly DependencyProperty ColumnSortIndexProperty = DependencyProperty.RegisterAttached("ColumnSortIndex", typeof(int), typeof(SortableListViewResources), new UIPropertyMetadata(0));

		public static int GetColumnSortIndex(GridView obj)
		{
			return (int)(obj.GetValue(ColumnSortIndexProperty));
		}

		public static void SetColumnSortIndex(GridView obj, int value)
		{
			obj.SetValue(ColumnSortIndexProperty, value);
		}

		#endregion

		#endregion

		#region Event Handlers

		/// <summary>
		/// The cycle order for clicks. From Ascending (index 1), (1 + 1) % 3 = 2 gives Descending.
		/// From Descending, (2 + 1) % 3 = 0 gives null. Null at index 0 gives Ascending.
		/// </summary>
		static ListSortDirection?[] directions = new ListSortDirection?[] { null, ListSortDirection.Ascending, ListSortDirection.Descending };

		private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
		{
			var listItem = sender as ItemsControl;

			var headerClicked = e.OriginalSource as GridViewColumnHeader;
			// Only Normal headers sort; padding and floating headers are ignored.
			if (headerClicked == null || headerClicked.Role != GridViewColumnHeaderRole.Normal)
				return;

			var direction = GetSortDirection(headerClicked.Column);

			// get the index of the current direction and return the next value
			direction = directions[(Array.IndexOf(directions, direction) + 1) % directions.Length];

			// sender is the element that holds the handler. Its Items view is the one sorted.
			SortByColumn(listItem.GetValue(ListView.ViewProperty) as GridView, listItem.Items, headerClicked.Column, direction);
		}

		private static void SortByColumn(GridView grid, ICollectionView view, GridViewColumn column, ListSortDirection? direction)
		{
			// clear all other column directions
			if (grid != null)
				foreach (var c in grid.Columns)
				{
					// Clearing the other columns keeps a single sorted column, which
					// InitializeView relies on when it picks the first one.
					if (c != column)
						SetSortDirection(c, null);
				}

			// always set on the new column
			SetSortDirection(column, direction);

			// When the direction is cleared, the slot gets a default SortDescription rather than
			// being removed, so later entries keep their positions. The path can remain null if
			// neither SortProperty nor a Binding is set.
			if (direction != null)
			{
				string path = GetSortProperty(column);
				if (path == null)
				{
					var binding = column.DisplayMemberBinding as Binding;
					if (binding != null)
						path = binding.Path.Path;
				}
				view.SortDescriptions.PadAndInsert(GetColumnSortIndex(grid), new SortDescription(path, direction.Value));
			}
			else
				view.SortDescriptions[GetColumnSortIndex(grid)] = new SortDescription();

			SetIsSortInitialized(grid, true);
		}

		private void ListView_Loaded(object sender, EventArgs e)
		{
			var listView = sender as ListView;

			// watch for view changes
			DependencyPropertyDescriptor.FromProperty(ListView.ViewProperty, typeof(ListView))
				.RemoveValueChanged(listView, SortedListView_ViewChanged);
			DependencyPropertyDescriptor.FromProperty(ListView.ViewProperty, typeof(ListView))
				.AddValueChanged(listView, SortedListView_ViewChanged);

			// Applies the current view now, since the value-changed handler fires only on later
			// changes.
			SortedListView_ViewChanged(sender, e);
		}

		private void ListView_Unloaded(object sender, EventArgs e)
		{
			// stop watching for view changes; Loaded watches again
			DependencyPropertyDescriptor.FromProperty(ListView.ViewProperty, typeof(ListView))
				.RemoveValueChanged(sender as ListView, SortedListView_ViewChanged);
		}

		private void SortedListView_ViewChanged(object sender, EventArgs e)
		{
			var listView = sender as ListView;

			// A View that is not a GridView yields null, which InitializeView skips.
			var gridView = listView.View as GridView;
			InitializeView(gridView, listView.Items);
		}

		public static void InitializeView(GridView grid, ICollectionView view)
		{
			if (grid != null)
			{
				// Picks the first column with a saved direction. SortByColumn then clears any
				// others that also had one.
				var sortColumn = grid.Columns.FirstOrDefault(c => GetSortDirection(c) != null);
				if (sortColumn != null)
					SortByColumn(grid, view, sortColumn, GetSortDirection(sortColumn));

				// Runs on every initialization of a GridView, whether or not a column was sorted.
				view.SortDescriptions.PadAndInsert(1, new SortDescription(null, ListSortDirection.Ascending));
			}
		}

		#endregion
	}
}
