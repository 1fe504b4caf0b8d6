namespace XAMLUtilities.OwnedObjects.Interfaces
{
    /// <summary>
    /// This interface represents an object that knows how to copy a corresponding object into itself
    /// </summary>
    public interface ICopyable
    {
        /// <summary>
        /// This method copies the values in the other object into this object
        /// </summary>
        /// <param name="other">The other object to copy</param>
        void Copy(object other);
    }
}
