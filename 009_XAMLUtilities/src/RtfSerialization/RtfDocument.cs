/*
 * The root \rtf1 group, which owns the header holding the font and color tables. Saving the body
 * registers fonts and colors in those tables. For that reason the body is written into a buffer
 * first, then the header, then the buffered body, so the tables are complete before the content
 * that refers to them.
 */
using System.Linq;
using System.IO;
using XAMLUtilities.GeneralHelpers;

namespace XAMLUtilities.RtfSerialization
{
    public class RtfGroup : RtfGroup<RtfItem>
    {
        public RtfGroup()
            : base()
        {
        }

        public RtfGroup(string controlWord, object controlParameter)
            : base(controlWord, controlParameter)
        {
        }
    }

    public class RtfDocument : RtfGroup
    {

        public RtfDocument() : base("rtf", 1)
        {
            Header = new RtfHeader();
        }

        public RtfHeader Header { get; private set; }

        public RtfFontDefinition DefaultFont
        {
            get
            {
                return Header.FontTable.Items.FirstOrDefault();
            }
            set
            {
                Header.FontTable.Items.PadAndInsert(0, value);
            }
        }

        protected override void SaveBody(RtfContext context)
        {
            var buffer = new StringWriter();

            // The buffer is pushed only while the body is saved and popped before the header, so
            // the header and the buffered text go to the outer writer. The result reads {\rtf1
            // \ansi \deff0 {\fonttbl ...}{\colortbl ...}body}.
            context.OutputStack.Push(buffer);
            base.SaveBody(context);
            context.OutputStack.Pop();

            Header.Save(context);

            context.Output.Write(buffer.ToString());
        }

        public override string ToString()
        {
            var context = new RtfContext(this);
            // Each call saves again into a new StringWriter. The header's tables keep any entries
            // added by earlier saves.
            Save(context);

            return context.Output.ToString();
        }

    }
}
