using System.ComponentModel;

namespace XAMLUtilities.OwnedObjects.Interfaces
{
    /// <summary>
    /// This interface is implemented by objects that are owned by other objects.
    /// </summary>
    public interface IOwnedObject : INotifyPropertyChanged
    {
        /// <summary>
        /// This field represents the owner of this object
        /// </summary>
        object Owner
        { get; set; }
    }
}
