/*
 * Maps null to DependencyProperty.UnsetValue so that a binding uses its fallback or the property's
 * default, and maps UnsetValue back to null.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace XAMLUtilities.Converters
{
    public class NullToUnsetValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }
            return value;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == DependencyProperty.UnsetValue)
            {
                return null;
            }
            return value;
        }
    }
}
