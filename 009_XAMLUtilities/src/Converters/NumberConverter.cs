/*
 * Converts strings and numeric types to double first, then to the binding's target type.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace XAMLUtilities.Converters
{
    public class NumberConverter : IValueConverter
    {
        public NumberConverter()
        {
            // NumberStyles.Number accepts signs, decimal points and group separators, but not
            // exponents or currency symbols.
            NumberStyles = System.Globalization.NumberStyles.Number;
        }
        public NumberStyles NumberStyles { get; set; }
        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            // Numbers are converted as their own value; anything else that is neither null nor a
            // string is converted as 0.
            double result = 0;

            if (value == null)
            {
                result = 0;
            }

            else if(value is string)
            {
                var s = value.ToString();
                // On a failed parse TryParse leaves result at 0. A non-null parameter replaces
                // that 0, so "abc" with parameter "5" gives 5.
                if(!double.TryParse(s, NumberStyles, culture, out result))
                {
                    if(parameter != null)
                        result = System.Convert.ToDouble(parameter);
                }
            }
            else if(value is double || value is float || value is decimal || value is int ||
                    value is long || value is short || value is byte || value is uint ||
                    value is ulong || value is ushort || value is sbyte)
            {
                result = System.Convert.ToDouble(value, culture);
            }
            try
            {
                // Overflow returns the parameter instead: 300 bound to a byte target yields the
                // parameter, or null if none is given. Converting a double to an integer type
                // rounds, so 2.5 to int gives 2.
                return System.Convert.ChangeType(result, targetType, culture);
            }
            catch(OverflowException)
            {
                return parameter;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            return System.Convert.ChangeType(value, targetType, culture);
        }
    }
}
