using System.ComponentModel;
using System.Windows;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.ViewModel;

namespace XAMLUtilities.State.Interfaces
{
    /// <summary>
    /// This interface is implemented by pages that can be hosted by an <see cref="IHaveState"/>
    /// </summary>
    public interface IState : INotifyPropertyChanged
    {
        /// <summary>
        /// Header of the state.
        /// </summary>
        string StateHeader
        { get; }

        /// <summary>
        /// Command used to change state.
        /// </summary>
        CommandView ChangeState
        { get; }

        /// <summary>
        /// Represents whether this page is currently loading.
        /// </summary>
        bool Loading
        { get; }

        /// <summary>
        /// Assumes everything is done in the current state of the model, and prepares itself to receive new data.
        /// </summary>
        void PreLoad();

        /// <summary>
        /// Method called when a <see cref="IHaveState"/> makes a closure request.
        /// </summary>
        /// <param name="save">Reference to whether the state should be saved</param>
        /// <returns>True: close successful false: close unsuccessful</returns>
        bool ConfirmClose(ref bool? save);
    }
}
