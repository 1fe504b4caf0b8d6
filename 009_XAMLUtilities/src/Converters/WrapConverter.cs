using System;
using System.Windows.Data;
using System.Windows;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.GeneralHelpers;
using System.Windows.Markup;
using XAMLUtilities.ViewModel;
using System.Globalization;

namespace XAMLUtilities.Converters
{
    /// <summary>
    /// Wraps a value in a view model, either by creating an instance of the
    /// type given as parameter or by cloning the parameter and assigning the
    /// value as its model.
    /// </summary>
    public class WrapConverter : IValueConverter
    {
        /// <summary>
        /// A Type parameter is built with the value as its single constructor argument; otherwise
        /// the parameter is cloned as a template.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is Type)
            {
                return Activator.CreateInstance((Type)parameter, value);
            }

            var clone = parameter.ForceClone() as IWrapperViewModel;
            if (clone != null)
            {
                clone.Model = value;
            }

            // Null is returned when the clone is not a wrapper view model.
            return clone;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var converted = value as IWrapperViewModel;
            if (converted != null)
            {
                return converted.Model;
            }
            return null;
        }
    }
}
