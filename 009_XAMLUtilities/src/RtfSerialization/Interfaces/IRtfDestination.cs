using System.Collections;

namespace XAMLUtilities.RtfSerialization.Interfaces
{
    /// <summary>
    /// This interface represents a rtf block destination
    /// </summary>
    public interface IRtfDestination
    {
        /// <summary>
        /// The list of items that apply to this rtf destination
        /// </summary>
        IList Items
        { get; }
    }
}
