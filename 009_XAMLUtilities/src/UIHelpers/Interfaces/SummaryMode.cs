namespace XAMLUtilities.UIHelpers.Interfaces
{
    /// <summary>
    /// Modes run from least to most content, and Summary is the zero value, so an unset mode gives
    /// the shortest output. Nesting rules differ by mode: Summary checks only
    /// SummaryOptions.AllowNesting, while DetailedSummary and Export check
    /// SummaryOptions.MaximumRecursion against the current depth. For example, with
    /// MaximumRecursion of 2, nested summary objects render at depths 0 and 1 but not at 2. Adding
    /// a mode means deciding which of these two rules it follows.
    /// </summary>
    public enum SummaryMode
    {
        /// <summary>
        /// Renders a bulletted list containing basic information, similar to the tooltip for this state. 
        /// 
        /// Notable Behaviors:
        ///  - (<see cref="IValue"/> Objects)
        ///   - Renders value object's header
        ///  - (<see cref="ICreateSummary"/> Objects)
        ///   - Only invokes render on <see cref="ICreateSummary"/> objects if <see cref="SummaryOptions.AllowNesting"/> is true.
        /// </summary>
        Summary,

        /// <summary>
        /// Renders a list containing all information, similar to the <see cref="Summary"/> mode, but recurses deeper into complex <see cref="ICreateSummary">summary</see> objects.
        /// 
        /// Notable Behaviors:
        ///  - (<see cref="IValue"/> Objects) 
        ///   - Renders value object's header and content, as if in <see cref="Export"/> mode.
        ///  - (<see cref="ICreateSummary"/> Objects)
        ///   - Only recurse and render <see cref="ICreateSummary"/> objects if <see cref="SummaryOptions.MaximumRecursion"/> is greater than the current recursion depth.
        ///  - (General)
        ///   - Recurses into non-value elements just to render on <see cref="ICreateSummary"/> objects, renders nothing for these types otherwise.
        /// </summary>
        DetailedSummary,

        /// <summary>
        /// Renders a serialization of full content information for the object.
        /// 
        /// Notable Behaviors:
        ///  - (<see cref="IValue"/> Objects)
        ///   - Renders value object's header and content.
        ///  - (<see cref="IDescribedObject"/> Objects)
        ///   - Renders an equivelent description for the <see cref="IDescribedObject.Description"/> of a value, then renders the contents of the value.
        ///  - (<see cref="ICreateSummary"/> Objects)
        ///   - Only recurse and render <see cref="ICreateSummary"/> objects if <see cref="SummaryOptions.MaximumRecursion"/> is greater than the current recursion depth.
        ///  - (General)
        ///   - Recurses into non-value elements just to render on <see cref="ICreateSummary"/> objects, renders nothing for these types otherwise.
        /// </summary>
        Export
    }
}
