/*
 * Template view bases that add a notifying Name and Icon to a view model, so the item can be
 * labelled and given an icon wherever it is shown. The generic forms narrow step by step. The
 * one-parameter form fixes the owner type to object, and the plain form also fixes the model type
 * to object.
 */
using XAMLUtilities.ViewModel;
using XAMLUtilities.NotificationProperties;

namespace XAMLUtilities.ViewModel
{
	public class TemplateViewBase<TModelType, TOwnerType> : ViewModelBase<TModelType, TOwnerType>, XAMLUtilities.ViewModel.Interfaces.INamedObject, XAMLUtilities.ViewModel.Interfaces.IHasIcon
		where TModelType : class
		where TOwnerType : class
	{
		public TemplateViewBase() { }
		public TemplateViewBase(TModelType model) : base(model) { }

		#region Name
		string name;
		public string Name { get { return name; } set { this.UpdatePropertyValue("Name", ref name, value); } }
		#endregion

		#region Icon
		object icon = null;
		public object Icon { get { return icon; } set { this.UpdatePropertyValue("Icon", ref icon, value); } }
		#endregion
	}

	public class TemplateViewBase<TModelType> : TemplateViewBase<TModelType, object>
		where TModelType : class
	{
		public TemplateViewBase() { }
		public TemplateViewBase(TModelType model) : base(model) { }
	}

	public class TemplateViewBase : TemplateViewBase<object>
	{
        public TemplateViewBase() { }
		public TemplateViewBase(object model) : base(model) { }
	}
}
