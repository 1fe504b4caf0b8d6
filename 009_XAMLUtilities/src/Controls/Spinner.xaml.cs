/*
 * A Slider with its own default style and a template text box named PART_TextBox. A class handler
 * for button clicks inside any Spinner writes the text box's text to its binding source while the
 * box has focus.
 */
namespace XAMLUtilities.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;

	[TemplatePart(Name="PART_TextBox", Type=typeof(TextBox))]
	public class Spinner : Slider
	{
		public static ResourceKey SpinnerButtonStyleKey = new ComponentResourceKey(typeof(Spinner), 0);

		static Spinner()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(Spinner),
			    new FrameworkPropertyMetadata(typeof(Spinner)));
			EventManager.RegisterClassHandler(typeof(Spinner),
			    ButtonBase.ClickEvent, new RoutedEventHandler(Button_Click));
		}

		private static void Button_Click(object sender, RoutedEventArgs e)
		{
			Spinner spinner = sender as Spinner;
			// Looked up by name in the current template; a template without that part leaves the
			// click alone.
			TextBox tb = spinner.Template.FindName("PART_TextBox", spinner) as TextBox;
			if (tb != null && tb.IsFocused)
			{
				tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			}
		}
	}
}
