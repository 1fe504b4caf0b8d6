using System.Windows.Documents;
using XAMLUtilities.RtfSerialization;

namespace XAMLUtilities.UIHelpers.Interfaces
{
    /// <summary>
    /// This interface is implemented by objects that need to configure the complete value of a host section.
    /// </summary>
    public interface IInitializeTextHost
    {
        /// <summary>
        /// Called before any content is generated for the control
        /// </summary>
        /// <param name="host">Host section to initialize, generally takes a defensive copy of the contents of this host section.</param>
        /// <param name="options">Options used to initialize the host</param>
        Section InitializeHost(Section host, SummaryOptions options);
    }
}
