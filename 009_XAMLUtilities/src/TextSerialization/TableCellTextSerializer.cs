/*
 * Writes a TableCell as td and emits the RTF cell content, marking each block as in-table and
 * closing the cell.
 */
using System.Windows.Documents;
using XAMLUtilities.RtfSerialization;

namespace XAMLUtilities.TextSerialization
{
    public class TableCellTextSerializer : TextElementSerializer<TableCell>
    {
        protected override void SerializeBody(TableCell obj, TextSerializerContext context)
        {
            // The top of the stack is the nearest enclosing background, including the cell's own,
            // since it is pushed before the body runs.
            if (context.BackgroundColor.Count>0) context.RtfInsertionPoint.Items.Add(new RtfChangeCellBackgroundColor(context.BackgroundColor.Peek()));
            foreach (Block block in obj.Blocks)
            {
                // Each block gets its own intbl marker before its content.
                context.RtfInsertionPoint.Items.Add(new RtfControlWord("intbl"));
                TextSerialization.Serialize(block, context);
            }

            context.RtfInsertionPoint.Items.Add(new RtfControlWord("cell"));
        }

        protected override string GetTagName(TableCell obj, TextSerializerContext context)
        {
            return "td";
        }
    }
}
