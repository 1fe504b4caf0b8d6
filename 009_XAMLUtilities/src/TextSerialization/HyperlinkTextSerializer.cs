/*
 * Writes a span-like element under the tag a, keeping SpanTextSerializer's inline body and
 * emptiness rules.
 */
using System.Windows;
using System.Windows.Documents;

namespace XAMLUtilities.TextSerialization
{
    public class HyperlinkTextSerializer : SpanTextSerializer
    {
        protected override string GetTagName(Span obj, TextSerializerContext context)
        {
            return "a";
        }
    }
}
