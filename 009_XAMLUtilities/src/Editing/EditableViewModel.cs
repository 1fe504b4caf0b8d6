/*
 * Base view models for editing a model. They add a Name, a lazily created Header, an InfoObject,
 * and a list of edit components built on demand and owned by the view model. Each property keeps
 * its value in a backing field and reads and writes it through a shared
 * PropertyUpdatePropertyData. Two shorter classes fix the owner type to object and then the model
 * type to INotifyPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.Editing.Interfaces;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.ViewModel.Interfaces;
using System.Windows.Documents;
using XAMLUtilities.ViewModel;
using XAMLUtilities.Selectors;
using XAMLUtilities.Editing;
using XAMLUtilities.Attributes;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.NotificationProperties;

namespace XAMLUtilities.Editing
{
    public abstract class EditableViewModel<TModelType,TOwnerType> : ViewModelBase<TModelType, TOwnerType> ,IEditableViewModel, ISupportInfo
		where TModelType:class
		where TOwnerType : class
    {
		static EditableViewModel()
		{
			// Registers Header as a dependent property on the Owner property's stores for this
			// type.
			OwnerProperty.AddPropertyStores(
				typeof(EditableViewModel<TModelType, TOwnerType>), new DependentPropertyAttribute("Header"));
		}
        public EditableViewModel()
        {
        }
        public EditableViewModel(TModelType model)
            : base(model)
        {
        }
        public EditableViewModel(string name, TModelType model)
            : this(model)
        {
			Name = name;
        }

		private string _Name;
		public static PropertyUpdatePropertyData NameProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(EditableViewModel<TModelType, TOwnerType>), "Name");
		public string Name
		{
			get
			{
				return NameProperty.GetPropertyValue(this, ref _Name);
			}
			set
			{
				NameProperty.UpdatePropertyValue(this, ref _Name, value);
			}
		}

		private Inline _Header;
		/// <summary>
		/// Registered against the non-generic EditableViewModel type, unlike Name and InfoObject.
		/// </summary>
		public static PropertyUpdatePropertyData HeaderProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(EditableViewModel), "Header");
        [Lazy]
		public Inline Header
		{
			get
			{
				return HeaderProperty.GetPropertyValue(this, ref _Header);
			}
			set
			{
				HeaderProperty.UpdatePropertyValue(this, ref _Header, value);
			}
		}

        public Inline CreateHeader()
        {
            return this.GetHeader();
        }

        
        /// <summary>
        /// Each read builds a new ListViewModel over freshly created components, styled by the
        /// "EditStyle" key.
        /// </summary>
        public virtual object EditableView
        {
            get
            {
                return new ListViewModel(GetEditableComponents(this)) {ItemContainerStyleSelector = new ByKeyStyleSelector("EditStyle")};
            }
        }

        public IEnumerable<object> EditableComponents
        {
            get
            {
                return GetEditableComponents(this);
            }
        }
        
        /// <summary>
        /// Runs CreateEditableComponents again on every enumeration. Each IOwnedObject gets its
        /// Owner set just before it is yielded, so unenumerated items are never touched.
        /// </summary>
        public IEnumerable<object> GetEditableComponents(object owner)
        {
            foreach (var comp in CreateEditableComponents())
            {
                var owned = comp as IOwnedObject;
                if (owned != null)
                {
                    owned.Owner = owner;
                }
                yield return comp;
            }
        }

        public virtual void ClearEditableComponents()
        {
        }

        /// <summary>
        /// Default is no components; subclasses override this to supply editors.
        /// </summary>
        protected virtual IEnumerable<object> CreateEditableComponents()
        {
            yield break;
        }

        private object _InfoObject;
        public static PropertyUpdatePropertyData InfoObjectProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(EditableViewModel<TModelType,TOwnerType>), "InfoObject");
        public object InfoObject
        {
            get
            {
                return InfoObjectProperty.GetPropertyValue(this, ref _InfoObject);
            }
            set
            {
                InfoObjectProperty.UpdatePropertyValue(this, ref _InfoObject, value);
            }
        }
    }

    public abstract class EditableViewModel<TModelType> : EditableViewModel<TModelType, object>
        where TModelType:class
    {
        public EditableViewModel()
        {
        }
        public EditableViewModel(TModelType model)
            : base(model)
        {
        }
        public EditableViewModel(string name, TModelType model) : base(name, model) { }
        
    }
	public abstract class EditableViewModel : EditableViewModel<INotifyPropertyChanged>
	{
		 public EditableViewModel()
        {
        }
        public EditableViewModel(INotifyPropertyChanged model)
            : base(model)
        {
        }
        public EditableViewModel(string name, INotifyPropertyChanged model) : base(name, model) { }

        public static object UseThisPlaceholder = new object();
	}
       
}
