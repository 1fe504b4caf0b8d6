/*
 * Combines ICommand with the name, icon and property-change contracts, and adds a description, a
 * CloneParameter flag and FireCanExecuteChanged.
 */
using System.Windows.Input;
using System.ComponentModel;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.Commands.Interfaces
{
    public interface INamedCommand : ICommand, INamedObject, IHasIcon, INotifyPropertyChanged
    {
        string Description { get; set; }
        void FireCanExecuteChanged();
        bool CloneParameter { get; set; }
    }
}
