/*
 * Writes \f with the font family's index in the document's font table. The family is added to the
 * table the first time it is used.
 */
using System.Windows.Media;

namespace XAMLUtilities.RtfSerialization
{
    public class RtfChangeFont : RtfControlWord<FontFamily>
    {
        public RtfChangeFont(FontFamily family)
            : base("f", family)
        {
        }

        protected override object GetFinalParameter(RtfContext context)
        {
            return context.Document.Header.FontTable.FindFontDefinition(ControlParameter);
        }
    }
}
