using XAMLUtilities.OwnedObjects.Interfaces;

namespace XAMLUtilities.ViewModel.Interfaces
{
    /// <summary>
    /// This interface is implemented by objects that can handle assigning and own object contexts for the context.
    /// </summary>
    /// <remarks>
    /// This object fills the role of assigning an owner of objects that are created by the ownership context.
    /// Creation of multiple shared objects that share common settings.
    /// </remarks>
    public interface IViewModelOwnershipContext
    {
        /// <summary>
        /// Assigns ownership to the given object and does not associate it with this context
        /// </summary>
        /// <param name="viewModel">View model to assign ownership to</param>
        void AssignOwnership(IOwnedObject viewModel);

        /// <summary>
        /// Retrieves the associated view model factory
        /// </summary>
        /// <returns>View model factory to generate new viewmodels</returns>
        IViewModelFactory GetFactory();
    }
}
