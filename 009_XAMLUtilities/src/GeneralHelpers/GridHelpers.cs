/*
 * Builds GridView columns in code through chainable extension methods. BasicColumn creates a
 * column bound to a member. Each other helper changes that column or sets an attached value from
 * SortableListViewResources on it, then returns the same column so the calls can be strung
 * together.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using XAMLUtilities.Controls;
using XAMLUtilities.GeneralHelpers;

namespace XAMLUtilities.GeneralHelpers
{
public static class GridHelpers
{
	public static GridViewColumn BasicColumn (string header)
	{
		// The header text also serves as the bound member path.
		return BasicColumn (header, header);
	}
	
	public static GridViewColumn BasicColumn (string header, string displayMember)
	{
		return new GridViewColumn
		{
			Header = header,
			DisplayMemberBinding = GetBinding (displayMember)
		};
	}
	
	static BindingBase GetBinding (string displayMember)
	{
		if (displayMember == null)
		{
			// A null member leaves the column without a display binding. Format needs one.
			return null;
		}
		
		return new Binding (displayMember);
	}
	
	public static GridViewColumn Format (this GridViewColumn column, string format)
	{
		column.DisplayMemberBinding.StringFormat = format;
		
		return column;
	}

	public static GridViewColumn Sort (this GridViewColumn column, ListSortDirection? defaultSort)
	{
		SortableListViewResources.SetSortDirection(column, defaultSort);
		
		return column;
	}

	public static GridViewColumn Sort (this GridViewColumn column, string propertyName, ListSortDirection? defaultSort)
	{
		SortableListViewResources.SetSortProperty(column, propertyName);
		
		// Sets the sort property first, then the default direction through the other overload.
		return column.Sort (defaultSort);
	}
	
	public static GridViewColumn Style (this GridViewColumn column, Style cellStyle)
	{
		SortableListViewResources.SetCellStyle (column, cellStyle);
		
		return column;
	}
	
	public static GridViewColumn RightAlign (this GridViewColumn column)
	{
		// Replaces any cell style set by Style, since both write the same attached value.
		SortableListViewResources.SetCellStyle (column, new Style {Setters = {new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Right)}});
		
		return column;
	}
	
	public static GridViewColumn Width (this GridViewColumn column, double width)
	{
		column.Width = width;
		
		return column;
	}
}
}
