/*
 * Writes a Run's text to both outputs, wrapped in a span only when it has properties to carry.
 */
using System.Windows;
using System.Windows.Documents;
using XAMLUtilities.RtfSerialization;

namespace XAMLUtilities.TextSerialization
{
    public class RunTextSerializer : TextElementSerializer<Run>
    {
        protected override string GetTagName(Run obj, TextSerializerContext context)
        {
            return "span";
        }

        protected override void SerializeBody(Run obj, TextSerializerContext context)
        {
            context.Body.WriteString(obj.Text);
            // The same text goes into the RTF insertion point so both outputs stay in step.
            context.RtfInsertionPoint.Items.Add(new RtfText(obj.Text));
        }

        /// <summary>
        /// A run never forces a tag by itself; only serializable properties give it one.
        /// </summary>
        protected override bool CheckRequireTag(Run obj)
        {
            return false;
        }
    }
}
