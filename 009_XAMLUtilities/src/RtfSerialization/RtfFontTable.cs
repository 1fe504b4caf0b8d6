/*
 * The fonttbl group that assigns font indexes for RtfChangeFont. FindFontDefinition matches the
 * family's string form against existing Names. On a miss it appends an entry with family Roman and
 * an ID equal to the current count, so the third new font gets ID 2. Matching is by name only.
 */
using System.Linq;
using System.Windows.Media;

namespace XAMLUtilities.RtfSerialization
{
    public class RtfFontTable : RtfGroup<RtfFontDefinition>
    {
        public RtfFontTable() : base("fonttbl", null)
        {
        }

        public int FindFontDefinition(FontFamily family)
        {
            var fontName = family.ToString();

            var fontDefinition = Items.FirstOrDefault(fd => fd.Name == fontName);
            if (fontDefinition != null)
            {
                return fontDefinition.ID;
            }

            fontDefinition = new RtfFontDefinition
            {
                ID = Items.Count,
                Family = RtfFontFamily.Roman,
                Name = fontName
            };

            Items.Add(fontDefinition);

            return fontDefinition.ID;
        }
    }
}
