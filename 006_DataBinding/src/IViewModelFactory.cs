/*
 * Checks whether a model is already a view model, or wraps it in one.
 */
namespace DataBinding
{
    public interface IViewModelFactory
    {
        bool IsViewModel(object model, IViewModelOwnershipContext context);
        object CreateViewModel(object model, IViewModelOwnershipContext context);
    }
}
