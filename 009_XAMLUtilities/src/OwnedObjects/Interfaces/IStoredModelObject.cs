using System.ComponentModel;
using System.Windows;

namespace XAMLUtilities.OwnedObjects.Interfaces
{
    /// <summary>
    /// This interface is implemented by objects that track whether they are official.
    /// </summary>
    public interface IStoredModelObject : INotifyPropertyChanged
    {
        /// <summary>
        /// This field represents whether the object is official.
        /// </summary>
        bool IsOfficial
        { get; set; }
    }
}
