using XAMLUtilities.OwnedObjects.Interfaces;
using System.Windows.Documents;
using System.ComponentModel;

namespace XAMLUtilities.ViewModel.Interfaces
{
    /// <summary>
    /// This interface is implemented by an object that needs to document additonal information about itself
    /// </summary>
    public interface ISupportInfo : IOwnedObject, INotifyPropertyChanged, INamedObject
    {
        /// <summary>
        /// Info header
        /// </summary>
        Inline Header
        { get; }

        /// <summary>
        /// Additonal info about the header
        /// </summary>
        object InfoObject
        { get; }
    }
}
