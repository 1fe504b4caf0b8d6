using DataBinding;

namespace RulesEngineCommon
{
    /// <summary>
    /// Anything you can equip loot onto (armor, weapons, currently) will need to provide this interface.
    /// Imagine that as the containers span more than armor and weapons, this interface will be revised
    /// in the future (or renamed, and the other implementers refactored to pass along this property).
    /// </summary>
    public interface IEquippedLootSlotOwner : IRulesEnginePropertyWrapper
    {
        /// <summary>
        /// Loot equipped on this owner, each item exposed as its own property wrapper.
        /// </summary>
        ObservableList<IRulesEnginePropertyWrapper> EquippedLoot { get; }
    }
}
