/*
 * Wrapper view model contract that exposes its editable components as objects and can clear them.
 */
using System.Collections.Generic;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.Editing.Interfaces
{
    public interface IEditableViewModel : IWrapperViewModel
    {
        IEnumerable<object> EditableComponents { get; }

        void ClearEditableComponents();
    }
}
