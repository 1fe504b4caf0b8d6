/*
 * One font-table entry, whose ID RtfRtfFontTable sets to the entry's position. Family is written
 * lowercased after \f, so Roman gives \froman. Name follows the space that WriteControlWord adds,
 * giving for example \f0 \froman Name;.
 */
namespace XAMLUtilities.RtfSerialization
{
    /// <summary>
    /// Writes "\f&lt;ID&gt; \f&lt;family&gt; Name;".
    /// </summary>
    public class RtfFontDefinition : RtfItem
    {
        public RtfFontDefinition()
        {
        }

        public RtfFontDefinition(RtfFontFamily family, string name)
        {
            Family = family;
            Name = name;
        }

        public RtfFontFamily Family { get; set; }

        public int ID { get; set; }

        public string Name { get; set; }

        public override void Save(RtfContext context)
        {
            context.WriteControlWord("f", ID);
            context.WriteControlWord("f", Family.ToString().ToLowerInvariant());
            context.Output.Write(Name);
            context.Output.Write(";");
        }
    }
}
