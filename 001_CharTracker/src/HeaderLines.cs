/*
 * Two read-only records that hold the text of the sheet header's two lines. Each class gets all of
 * its values once, through its constructor, and its private setters keep those values fixed after
 * that. The template reads them only through the public getters.
 */
namespace CharTracker
{
    /// <summary>
    /// First line of the sheet header, shown by the subpanelCharSheetHeader template.
    /// </summary>
    public class HeaderLine1
    {
        public string CharName { get; private set; }
        public string Level { get; private set; }
        public string Class { get; private set; }
        public string ParagonPath { get; private set; }
        public string EpicDestiny { get; private set; }
        public string Experience { get; private set; }

        /// <summary>
        /// Takes the six values in display order. The className parameter fills the Class property.
        /// Nothing is checked or trimmed, so a null argument is simply kept as null.
        /// </summary>
        public HeaderLine1(string charName, string level, string className,
            string paragonPath, string epicDestiny, string experience)
        {
            CharName = charName;
            Level = level;
            Class = className;
            ParagonPath = paragonPath;
            EpicDestiny = epicDestiny;
            Experience = experience;
        }
    }

    /// <summary>
    /// Second line of the sheet header. Company and MemberNumber hold the character's company and
    /// membership-number text strings, as CharSheetPanel reads them.
    /// </summary>
    public class HeaderLine2
    {
        public string Race { get; private set; }
        public string Size { get; private set; }
        public string Age { get; private set; }
        public string Gender { get; private set; }
        public string Height { get; private set; }
        public string Weight { get; private set; }
        public string Alignment { get; private set; }
        public string Deity { get; private set; }
        public string Company { get; private set; }
        public string MemberNumber { get; private set; }

        /// <summary>
        /// Takes ten positional strings in the same order as the properties, so callers must match
        /// this order exactly. For example, swapping the company and memberNumber arguments would
        /// show each value under the wrong label, and nothing here would catch it.
        /// </summary>
        public HeaderLine2(string race, string size, string age, string gender, string height,
            string weight, string alignment, string deity, string company, string memberNumber)
        {
            Race = race;
            Size = size;
            Age = age;
            Gender = gender;
            Height = height;
            Weight = weight;
            Alignment = alignment;
            Deity = deity;
            Company = company;
            MemberNumber = memberNumber;
        }
    }
}
