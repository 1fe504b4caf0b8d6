/*
 * Loads RTF info for a value into a new FlowDocument and returns that document's blocks as an
 * array.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Resources;
using System.Windows.Documents;
using System.Windows.Markup;
using XAMLUtilities.GeneralHelpers;
using System.Globalization;
using System.Windows.Forms;
using XAMLUtilities.ViewModel;

namespace XAMLUtilities.Converters
{
    public class StaticExtendedInfoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var doc = new FlowDocument();
            var rtf = InfoView.GetInfoDocument(value, parameter as string);
            // When no info document is found, the document stays empty and an empty array is
            // returned.
            if (rtf != null)
            {
                var range = new TextRange(doc.ContentStart, doc.ContentEnd);
                range.Load(rtf.Stream, DataFormats.Rtf);
            }
            return doc.Blocks.ToArray();
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
