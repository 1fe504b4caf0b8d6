/*
 * Control words whose parameter is a brush, written as an index into the document's color table.
 * The three subclasses fix the word to font color, highlight or cell shading. A solid brush's
 * color is looked up during saving, or added to the table if it is new.
 */
using System.Windows.Media;

namespace XAMLUtilities.RtfSerialization
{
    public class RtfChangeColor : RtfControlWord<Brush>
    {
        public RtfChangeColor(string controlWord, Brush color) : base(controlWord, color)
        {
        }

        protected override object GetFinalParameter(RtfContext context)
        {
            var brush = ControlParameter as SolidColorBrush;
            if (brush != null)
                return context.Document.Header.ColorTable.FindColorDefinition(brush.Color);

            // Any brush that is not a SolidColorBrush, null included, writes 0. That is the first
            // color-table index, and no entry is added for it.
            return 0;
        }
    }

    public class RtfChangeFontColor : RtfChangeColor
    {
        public RtfChangeFontColor(Brush color)
            : base("cf", color)
        {
        }
    }

    public class RtfChangeBackgroundColor : RtfChangeColor
    {
        public RtfChangeBackgroundColor(Brush color)
            : base("highlight", color)
        {
        }
    }

    public class RtfChangeCellBackgroundColor : RtfChangeColor
    {
        public RtfChangeCellBackgroundColor(Brush color)
            : base("clcbpat", color)
        {
        }
    }
}
