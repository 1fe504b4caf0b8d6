using System.Collections.Generic;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.ViewModel;
using System.Windows;
using XAMLUtilities.NotificationProperties;
using System.ComponentModel;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.State.Interfaces
{
    /// <summary>
    /// This interface represents the state of an application.
    /// </summary>
    public interface IApplicationState : IState, IWrapperViewModel, IViewModelOwnershipContext, IHaveState, IViewModel, IOwnedObject, INotifyPropertyChanged
    {
        /// <summary>
        /// List of states that need to be closed before this state can be shut down
        /// </summary>
        ObservableList<IState> StatesToClose
        { get; }
    }
}
