/*
 * A change-notifying view model that wraps a settable model it can test for.
 */
using System.ComponentModel;

namespace DataBinding
{
    public interface IWrapperViewModel : IViewModel, INotifyPropertyChanged
    {
        bool CanWrapModel(object model);
        object Model { get; set; }
    }
}
