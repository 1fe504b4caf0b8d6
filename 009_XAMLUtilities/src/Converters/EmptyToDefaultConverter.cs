/*
 * Replaces null, or any value whose ToString is empty, with the target type's default in both
 * directions. For example, "" bound to an int gives 0, and bound to a string gives null.
 */
namespace XAMLUtilities.Converters
{
	using System;
	using System.Globalization;
	using System.Windows.Data;

	public class EmptyToDefaultConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null || string.IsNullOrEmpty(value.ToString()))
			{
				if (targetType.IsValueType)
				{
					return Activator.CreateInstance(targetType);
				}
				else
				{
					return null;
				}
			}
			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Convert(value, targetType, parameter, culture);
		}
	}
}
