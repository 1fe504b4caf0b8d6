/*
 * Shortcuts for TemplateViewBase that fill in generic arguments: the owner type defaults to
 * object, and the non-generic form also takes object as the model type.
 */
namespace XAMLUtilities.ViewModel
{
    public class DefaultView<TModelType, TOwnerType> : TemplateViewBase<TModelType, TOwnerType> where TModelType : class where TOwnerType : class
    {
        public DefaultView(){}
        public DefaultView(TModelType model) : base(model){}
    }

    /// <summary>
    /// An object owner type places no constraint on which owner can hold this view.
    /// </summary>
    public class DefaultView<TModelType> : DefaultView<TModelType, object> where TModelType : class
    {
        public DefaultView(){}
        public DefaultView(TModelType model) : base(model){}
    }

    public class DefaultView : DefaultView<object>
    {
        public DefaultView(){}
        public DefaultView(object model) : base(model){}
    }
}
