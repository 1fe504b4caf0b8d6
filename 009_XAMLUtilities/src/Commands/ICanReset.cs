/*
 * Contract for a change-notifying object that can be reset and that describes, confirms and
 * predicts the reset.
 */
using System.ComponentModel;

namespace XAMLUtilities.Commands
{
    public interface ICanReset : INotifyPropertyChanged
    {
        void Reset();
        bool SameAfterReset { get; }
        string ResetDescription { get; }
        string ResetConfirmationString { get; }
    }
}
