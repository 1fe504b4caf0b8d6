/*
 * The colortbl group that hands out color indexes, so RtfChangeColor can refer to colors by number
 * while the body is saved.
 */
using System.Linq;
using System.Windows.Media;

namespace XAMLUtilities.RtfSerialization
{
    public class RtfColorTable : RtfGroup<RtfColorDefinition>
    {
        public RtfColorTable() : base("colortbl", null)
        {
        }

        public int FindColorDefinition(Color color)
        {
            // An entry holding an equal color is reused, so the same color never gets two entries
            // through this method.
            var colorDefinition = Items.FirstOrDefault(cd => cd.Color == color);
            if (colorDefinition != null)
            {
                return colorDefinition.ID;
            }

            // The ID is the current count, which keeps IDs equal to list positions: with two
            // entries, a new color gets ID 2.
            colorDefinition = new RtfColorDefinition
            {
                ID = Items.Count,
                Color = color
            };

            Items.Add(colorDefinition);

            return colorDefinition.ID;
        }

    }
}
