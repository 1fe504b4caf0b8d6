namespace XAMLUtilities.TextSerialization
{
    /// <summary>
    /// Defines the type of text attribute that is being describe
    /// </summary>
    public enum TextAttributeType
    {
        /// <summary>
        /// Simple is the zero value, so an unset attribute type reads as Simple.
        /// </summary>
        Simple,
        Css
    }
}
