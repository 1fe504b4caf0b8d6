using System.ComponentModel;
using XAMLUtilities.OwnedObjects.Interfaces;

namespace XAMLUtilities.ViewModel.Interfaces
{
    /// <summary>
    /// This interface is implemented by viewmodels that can wrap another object model
    /// </summary>
    public interface IWrapperViewModel : IViewModel, IViewModelOwnershipContext
    {
        /// <summary>
        /// Determines if the view model can wrap the model.
        /// </summary>
        /// <param name="model">Object to check</param>
        /// <returns>True: can wrap false: otherwise</returns>
        bool CanWrapModel(object model);

        /// <summary>
        /// Used to change the model that is represented by this view model
        /// </summary>
        object Model
        { get; set; }

        /// <summary>
        /// Creates a new copy of the current model from defaults
        /// </summary>
        /// <returns>Model, assumes that it will be set to make this model live</returns>
        object CreateNewModel();
    }

    /// <summary>
    /// This interface is implemented by viewmodels that can wrap another object model
    /// </summary>
    /// <typeparam name="TModelType">The type of model that this is implemented for</typeparam>
    public interface IWrapperViewModel<TModelType> : IWrapperViewModel, IViewModel, IViewModelOwnershipContext, IOwnedObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Used to change the model that is represented by this view model
        /// </summary>
        new TModelType Model
        { get; set; }
    }
}
