/*
 * Writes Text unchanged to the context's current output, between whatever control words and groups
 * surround it.
 */
namespace XAMLUtilities.RtfSerialization
{
    public class RtfText : RtfItem
    {
        public RtfText(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public override void Save(RtfContext context)
        {
            context.Output.Write(Text);
        }
    }
}
