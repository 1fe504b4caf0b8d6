namespace RulesEngineCommon
{
    /// <summary>
    /// Wraps a logical unit (e.g. a character) or pseudo-element (e.g. a choice), allowing consistent
    /// update and retrieval of properties.
    /// The string getter is on the object itself in cases where a character has multiple values
    /// for the same key (e.g. multi-specialty wizard), but the object with the same backing rules
    /// element will expose the same getter in that case. This allows the object itself to cache
    /// the [set and] retrieve a property's associated rules element for updates.
    /// </summary>
    public interface IRulesEnginePropertyWrapper
    {
        ICharacterBuilderState Builder { get; }
        /// <summary>
        /// While true, dependent refreshes are skipped; for example, D20Char then does not rebuild
        /// its thumbnail from its setters.
        /// </summary>
        bool SuspendDirty { get; set; }
        void Update();
    }
}
