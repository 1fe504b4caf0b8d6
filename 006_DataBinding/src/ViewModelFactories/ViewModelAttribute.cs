using System;

namespace DataBinding.ViewModelFactories
{
	/// <summary>
	/// Attribute placed on a model or context type to supply the factory that wraps it.
	/// </summary>
	public abstract class ViewModelAttribute : Attribute, IViewModelFactory
	{
		/// <summary>
		/// Creates a view models that wraps the model.
		/// </summary>
		public abstract object CreateViewModel(object model, IViewModelOwnershipContext context);

		/// <summary>
		/// Determines if a model is a supported type for this ViewModelAttribute.
		/// Returns true if the model is supported by this object.
		/// </summary>
		public abstract bool IsViewModel(object model, IViewModelOwnershipContext context);
	}
}
