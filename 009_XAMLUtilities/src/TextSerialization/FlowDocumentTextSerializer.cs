/*
 * Writes a FlowDocument as a div whose body is each of its blocks serialized in order through the
 * shared dispatcher.
 */
using System.Windows.Documents;

namespace XAMLUtilities.TextSerialization
{
    public class FlowDocumentTextSerializer : ContentElementSerializer<FlowDocument>
    {
        protected override void SerializeBody(FlowDocument obj, TextSerializerContext context)
        {
            foreach (Block block in obj.Blocks)
                TextSerialization.Serialize(block, context);
        }
        protected override string GetTagName(FlowDocument obj, TextSerializerContext context)
        {
            return "div";
        }
        /// <summary>
        /// A document with no blocks writes nothing at all, not even the div.
        /// </summary>
        protected override bool IsEmpty(FlowDocument obj)
        {
            return obj.Blocks.Count == 0;
        }
    }
}
