/*
 * Writes a Span as a span element holding each of its inlines serialized in order; Bold and
 * Hyperlink serializers reuse it.
 */
using System.Windows.Documents;

namespace XAMLUtilities.TextSerialization
{
    public class SpanTextSerializer : TextElementSerializer<Span>
    {
        protected override void SerializeBody(Span obj, TextSerializerContext context)
        {
            foreach (Inline block in obj.Inlines)
                TextSerialization.Serialize(block, context);
        }
        protected override string GetTagName(Span obj, TextSerializerContext context)
        {
            return "span";
        }
        /// <summary>
        /// A span with no inlines is skipped.
        /// </summary>
        protected override bool IsEmpty(Span obj)
        {
            return obj.Inlines.Count == 0;
        }
    }
}
