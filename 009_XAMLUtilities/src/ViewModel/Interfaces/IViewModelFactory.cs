namespace XAMLUtilities.ViewModel.Interfaces
{
    /// <summary>
    /// This interface is implemented by factories that can create <see cref="IViewModel"/> objects
    /// </summary>
    public interface IViewModelFactory
    {
        /// <summary>
        /// Checks if this factory can create a view model for the given model with the current context
        /// </summary>
        /// <param name="model">Model to check if we can factory a view model for</param>
        /// <param name="context">Ownership context of the factoried object.</param>
        /// <returns>True: this factory can create the given model false: otherwise</returns>
        bool IsViewModel(object model, IViewModelOwnershipContext context);

        /// <summary>
        /// Creates a view model for the given model with the current context
        /// </summary>
        /// <param name="model">Model to create a view model for</param>
        /// <param name="context">Context that we are creating the view model for</param>
        /// <returns>View model wrapper for that object, this should be assigned ownership but not added to the context</returns>
        object CreateViewModel(object model, IViewModelOwnershipContext context);
    }
}
