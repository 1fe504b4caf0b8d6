using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using XAMLUtilities.TextSerialization.Interfaces;

namespace XAMLUtilities.TextSerialization
{
    public class TableTextSerializer : TextElementSerializer<Table>
    {
        /// <summary>
        /// One width handler per serializer instance serves every table it writes.
        /// </summary>
        private CssAttributeHandler widthHandler = new CssAttributeHandler("width");

        /// <summary>
        /// Row groups become tbody elements in order.
        /// </summary>
        protected override void SerializeBody(Table obj, TextSerializerContext context)
        {
            foreach (TableRowGroup rowGroup in obj.RowGroups)
                TextSerialization.Serialize(rowGroup, context);
        }

        protected override IEnumerable<KeyValuePair<ITextAttributeHandler, object>> GetExtraProperties(TextSerializerContext context)
        {
            foreach (var property in base.GetExtraProperties(context))
                yield return property;

            // Set the default width of a Table to 100%.  This is because """In Mail, an RTF table is all or 
            // nothing. If one row is a pixels width, every row is the maximum width of the longest unit of measure.
            // For example, if one row is 200 pixels and another is 2 inches, every row will have a width of 2 inches."""
            // http://msdn.microsoft.com/en-us/library/bb774135(v=office.12).aspx

            yield return new KeyValuePair<ITextAttributeHandler, object>(TextAttributeMapping.GetTextAttributeHandler(Run.FontSizeProperty), Run.FontSizeProperty);
            // The width handler is reused, so its value groups with any other width entry on the
            // same attribute type.
            yield return new KeyValuePair<ITextAttributeHandler, object>(this.widthHandler, "100%");
            // cellpadding is written as a plain attribute, so cells carry no extra padding.
            yield return new KeyValuePair<ITextAttributeHandler, object>(new SimpleTextAttributeHandler("cellpadding"), "0");
        }

        protected override string GetTagName(Table obj, TextSerializerContext context)
        {
            return "table";
        }
    }
}
