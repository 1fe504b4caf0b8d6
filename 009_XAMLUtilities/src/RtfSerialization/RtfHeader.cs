/*
 * Writes \ansi, \deff0 and then the font and color tables as groups. \deff0 names font 0 as the
 * default, which is the entry that RtfDocument.DefaultFont places at position 0.
 */
namespace XAMLUtilities.RtfSerialization
{
    public class RtfHeader : RtfItem
    {
        public RtfHeader()
        {
            FontTable = new RtfFontTable();
            ColorTable = new RtfColorTable();
        }

        public RtfFontTable FontTable { get; private set; }
        public RtfColorTable ColorTable { get; private set; }

        public override void Save(RtfContext context)
        {
            // The null parameter writes just "\ansi ".
            context.WriteControlWord("ansi", null);
            context.WriteControlWord("deff", 0);

            FontTable.Save(context);
            ColorTable.Save(context);
        }
    }
}
