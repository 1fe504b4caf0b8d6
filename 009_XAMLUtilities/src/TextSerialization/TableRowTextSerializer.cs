/*
 * Writes a TableRow as tr and wraps its cells in RTF row markers.
 */
using System.Windows.Documents;
using XAMLUtilities.RtfSerialization;
using XAMLUtilities.RtfSerialization.Interfaces;

namespace XAMLUtilities.TextSerialization
{
    public class TableRowTextSerializer : TextElementSerializer<TableRow>
    {
        protected override void SerializeBody(TableRow obj, TextSerializerContext context)
        {
            // trowd must precede the cells so they belong to a new row definition.
            context.RtfInsertionPoint.Items.Add(new RtfControlWord("trowd"));

            foreach (TableCell cell in obj.Cells)
                TextSerialization.Serialize(cell, context);

            // row follows every cell's closing cell word to end the RTF row.
            context.RtfInsertionPoint.Items.Add(new RtfControlWord("row"));
        }

        protected override string GetTagName(TableRow obj, TextSerializerContext context)
        {
            return "tr";
        }
    }
}
