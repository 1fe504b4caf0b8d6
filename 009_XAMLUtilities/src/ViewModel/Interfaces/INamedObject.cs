namespace XAMLUtilities.ViewModel.Interfaces
{
    /// <summary>
    /// Represents an object that has a name.
    /// </summary>
    public interface INamedObject
    {
        /// <summary>
        /// Returns the specific name of this object in the model.
        /// </summary>
        string Name { get; set; }
    }
}
