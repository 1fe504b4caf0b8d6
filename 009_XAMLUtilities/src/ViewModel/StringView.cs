/*
 * Wraps a string as a view model with text alignment, weight and size, and provides factories that
 * create such views from plain strings. The generic factory base checks the model's type before
 * calling the typed overload. The string factory stamps its own alignment on each view it creates
 * and recognizes only views with that alignment.
 */
using System.Windows;
using XAMLUtilities.NotificationProperties;

namespace XAMLUtilities.ViewModel
{
    public class StringView: ViewModelBase<string>
    {
        public StringView()
        {
        }

        public StringView(string model) : base(model)
        {
        }

        public TextAlignment Alignment
        {
            get { return alignment; }
            set { this.UpdatePropertyValue("Alignment", ref alignment, value); }
        }
        TextAlignment alignment;

        public FontWeight FontWeight
        {
            get { return fontWeight; }
            set { this.UpdatePropertyValue("FontWeight", ref fontWeight, value); }
        }
        FontWeight fontWeight = FontWeights.Normal;

        public double FontSize
        {
            get { return fontSize; }
            set { this.UpdatePropertyValue("FontSize", ref fontSize, value); }
        }
        /// <summary>
        /// Starts at 12 with FontWeight Normal, so views made by the factory, which set only
        /// Alignment, show that size and weight.
        /// </summary>
        double fontSize = 12;
    }

    public abstract class ViewModelFactoryBase<TModelType> : ViewModelFactoryBase
    {
        /// <summary>
        /// A null or wrongly typed model fails the is check and yields null, so the typed overload
        /// never sees one.
        /// </summary>
        public override sealed object CreateViewModel(object model, XAMLUtilities.ViewModel.Interfaces.IViewModelOwnershipContext context)
        {
            if (model is TModelType)
            {
                return CreateViewModel(context, (TModelType)model);
            }

            return null;
        }

        protected abstract object CreateViewModel(XAMLUtilities.ViewModel.Interfaces.IViewModelOwnershipContext context, TModelType model);
    }
    
    public class StringViewFactory: ViewModelFactoryBase<string>
    {
        public StringViewFactory()
        {
            this.Alignment = TextAlignment.Left;
        }

        protected override object CreateViewModel(XAMLUtilities.ViewModel.Interfaces.IViewModelOwnershipContext context, string model)
        {
            return new StringView(model) { Alignment = this.Alignment }; 
        }

        /// <summary>
        /// Example: a factory with Alignment Center accepts a StringView aligned Center but rejects
        /// one aligned Left, and it rejects anything that is not a StringView.
        /// </summary>
        public override bool IsViewModel(object model, XAMLUtilities.ViewModel.Interfaces.IViewModelOwnershipContext context)
        {
            StringView sv = model as StringView;
            
            if (sv == null || sv.Alignment != this.Alignment)
            {
                return false;
            }

            return true;
        }

        public TextAlignment Alignment { get; set; }
    }

}
