using System.Windows.Input;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.ViewModel;
using System.ComponentModel;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.State.Interfaces
{
    /// <summary>
    /// Interface displays the relevant info about the currently active <see cref="State"/>
    /// </summary>
    public interface IHaveState : IViewModel, IOwnedObject, INotifyPropertyChanged
    {
        /// <summary>
        /// The state of the currently active <see cref="State"/>
        /// </summary>
        object CurrentState
        { get; set; }

        /// <summary>
        /// Command that changes the <see cref="CurrentState"/>
        /// </summary>
        ICommand ChangeStateCommand
        { get; }

        /// <summary>
        /// Represents whether this object fills the role of holding the state for the owner object.
        /// </summary>
        bool HostState
        { get; }
    }

    /// <summary>
    /// This interface is implemented by objects that keep a reference to a state tracker.
    /// </summary>
    public interface IHaveStateTracker
    {
        /// <summary>
        /// Reference to the current state tracker
        /// </summary>
        IHaveState StateTracker
        { get; }
    }
}
