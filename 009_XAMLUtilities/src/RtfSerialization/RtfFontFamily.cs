namespace XAMLUtilities.RtfSerialization
{
    /// <summary>
    /// This enumerated value represents the family of a given rtf font, and the fallback that should be used in the case that the named font is not found on the host system.
    /// </summary>
    public enum RtfFontFamily
    {
        /// <summary>
        /// Nil is the zero value, so an unset font family reads as Nil.
        /// </summary>
        Nil,
        Roman,
        Swiss,
        Modern,
        Script,
        Decor,
        Tech,
        Bidi,
    }
}
