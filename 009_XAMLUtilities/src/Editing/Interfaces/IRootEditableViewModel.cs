/*
 * Top-level editable view model that gives edit state per transaction command and an edit host,
 * commits or reverts changes, and references another root as ThingToEdit.
 */
using XAMLUtilities.State.Interfaces;
using XAMLUtilities.Commands.Interfaces;

namespace XAMLUtilities.Editing.Interfaces
{
    public interface IRootEditableViewModel : IEditableViewModel
    {
        IHaveState GetEditState(ITransactionCommand command);

        IHaveState GetEditHost();

        void CommitChanges();
        void RevertChanges();

        IRootEditableViewModel ThingToEdit { get; set; }

        bool IsEditing { get; }
    }
}
