/*
 * Generic wrapper view model: it holds a typed model, is owned by an object of TOwnerType, and
 * adds enable state, a view ID, an optional model factory, commands, ordering and cloning. Most
 * properties store their values in backing fields and read and write them through static
 * PropertyUpdatePropertyData objects. Changing Model goes through OnModelChanged, where subclasses
 * detach from the old model and attach to the new one. Clone creates an instance of the runtime
 * type and then calls Copy to replace its model with a copy.
 */
using System;
using XAMLUtilities.ViewModel.Interfaces;
using System.Windows;
using XAMLUtilities.Attributes;
using XAMLUtilities.GeneralHelpers;
using System.Windows.Markup;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.Editing;
using XAMLUtilities.Editing.Interfaces;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.NotificationProperties.Interfaces;

namespace XAMLUtilities.ViewModel
{
    [ContentProperty("Model")]
    public class ViewModelBase<TModelType, TOwnerType> : BaseOwnedObject<TOwnerType>, IWrapperViewModel<TModelType>, IComparable, ICopyable, ICloneable
        where TModelType : class
        where TOwnerType : class
    {
        public ViewModelBase()
        {
            // New view models start enabled.
            IsEnabled = true;
        }
        public ViewModelBase(TModelType model) : this()
        {
            Model = model;
        }

        private bool _IsEnabled;
        public static PropertyUpdatePropertyData IsEnabledProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ViewModelBase<TModelType, TOwnerType>), "IsEnabled");
        public bool IsEnabled
        {
            get
            {
                return IsEnabledProperty.GetPropertyValue(this, ref _IsEnabled);
            }
            set
            {
                IsEnabledProperty.UpdatePropertyValue(this, ref _IsEnabled, value);
            }
        }

        public virtual object DragModel
        {
            get
            {
                return Model;
            }
        }

        private string viewID;
        public string ViewID
        {
            get
            {
                // An explicitly set ID wins. Otherwise the Name of an INamedObject is used, and
                // failing that the result is null.
                if(viewID != null)
                {
                    return viewID;
                }
                var namedViewModel = this as XAMLUtilities.ViewModel.Interfaces.INamedObject;
                if (namedViewModel != null)
                {
                    return namedViewModel.Name;
                }
                return null;
            }
            set
            {
                this.UpdatePropertyValue<ViewModelBase, string>("ViewID", ref viewID, value);
            }
        }

        private TModelType _Model;
        public static PropertyUpdatePropertyData ModelProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ViewModelBase<TModelType, TOwnerType>), "Model");
        [CallOnChangedMethod(PassOldValue=true)]
		[Lazy]
        public TModelType Model
        {
            get
            {
                return ModelProperty.GetPropertyValue(this, ref _Model);
            }
            set
            {
                ModelProperty.UpdatePropertyValue(this, ref _Model, value);
            }
        }

        private Func<TModelType> _ModelCreator = null;
        public static PropertyUpdatePropertyData ModelCreatorProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ViewModelBase<TModelType, TOwnerType>), "ModelCreator");
        [DependentProperty("Model")]
        public Func<TModelType> ModelCreator
        {
            get
            {
                return ModelCreatorProperty.GetPropertyValue(this, ref _ModelCreator);
            }
            set
            {
                ModelCreatorProperty.UpdatePropertyValue(this, ref _ModelCreator, value);
            }
        }

        /// <summary>
        /// Without a ModelCreator this returns null, since TModelType is a reference type.
        /// </summary>
        public virtual TModelType CreateModel()
        {
            if (ModelCreator != null)
            {
                return ModelCreator();
            }
            return default(TModelType);
        }

        /// <summary>
        /// Detaches from the old model before attaching to the new one. Either step is skipped when
        /// its model is null, so setting Model to null only detaches.
        /// </summary>
        protected virtual void OnModelChanged(TModelType oldValue)
        {
            if (oldValue!= null)
            {
                DetachFromModel(oldValue);
            }
            if (Model != null)
            {
                AttachToModel();
            }
        }

        protected virtual void DetachFromModel(TModelType oldValue)
        {
        }
        protected virtual void AttachToModel()
        {
        }

        public void AssignOwnership(IOwnedObject viewModel)
        {
            viewModel.Owner = this;
        }

        private IViewModelFactory viewModelFactory;
        public IViewModelFactory ViewModelFactory
        {
            get
            {
                return this.viewModelFactory;
            }
            set
            {
                this.UpdatePropertyValue<ViewModelBase<TModelType, TOwnerType>, IViewModelFactory>("ViewModelFactory", ref viewModelFactory, value);
            }
        }

        public virtual IViewModelFactory GetFactory()
        {
            return ViewModelFactory;
        }

        object IWrapperViewModel.Model
        {
            get { return Model; }
            // A value of the wrong type throws InvalidCastException here.
            set { Model = (TModelType) value; }
        }

        public bool CanWrapModel(object model)
        {
            // A null model gives false.
            return typeof(TModelType).IsInstanceOfType(model);
        }

		/// <summary>
		/// Dropped files are passed up to an IViewModel owner; with any other owner they are
		/// ignored.
		/// </summary>
		public virtual void AcceptFileDrop(string[] str_array)
		{
			var view = Owner as IViewModel;
			if (view != null)
			{
				view.AcceptFileDrop(str_array);
			}
		}

		#region ModelAccessor
        object IWrapperViewModel.CreateNewModel()
        {
            return CreateNewModel();
        }

        protected virtual TModelType CreateNewModel()
        {
            // A string has no parameterless constructor, so the empty string is used instead.
            // Every other model type needs a public parameterless constructor.
            if (typeof(TModelType) == typeof(string))
            {
                return (TModelType)(object)string.Empty;
            }
            return Activator.CreateInstance<TModelType>();
        }
        #endregion
        #region Comparable
        int IComparable.CompareTo(object obj)
        {
            var other = obj as ViewModelBase<TModelType, TOwnerType>;
            // A null or differently typed object, or one without a model, sorts before this one
            // because the result is 1.
            if (other != null && other.Model != null)
            {
                return CompareModelTo(other.Model);
            }
            return 1;
        }
        /// <summary>
        /// Uses the model's own IComparable when it has one, otherwise compares hash codes; with no
        /// model the result is -1.
        /// </summary>
        public virtual int CompareModelTo(TModelType other)
        {
            var comparable = Model as IComparable;
            if (comparable != null)
            {
                return comparable.CompareTo(other);
            }
            if (this.Model != null)
            {
                return ((TModelType)Model).GetHashCode().CompareTo(other.GetHashCode());
            }
            return -1;
        }
		#endregion
		#region Copyable
		/// <summary>
		/// The other object must be an IWrapperViewModel. Its model is copied only if it is a
		/// TModelType, and its factory is taken in either case.
		/// </summary>
		public virtual void Copy(object other)
		{
			var wrapperViewModel = other as IWrapperViewModel;
			var otherModel = wrapperViewModel.Model as TModelType;
			if (otherModel != null)
			{
				this.Model = (TModelType)otherModel.Clone(null);
			}
			this.ViewModelFactory = wrapperViewModel.GetFactory();
		}

        /// <summary>
        /// The new instance first receives this model through its constructor, and Copy then
        /// replaces it with a cloned copy.
        /// </summary>
        public virtual object Clone()
        {
            var clone = InstantiateClone();
            clone.Copy(this);
            return clone;
        }

        protected virtual ICopyable InstantiateClone()
        {
            // The runtime type must have a constructor that takes the model.
            return Activator.CreateInstance(this.GetType(), this.Model) as ICopyable;
        }
        #endregion

        private ObservableList<CommandView> _ViewModelCommands;
        /// <summary>
        /// Registered against the non-generic ViewModelBase type rather than this generic type.
        /// </summary>
        public static PropertyUpdatePropertyData ViewModelCommandsProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ViewModelBase), "ViewModelCommands");
        [OwnedList]
        [Lazy]
        public ObservableList<CommandView> ViewModelCommands
        {
            get
            {
				return ViewModelCommandsProperty.GetPropertyValue(this, ref _ViewModelCommands);
            }
            set
            {
				ViewModelCommandsProperty.UpdatePropertyValue(this, ref _ViewModelCommands, value);
            }
        }
    }
}
