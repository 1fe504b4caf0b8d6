/*
 * Supplies a view model factory and assigns owners to the view models it creates.
 */
namespace DataBinding
{
    public interface IViewModelOwnershipContext
    {
        void AssignOwnership(IOwnedObject viewModel);
        IViewModelFactory GetFactory();
    }
}
