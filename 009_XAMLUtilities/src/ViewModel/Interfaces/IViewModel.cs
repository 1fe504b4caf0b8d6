using System.ComponentModel;
using XAMLUtilities.OwnedObjects.Interfaces;

namespace XAMLUtilities.ViewModel.Interfaces
{
    /// <summary>
    /// This interface is implemented by a view model of a view that can be associated with a wrapper view model
    /// </summary>
    public interface IViewModel : INotifyPropertyChanged, IOwnedObject
    {
        /// <summary>
        /// Reference to the ID ov this element in the schematic
        /// </summary>
        string ViewID
        { get; set; }

        /// <summary>
        /// Object that the element wants to be dragged if it is dragged
        /// </summary>
        object DragModel
        { get; }

        /// <summary>
        /// Tells the item to accept the given file drop
        /// </summary>
        /// <param name="str_array">File names</param>
        void AcceptFileDrop(string[] str_array);

    }
}
