/*
 * Plain template view that wraps any object as its model; SimpleEditableView uses it to present an
 * edit field.
 */
using XAMLUtilities.ViewModel;

namespace XAMLUtilities.EditableViews
{
	public class EditView : TemplateViewBase
	{
		public EditView() { }
		public EditView(object model) : base(model) { return; }
	}
}
