using XAMLUtilities.NotificationProperties;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.ViewModel
{
	/// <summary>
	/// Abstract base for view-model factories that also provides property-change notification for
	/// their settings.
	/// </summary>
	public abstract class ViewModelFactoryBase : NotifyPropertyChangedBase , IViewModelFactory
	{
		public abstract object CreateViewModel(object model , IViewModelOwnershipContext context);

		public abstract bool IsViewModel(object model , IViewModelOwnershipContext context);
	}
}
