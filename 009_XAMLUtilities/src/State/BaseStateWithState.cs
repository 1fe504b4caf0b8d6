/*
 * A state that itself hosts a nested current state, plus the command that switches states. Its
 * ChangeStateCommand is created on construction. CurrentState is filled lazily by
 * PopulateDefaultCurrentState, and close confirmation is passed to the current state when that
 * state is an IState. ChangeStateCommand takes the target state as its parameter and assigns it to
 * its owner's CurrentState. A state that is still loading after PreLoad is applied only once its
 * Loading turns false.
 */
using System.Windows;
using System.Windows.Input;
using XAMLUtilities.Attributes;
using XAMLUtilities.Commands;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.State.Interfaces;

namespace XAMLUtilities.State
{
    public class BaseStateWithState : StateBase, IHaveState
    {
        public BaseStateWithState()
        {
            ChangeStateCommand = new ChangeStateCommand();
        }

        private object currentState;
        [CallOnChangedMethod]
        public object CurrentState
        {
            get
            {
                // The hook runs on every read while the value stays null. Nothing is cached unless
                // the hook actually sets a state.
                if (currentState == null)
                    PopulateDefaultCurrentState();
                return currentState;
            }
            set { this.UpdatePropertyValue(ref currentState, value); }
        }

        public bool HostState
        {
            // This type always hosts its state.
            get { return true; }
        }

        public override bool ConfirmClose(ref bool? save)
        {
            // The nested state decides whether to close. Without an IState, StateBase's answer,
            // true, is used.
            var liveState = CurrentState as IState;
            if (liveState != null)
                return liveState.ConfirmClose(ref save);
            return base.ConfirmClose(ref save);
        }

        protected virtual void PopulateDefaultCurrentState()
        {
        }

        protected virtual void OnCurrentStateChanged()
        {
            if (CurrentState != null)
                XAMLUtilities.ViewModel.InfoPopupView.ShowInfoPopup(CurrentState as ViewModel.Interfaces.IViewModel);
        }

        private ICommand changeStateCommand;
        [OwnedObject()]
        public ICommand ChangeStateCommand
        {
            get { return changeStateCommand; }
            // The setter is private, and in this file only the constructor assigns it.
            private set { this.UpdatePropertyValue(ref changeStateCommand, value); }
        }
    }

    public class ChangeStateCommand : CommandBase<object>
    {
        private readonly object loadingLock = new object();
        private bool loadingState;
        public bool LoadingState
        {
            get { return loadingState; }
            set { this.UpdatePropertyValue(ref loadingState, value); }
        }

        protected override void ExecuteOverride(object parameter)
        {
            // While a state is loading, every further execute is ignored, even one for a different
            // state.
            if (LoadingState) 
                return;
            var state = parameter as IState;
            if (state != null)
            {
                state.PreLoad();
                // Loading is checked after PreLoad, which may be what started the load.
                if (state.Loading)
                {
                    LoadingState = true;
                    // The handler is subscribed before Loading is read again. If loading finished
                    // in between, no event will come, so the handler is called by hand.
                    state.PropertyChanged += state_PropertyChanged;
                    if (!state.Loading)
                        state_PropertyChanged(state, new System.ComponentModel.PropertyChangedEventArgs("Loading"));
                    return;
                }
            }

            // A parameter that is not an IState, or a state that is already loaded, is applied at
            // once to the owner's CurrentState.
            this.GetOwner<IHaveState>().CurrentState = parameter;
        }

        void state_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Loading")
                return;
            var state = sender as IState;
            if (state != null && !state.Loading)
            {
                // StateBase.Load clears Loading from a thread-pool callback, so the hand call and
                // the real event can race. The lock and the LoadingState check let only one of
                // them unsubscribe and apply the state.
                lock (loadingLock)
                {
                    if (!LoadingState)
                        return;
                    state.PropertyChanged -= state_PropertyChanged;
                    LoadingState = false;
                }
                // This assignment runs outside the lock, on whichever thread raised the change.
                this.GetOwner<IHaveState>().CurrentState = sender;
            }
        }
    }
}
