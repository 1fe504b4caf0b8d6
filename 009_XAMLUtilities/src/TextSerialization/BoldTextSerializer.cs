/*
 * Writes a span-like element under the tag b, taking everything else from SpanTextSerializer.
 */
using System.Windows.Documents;

namespace XAMLUtilities.TextSerialization
{
    public class BoldTextSerializer : SpanTextSerializer
    {
        protected override string GetTagName(Span obj, TextSerializerContext context)
        {
            return "b";
        }
    }
}
