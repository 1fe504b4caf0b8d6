/*
 * Fluent extension methods for building GridView columns in code. Each returns the column or view
 * it was given so calls can chain, as in
 * BasicColumn("Name").Sort(ListSortDirection.Ascending).Width(80). Sort settings and cell style
 * are stored through SortableListViewResources, while header, width and display binding are set on
 * the column itself.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DataBinding
{
    public static class GridHelpers
    {
        #region View facilitators
        public static GridView ColumnSortIndex(this GridView gridView, int columnSortIndex)
        {
            SortableListViewResources.SetColumnSortIndex(gridView, columnSortIndex);
            return gridView;
        }
        #endregion

        public static GridViewColumn BasicColumn(string header)
        {
            // The header text is also the binding path, so the column shows the row's property of
            // that name.
            return BasicColumn(header, header);
        }

        public static GridViewColumn BasicColumn(string header, string displayMember)
        {
            return new GridViewColumn
            {
                Header = header,
                DisplayMemberBinding = GetBinding(displayMember)
            };
        }

        private static BindingBase GetBinding(string displayMember)
        {
            if (displayMember == null)
            {
                return null;
            }
            return new Binding(displayMember);
        }

        public static GridViewColumn Format(this GridViewColumn column, string format)
        {
            // Precondition: the column needs a DisplayMemberBinding, so this cannot follow
            // BasicColumn(header, null).
            column.DisplayMemberBinding.StringFormat = format;
            return column;
        }

        public static GridViewColumn Sort(this GridViewColumn column, ListSortDirection? defaultSort)
        {
            SortableListViewResources.SetSortDirection(column, defaultSort);
            return column;
        }

        public static GridViewColumn Sort(this GridViewColumn column, string propertyName, ListSortDirection? defaultSort)
        {
            SortableListViewResources.SetSortProperty(column, propertyName);
            return Sort(column, defaultSort);
        }

        public static GridViewColumn Style(this GridViewColumn column, Style cellStyle)
        {
            SortableListViewResources.SetCellStyle(column, cellStyle);
            return column;
        }

        public static GridViewColumn RightAlign(this GridViewColumn column)
        {
            // Sets the cell style outright, so it replaces a style given earlier through Style,
            // and a later Style call replaces it in turn.
            SortableListViewResources.SetCellStyle(column, new Style
            {
                Setters = { new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Right) }
            });
            return column;
        }

        public static GridViewColumn Width(this GridViewColumn column, double width)
        {
            column.Width = width;
            return column;
        }
    }
}
