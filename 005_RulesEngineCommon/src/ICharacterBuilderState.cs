using D20RulesEngine;

namespace RulesEngineCommon
{
    /// <summary>
    /// This interface is for properties that are related to character building, that is they should respond
    /// to events related to the in-progress new character. Such properties include auto levelup, critter view mode,
    /// etc. In order to facilitate multiple instance loading, we can't directly access the legacy static containers
    /// everywhere.
    /// </summary>
    public interface ICharacterBuilderState : IRulesEnginePropertyWrapper
    {
        /// <summary>
        /// The workspace of this builder instance. Wrappers reach it through Builder rather than
        /// through static state.
        /// </summary>
        D20Workspace Workspace { get; }
        void MakeDirty();
        void Update(bool quickUpdate, bool isNewChar);
        CharacterBuilderData CharacterData { get; }
        unsafe void InfoViewer(RulesElement* elem);
        unsafe void ConcatViewer(RulesElement* elem);
    }
}
