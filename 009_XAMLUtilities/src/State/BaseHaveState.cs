/*
 * A view model base that can host a state object through IHaveState. It exposes CurrentState, the
 * command that changes it, and a HostState flag. Each property keeps its value in a private field
 * and routes reads and writes through a static PropertyUpdatePropertyData, passing the field by
 * ref. That descriptor is registered for this closed generic type under the property's name. The
 * shorter generic form and the non-generic class only fill in object for the remaining type
 * arguments and forward their constructors.
 */
using System.Windows.Input;
using XAMLUtilities.Attributes;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.State.Interfaces;
using XAMLUtilities.ViewModel;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.State
{
    public class BaseHaveState<TModelType, TOwnerType> : ViewModelBase<TModelType, TOwnerType>, IHaveState
        where TModelType : class
        where TOwnerType : class
    {
        public BaseHaveState()
            : base()
        {
        }

        public BaseHaveState(TModelType model) : base(model) 
        { 
        }

        /// <summary>
        /// This is a static field of a generic class, so each closed BaseHaveState&lt;TModelType,
        /// TOwnerType&gt; gets its own descriptor, registered with that closed type.
        /// </summary>
        public static PropertyUpdatePropertyData CurrentStateProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(BaseHaveState<TModelType, TOwnerType>), "CurrentState");

        private object _CurrentState;
        [CallOnChangedMethod()]
        public object CurrentState
        {
            get
            {
                return CurrentStateProperty.GetPropertyValue<object>(this, ref _CurrentState);
            }
            set
            {
                CurrentStateProperty.UpdatePropertyValue<object>(this, ref _CurrentState, value);
            }
        }

        protected virtual void OnCurrentStateChanged()
        {
        }


        /// <summary>
        /// The string matches the property name and has to be kept in step if the property is
        /// renamed.
        /// </summary>
        public static PropertyUpdatePropertyData ChangeStateCommandProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(BaseHaveState<TModelType, TOwnerType>), "ChangeStateCommand");

        private ICommand _ChangeStateCommand;
        [Lazy, OwnedObject, NameObject]
        public ICommand ChangeStateCommand
        {
            get
            {
                return ChangeStateCommandProperty.GetPropertyValue<ICommand>(this, ref _ChangeStateCommand);
            }
            set
            {
                ChangeStateCommandProperty.UpdatePropertyValue<ICommand>(this, ref _ChangeStateCommand, value);
            }
        }

        /// <summary>
        /// Builds a new ChangeStateCommand on each call. The ChangeStateCommand property itself
        /// stores whichever command it is given.
        /// </summary>
        protected ICommand CreateChangeStateCommand()
        {
            return new ChangeStateCommand();
        }

        public static PropertyUpdatePropertyData HostStateProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(BaseHaveState<TModelType, TOwnerType>), "HostState");

        /// <summary>
        /// The field starts true, so an instance reports that it hosts state until it is set
        /// otherwise.
        /// </summary>
        private bool _HostState = true;
        public bool HostState
        {
            get
            {
                return HostStateProperty.GetPropertyValue<bool>(this, ref _HostState);
            }
            set
            {
                // Here the type argument is inferred as bool from the field, while the other
                // accessors name it explicitly.
                HostStateProperty.UpdatePropertyValue(this, ref _HostState, value);
            }
        }
    }

    /// <summary>
    /// Fixes the owner type to object and forwards both constructors.
    /// </summary>
    public class BaseHaveState<TModelType> : BaseHaveState<TModelType, object>
        where TModelType : class
    {
        public BaseHaveState()
        {
        }
        public BaseHaveState(TModelType model) : base(model) 
        { 
        }
    }

    /// <summary>
    /// Fixes the model type to object as well, for view models that need no typed model or owner.
    /// </summary>
    public class BaseHaveState : BaseHaveState<object>
    {
        public BaseHaveState()
        {
        }
        public BaseHaveState(object model) : base(model)
        { 
        }
    }
}
