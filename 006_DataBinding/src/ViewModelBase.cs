/*
 * A base view model that wraps a model of one type and is owned by an object of another. Setting
 * Model goes through UpdatePropertyValue. OnModelChanged detaches from the old model and then
 * attaches to the new one through overridable hooks. The class also acts as an ownership context
 * by making itself the owner of view models handed to it. It exposes Model untyped for list
 * wrappers, with a type check before reassignment.
 */
using System.Linq.Expressions;
using System.Reflection;
using DataBinding;
using DataBinding.ViewModelFactories;

namespace DataBinding
{
	/// <summary>
	/// Provides a basis for a view model base that wraps another type.
	/// </summary>
	public class ViewModelBase<TModelType, TOwnerType> : BaseOwnedObject<TOwnerType>, IWrapperViewModel, IViewModelOwnershipContext
	{
		#region Constructors

		public ViewModelBase()
		{
		}

		public ViewModelBase(TModelType model)
		{
			Model = model;
		}

		#endregion

		#region Model

		private TModelType model;

		[CallOnChangedMethod(PassOldValue=true)]
		public TModelType Model
		{
			get { return model; }
			set { UpdatePropertyValue<ViewModelBase<TModelType>, TModelType>("Model", ref model, value); }
		}

		/// <summary>
		/// Detaching comes first, so the hooks never see both models attached. AttachToModel reads
		/// the new value from Model.
		/// </summary>
		protected virtual void OnModelChanged(TModelType oldValue)
		{
			if (oldValue != null)
				DetachFromModel(oldValue);
			if (Model != null)
				AttachToModel();
		}

		protected virtual void DetachFromModel(TModelType oldValue)
		{
		}

		protected virtual void AttachToModel()
		{
		}

		#endregion

		#region IViewModelOwnershipContext Members

        public void AssignOwnership(IOwnedObject viewModel)
		{
			// The IOwnedObject setter casts this to the view model's owner type, so that type must
			// accept this object.
			viewModel.Owner = this;
		}

		public virtual IViewModelFactory GetFactory()
		{
			return null;
		}

		#endregion

		#region IWrapperViewModel Members

		object IWrapperViewModel.Model
		{
			get
			{
				return Model;
			}
			set
			{
				Model = (TModelType)value;
			}
		}

		public bool CanWrapModel(object model)
		{
			// Null is not an instance of any type, so a null model gives false.
			return typeof(TModelType).IsInstanceOfType(model);
		}

		#endregion
	}

	/// <summary>
	/// The owner is typed as object, so any owner is accepted.
	/// </summary>
	public class ViewModelBase<TModelType> : ViewModelBase<TModelType, object>
	{
		public ViewModelBase()
		{
		}

		public ViewModelBase(TModelType model) : base(model)
		{
		}
	}
}
