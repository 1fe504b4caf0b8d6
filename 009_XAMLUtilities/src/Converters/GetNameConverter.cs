/*
 * Shows an object through the GetName extension; conversion back yields null.
 */
using System;
using System.Windows.Data;
using XAMLUtilities.GeneralHelpers;
using System.Globalization;

namespace XAMLUtilities.Converters
{
    public class GetNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.GetName();
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
