using System;
using System.Windows;
using XAMLUtilities.Attributes;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.State.Interfaces;
using XAMLUtilities.ViewModel;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.WeakReferenceUtilities;

namespace XAMLUtilities.State
{
    /// <summary>
    /// StateBase provides additional required functionality 
    /// </summary>
    public class StateBase : ViewModelBase, IState
    {

        /// <summary>
        /// Shared metadata keys through which StateDescription and Loaded read and raise changes.
        /// </summary>
        public static PropertyUpdatePropertyData StateDescriptionProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(StateBase), "StateDescription");

        public static PropertyUpdatePropertyData LoadedProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(StateBase), "Loaded");

        private string _StateDescription;

        public string StateDescription 
        { 
            get
            { 
                return StateDescriptionProperty.GetPropertyValue<string>(this, ref _StateDescription);
            }
            set
            {
                StateDescriptionProperty.UpdatePropertyValue<string>(this, ref _StateDescription, value);
            }
        }

        private string stateHeader;
        public string StateHeader
        {
            get { return stateHeader; }
            set { this.UpdatePropertyValue(ref stateHeader, value); }
        }

        private bool loading;
        /// <summary>
        /// CallOnChangedMethod routes changes to OnLoadingChanged, which keeps the WeakEventHelpers
        /// purge suspended while loading.
        /// </summary>
        [CallOnChangedMethod()]
        public bool Loading
        {
            get { return loading; }
            set { this.UpdatePropertyValue(ref loading, value); }
        }

        private bool _Loaded;
        public bool Loaded
        {
            get
            {
                return LoadedProperty.GetPropertyValue<bool>(this, ref _Loaded);
            }
            set
            {
                LoadedProperty.UpdatePropertyValue<bool>(this, ref _Loaded, value);
            }
        }
        protected void OnLoadingChanged()
        {
            WeakEventHelpers.SuspendPurge = Loading;
        }


        /// <summary>
        /// creator runs through delegate BeginInvoke on a thread-pool thread. The callback sets
        /// Loaded before Loading is false, so a listener that sees Loading end already sees Loaded
        /// true when creator completed without an exception.
        /// </summary>
        protected void Load(Action creator)
        {
            Loading = true;
            // Captured but not used afterwards.
            var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            // EndInvoke observes an exception thrown by creator; Loaded is only set when it succeeded.
            creator.BeginInvoke((ar) =>
            {
                // ASSUME THAT WE'RE IN THE BACKGROUND THREAD that called creator here!
                // Don't dispatch back to the dispatcher here!!!!
                bool succeeded = false;
                try
                {
                    creator.EndInvoke(ar);
                    succeeded = true;
                }
                catch (Exception)
                {
                    succeeded = false;
                }
                if (succeeded)
                    Loaded = true;
                Loading = false;
            }, null);
        }

        /// <summary>
        /// Returns true to allow closing. save may be set to ask the caller to save.
        /// </summary>
        public virtual bool ConfirmClose(ref bool? save)
        {
            return true;
        }

        /// <summary>
        /// PreLoad is a hook that provides the opportunity to pre-load before setting the state
        /// the CurrentState just before it is set..
        /// </summary>
        public virtual void PreLoad()
        {
        }


        /// <summary>
        /// ChangeState provides the common view data required to create a 
        /// CommandView for the StateControl to use when generating controls.  It
        /// simply provides a default view for the State.  It uses the data 
        /// that's available in State to fill in the CommandView name/description
        /// </summary>
        public virtual CommandView ChangeState
        {
            get
            {
                object icon = null;
                var stateIcon = this as IHasIcon;
                if (stateIcon != null)
                    icon = stateIcon.Icon;
                // Requires an owner implementing IHaveState. The state is passed as the command
                // parameter, and the description falls back to the header.
                return new CommandView(this.GetOwner<IHaveState>().ChangeStateCommand)
                {
                    Parameter = this,
                    Name = StateHeader,
                    Description = StateDescription ?? StateHeader,
                    Icon = icon
                };
            }
        }
    }

}
