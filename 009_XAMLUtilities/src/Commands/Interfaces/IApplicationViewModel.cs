/*
 * Application-level view model contract that exposes saving and an InfoView.
 */
using XAMLUtilities.ViewModel;

namespace XAMLUtilities.Commands.Interfaces
{
    public interface IApplicationViewModel
    {
        void Save();
        InfoView InfoView { get; }
    }
}
