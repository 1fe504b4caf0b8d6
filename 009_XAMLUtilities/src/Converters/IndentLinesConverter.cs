/*
 * Indents text for display by prefixing every line with five spaces.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Data;
using System.IO;
using System.Globalization;

namespace XAMLUtilities.Converters
{
    public class IndentLinesConverter : IValueConverter
    {
        public string DefaultValue { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
            {
                // A null value gives five spaces plus DefaultValue, with no line ending.
                return "     " + DefaultValue;
            }
            string str = value.ToString();
            TextReader reader = new StringReader(str);
            StringBuilder builder = new StringBuilder();
            // Every line, including the last, ends with Environment.NewLine, so "a\nb" becomes "
            // a" and "     b" on two terminated lines. An empty string yields an empty result.
            while((str = reader.ReadLine()) != null)
            {
                builder.AppendLine("     " + str);
            }
            return builder.ToString();
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
