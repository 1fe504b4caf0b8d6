/*
 * Writes a Paragraph as a div holding its inlines in order, then ends the paragraph in RTF.
 */
using System.Windows.Documents;
using XAMLUtilities.RtfSerialization;
using XAMLUtilities.RtfSerialization.Interfaces;

namespace XAMLUtilities.TextSerialization
{
    public class ParagraphTextSerializer : TextElementSerializer<Paragraph>
    {
        protected override void SerializeBody(Paragraph obj, TextSerializerContext context)
        {
            foreach (Inline inline in obj.Inlines)
                TextSerialization.Serialize(inline, context);

            // The par control word comes after all inline content so the RTF paragraph break
            // follows the text.
            context.RtfInsertionPoint.Items.Add(new RtfControlWord("par", null));
        }

        protected override string GetTagName(Paragraph obj, TextSerializerContext context)
        {
            return "div";
        }

        /// <summary>
        /// Checks the inline count instead of text, so a paragraph with inlines but no text is
        /// still written.
        /// </summary>
        protected override bool IsEmpty(Paragraph obj)
        {
            return obj.Inlines.Count == 0;
        }
    }
}
