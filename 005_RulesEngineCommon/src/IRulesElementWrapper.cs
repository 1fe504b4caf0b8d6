using System.Linq;
using D20RulesEngine;

namespace RulesEngineCommon
{
    /// <summary>
    /// This interface represents the ability to wrap a raw rules element.
    /// In particular, consumers can see the rules element that this property may deal with,
    /// but are cut off from the rest of the workspace.
    /// </summary>
    public interface IRulesElementWrapper
    {
        /// <summary>
        /// Raw pointer into the rules engine. Consumers get this element only, not the workspace.
        /// </summary>
        unsafe RulesElement* Element { get; }
        unsafe RulesElement* ExtraInfoElement { get; }
    }
}
