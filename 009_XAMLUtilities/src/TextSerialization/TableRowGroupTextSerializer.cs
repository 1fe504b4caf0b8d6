/*
 * Writes a TableRowGroup as tbody holding each row in order; it adds no RTF of its own.
 */
using System.Windows.Documents;

namespace XAMLUtilities.TextSerialization
{
    public class TableRowGroupTextSerializer : TextElementSerializer<TableRowGroup>
    {
        protected override void SerializeBody(TableRowGroup obj, TextSerializerContext context)
        {
            foreach (TableRow row in obj.Rows)
                TextSerialization.Serialize(row, context);
        }

        protected override string GetTagName(TableRowGroup obj, TextSerializerContext context)
        {
            return "tbody";
        }
    }
}
