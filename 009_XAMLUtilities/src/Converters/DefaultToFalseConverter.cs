namespace XAMLUtilities.Converters
{
	using System;
	using System.Globalization;
	using System.Linq;
	using System.Windows.Data;

	/// <summary>
	/// Converts a value to true when it differs from the default value of its type.
	/// Converting back yields an unset value for true and null for false.
	/// </summary>
	public class DefaultToFalseConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return false;
			}
			Type propType = value.GetType();
			if (propType.IsValueType)
			{
				// Boxed defaults: 0, false and default structs give false. A null Nullable arrives
				// as null; a non-null int? compares against 0.
				return !value.Equals(Activator.CreateInstance(propType));
			}
			else
			{
				// Any non-null reference, including an empty string, is true.
				return true;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// UnsetValue makes the binding skip the source update; false writes null.
			if ((bool) value)
			{
				return System.Windows.DependencyProperty.UnsetValue;
			}
			return null;
		}
	}
}
