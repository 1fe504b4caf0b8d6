/*
 * Builds view models of a configured type by passing the model to that type's constructor, and
 * counts any instance of that type as already being a view model. The generic subclass sets the
 * type from its type argument.
 */
using System;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.ViewModel
{
    public class ViewModelTypeFactory : ViewModelFactoryBase
    {
        private Type viewModelType;

        public Type ViewModelType
        {
            get { return viewModelType; }
            set { this.UpdatePropertyValue<ViewModelTypeFactory, Type>("ViewModelType", ref viewModelType, value); }
        }

        public override bool IsViewModel(object model, IViewModelOwnershipContext context)
        {
            return ViewModelType.IsInstanceOfType(model);
        }

        public override object CreateViewModel(object model, IViewModelOwnershipContext context)
        {
            if (viewModelType.IsInstanceOfType(model))
            {
                return model;
            }

            // Needs a public constructor that takes one argument the model fits; otherwise
            // Activator throws MissingMethodException.
            return Activator.CreateInstance(ViewModelType, model);
        }
    }

    public class ViewModelTypeFactory<TViewModelType> : ViewModelTypeFactory
    {
        public ViewModelTypeFactory()
        {
            this.ViewModelType = typeof(TViewModelType);
        }
    }
}
