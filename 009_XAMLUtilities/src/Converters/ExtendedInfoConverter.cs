/*
 * Turns a value into a one-element Block array for a rich-text view, instantiating an
 * extended-info type looked up in Assembly by the converter parameter and the value.
 */
using System;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Documents;
using XAMLUtilities.GeneralHelpers;
using System.Globalization;

namespace XAMLUtilities.Converters
{
    public class ExtendedInfoConverter : IValueConverter
    {
        /// <summary>
        /// Setting this loads the assembly by name with Assembly.Load, and reading it returns the
        /// loaded assembly's full name.
        /// </summary>
        public string AssemblyName
        {
            get
            {
                return this.Assembly.FullName;
            }
            set
            {
                this.Assembly = Assembly.Load(value);
            }
        }
        public Assembly Assembly { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
            {
                return null;
            }
            Type type;
            string str;
            // A string value is used directly as the lookup key. A Type is used as it is, and any
            // other object is looked up by its runtime type.
            if((str = value as string) != null)
            {
                type = GeneralHelpers.GeneralHelpers.FindExtendedInfoResourceDictionaryType(Assembly, System.Convert.ToString(parameter), str);
            }
            else
            {
                type = value as Type;
                if(type == null)
                {
                    type = value.GetType();
                }
                type = GeneralHelpers.GeneralHelpers.FindExtendedInfoResourceDictionaryType(Assembly, System.Convert.ToString(parameter), type);
            }
            if(type != null)
            {
                // The found type is created through its parameterless constructor.
                return new Block[]
                {
                    Activator.CreateInstance(type) as Block
                };
            }
            return null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
