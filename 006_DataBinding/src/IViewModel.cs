using System.ComponentModel;

namespace DataBinding
{
    /// <summary>
    /// A view model that notifies changes and can be owned; ownership assignment looks for it
    /// among the DataContexts of a view's ancestors.
    /// </summary>
    public interface IViewModel : INotifyPropertyChanged, IOwnedObject
    {
    }
}
