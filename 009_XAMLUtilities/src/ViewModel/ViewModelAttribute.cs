/*
 * Abstract attribute base that doubles as an IViewModelFactory and leaves both creation and the
 * already-a-view-model test to subclasses.
 */
using System;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.ViewModel
{
    public abstract class ViewModelAttribute : Attribute, IViewModelFactory
    {
        public abstract object CreateViewModel(object model, IViewModelOwnershipContext context);
        public abstract bool IsViewModel(object model, IViewModelOwnershipContext context);
    }
}
