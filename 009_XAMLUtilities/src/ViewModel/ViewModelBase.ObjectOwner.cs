/*
 * Shorthand view model base whose owner type is fixed to object.
 */
namespace XAMLUtilities.ViewModel
{
	public class ViewModelBase<TModelType> : ViewModelBase<TModelType, object>
		where TModelType : class
	{
		public ViewModelBase() { }
		public ViewModelBase(TModelType model) : base(model) { }
	}
}
