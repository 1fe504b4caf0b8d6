/*
 * View model factories that either wrap a model in a view model or recognize an object that
 * already is one. CreateViewModel builds the view model, and the typed variants return null for
 * models of the wrong type. IsViewModel reports whether an object counts as a view model of this
 * factory. The variants work by model type, by view model type, by string alignment, or through
 * caller-supplied delegates.
 */
using System;
using System.Windows;

namespace DataBinding
{
    public class StringView : ViewModelBase<string>
    {
        public StringView() { }
        public StringView(string model) : base(model) { }

        TextAlignment alignment;
        public TextAlignment Alignment
        {
            get { return alignment; }
            set { this.UpdatePropertyValue("Alignment", ref alignment, value); }
        }
    }

    public abstract class ViewModelFactoryBase<TModelType> : ViewModelFactoryBase
    {
        protected abstract object CreateViewModel(IViewModelOwnershipContext context, TModelType model);
        public sealed override object CreateViewModel(object model, IViewModelOwnershipContext context)
        {
            // A null model fails the is-test, so it also gives null.
            if (model is TModelType)
                return CreateViewModel(context, (TModelType)model);
            return null;
        }
    }

    public class StringViewFactory : ViewModelFactoryBase<string>
    {
        public StringViewFactory()
        {
            Alignment = TextAlignment.Left;
        }
        public TextAlignment Alignment { get; set; }

        protected override object CreateViewModel(IViewModelOwnershipContext context, string model) =>
            new StringView(model) { Alignment = Alignment };

        public override bool IsViewModel(object model, IViewModelOwnershipContext context)
        {
            StringView sm = model as StringView;
            // Only a StringView with this factory's Alignment counts, so factories with different
            // alignments do not claim each other's views.
            if (sm == null || sm.Alignment != Alignment) return false;
            return true;
        }
    }

    public class ViewModelTypeFactory : ViewModelFactoryBase
    {
        Type viewModelType;
        public Type ViewModelType
        {
            get { return viewModelType; }
            set { this.UpdatePropertyValue("ViewModelType", ref viewModelType, value); }
        }

        public override bool IsViewModel(object model, IViewModelOwnershipContext context) 
            => ViewModelType.IsInstanceOfType(model);

        public override object CreateViewModel(object model, IViewModelOwnershipContext context)
        {
            // A model already of ViewModelType passes through unchanged; otherwise ViewModelType
            // needs a public constructor that takes the model.
            if (viewModelType.IsInstanceOfType(model)) return model;
            return Activator.CreateInstance(ViewModelType, model);
        }
    }

    public class ViewModelTypeFactory<TViewModelType> : ViewModelTypeFactory
    {
        public ViewModelTypeFactory()
        {
            ViewModelType = typeof(TViewModelType);
        }
    }

    public class DelegateViewModelFactory<TModelType> : ViewModelFactoryBase
    {
        Func<TModelType, object> creator;
        public Func<TModelType, object> Creator
        {
            get { return creator; }
            set { this.UpdatePropertyValue("Creator", ref creator, value); }
        }
        
        public override object CreateViewModel(object model, IViewModelOwnershipContext context)
        {
            // Models of other types give null without calling Creator.
            if (typeof(TModelType).IsInstanceOfType(model))
                return Creator((TModelType)model);
            return null;
        }

        Func<object, bool> test;
        public Func<object, bool> Test
        {
            get { return test; }
            set { this.UpdatePropertyValue("Test", ref test, value); }
        }

        /// <summary>
        /// With no Test set, no object is recognized as a view model.
        /// </summary>
        public override bool IsViewModel(object model, IViewModelOwnershipContext context) 
            => Test != null && Test(model);
    }
}
