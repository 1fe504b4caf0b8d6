using System.ComponentModel;

namespace XAMLUtilities.ViewModel.Interfaces
{
    /// <summary>
    /// Allows summary controls to gain a quick description from custom objects.
    /// </summary>
    public interface IDescribedObject
    {
        /// <summary>
        /// Descriptive information about this specific object.
        /// </summary>
        string Description { get; }
    }
}
