/*
 * Builds FrameworkElementFactory panels for templates made in code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace XAMLUtilities.GeneralHelpers
{
public static class TemplateHelpers
{
	public static FrameworkElementFactory Uniform (int? columns, int? rows)
	{
		var aceUniformGrid = new FrameworkElementFactory (typeof(UniformGrid));
		
		// A null count leaves that UniformGrid property unset, so the grid keeps its default for
		// it.
		if (columns != null)
		{
			aceUniformGrid.SetValue (UniformGrid.ColumnsProperty, columns.Value);
		}
		
		if (rows != null)
		{
			aceUniformGrid.SetValue (UniformGrid.RowsProperty, rows.Value);
		}
		
		return aceUniformGrid;
	}
	
	public static FrameworkElementFactory Stack (Orientation orientation)
	{
		var stack = new FrameworkElementFactory (typeof(StackPanel));
		
		stack.SetValue (StackPanel.OrientationProperty, orientation);
		
		return stack;
	}
}
}
