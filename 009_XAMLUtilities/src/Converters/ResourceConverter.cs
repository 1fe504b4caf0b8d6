/*
 * Looks up a localized resource for a value, keyed by the value's identity, and returns the key
 * itself when the resource manager has no entry.
 */
using System;
using System.Resources;
using System.Windows.Data;
using XAMLUtilities.GeneralHelpers;
using System.Globalization;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.Converters
{
    public class ResourceConverter : IValueConverter
    {
        public ResourceManager ResourceManager { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Key order: an IViewModel's ViewID, then the GetName extension, then the type name. A
            // view model whose ViewID is null falls through to GetName, and a null value uses the
            // empty key.
            string key = null;
            var view = value as IViewModel;
            if (view != null)
            {
                key = view.ViewID;
            }
            if (value == null)
            {
                key = string.Empty;
            }
            else if (key == null)
            {
                key = value.GetName();
                if (key == null)
                {
                    // Fall back to the type's full name.
                    key = value.GetType().FullName;
                }
            }
            // ResourceManager must be set before the first conversion.
            return ResourceManager.GetObject(key) ?? key;
        }
        public object ConvertBack(object value, Type targetType,object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
