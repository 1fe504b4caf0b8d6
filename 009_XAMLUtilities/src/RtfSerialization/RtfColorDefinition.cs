/*
 * One color-table entry, whose ID is set by RtfColorTable. It writes \red, \green and \blue with
 * the color's byte components, then the ';' that ends the entry. With no color only ';' is
 * written.
 */
using System.Windows.Media;

namespace XAMLUtilities.RtfSerialization
{
    public class RtfColorDefinition : RtfItem
    {
        public int ID { get; set; }

        public Color? Color { get; set; }

        public override void Save(RtfContext context)
        {
            if (Color.HasValue)
            {
                var color = Color.Value;
                context.WriteControlWord("red", color.R);
                context.WriteControlWord("green", color.G);
                context.WriteControlWord("blue", color.B);
            }
            context.Output.Write(";");
        }
    }
}
