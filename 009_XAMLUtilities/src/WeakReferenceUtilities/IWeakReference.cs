namespace XAMLUtilities.WeakReferenceUtilities
{
    /// <summary>
    /// This interface represents a weak reference
    /// </summary>
    public interface IWeakReference
    {
        /// <summary>
        /// Represents if the target is still alive
        /// </summary>
        bool IsAlive
        { get; }

        /// <summary>
        /// Target of the weak reference
        /// </summary>
        object Target
        { get; }
    }
}
