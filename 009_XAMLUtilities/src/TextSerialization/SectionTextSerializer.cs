/*
 * Writes a Section as a div holding each of its blocks serialized in order.
 */
using System.Windows;
using System.Windows.Documents;

namespace XAMLUtilities.TextSerialization
{
    public class SectionTextSerializer : TextElementSerializer<Section>
    {
        protected override void SerializeBody(Section obj, TextSerializerContext context)
        {
            foreach (Block block in obj.Blocks)
                TextSerialization.Serialize(block, context);
        }

        protected override string GetTagName(Section obj, TextSerializerContext context)
        {
            return "div";
        }

        /// <summary>
        /// Checks the block count instead of text, so a section whose blocks hold no text still
        /// writes its div.
        /// </summary>
        protected override bool IsEmpty(Section obj)
        {
            return obj.Blocks.Count == 0;
        }
    }
}
