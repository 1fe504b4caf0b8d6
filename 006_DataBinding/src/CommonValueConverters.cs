/*
 * IValueConverter implementations for WPF bindings that map null, empty or default values to
 * binding-friendly results: an unset value, collapsed visibility, false, or the target type's
 * default.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DataBinding
{
    public class NullToUnsetValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning DependencyProperty.UnsetValue makes the binding use its FallbackValue or
            // the target property's default.
            if (value == null)
                return DependencyProperty.UnsetValue;
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == DependencyProperty.UnsetValue)
                return null;
            return value;
        }
    }

    public class NullToCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Visibility.Collapsed;

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A Visibility cannot be mapped back to the original value, so this returns null.
            return null;
        }
    }

    public class DefaultToFalseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return false;
            Type valueType = value.GetType();
            // Value types are compared with their default instance, so 0, 0.0 and false give false
            // while 5 gives true.
            if (valueType.IsValueType) return !value.Equals(Activator.CreateInstance(valueType));
            return !(value == null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }

    public class EmptyToDefaultConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                // For example, an empty string converted to int gives 0, and converted to string
                // gives null.
                if (targetType.IsValueType)
                    return Activator.CreateInstance(targetType);
                return null;
            }
            else
            {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack reuses Convert; here targetType names the source property's type.
            return Convert(value, targetType, parameter, culture);
        }
    }
}
