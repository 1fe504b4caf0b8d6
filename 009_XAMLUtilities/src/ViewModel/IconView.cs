/*
 * A TemplateViewBase whose constructors pass an optional model straight to the base.
 */
using System.Windows;

namespace XAMLUtilities.ViewModel
{
	public class IconView : TemplateViewBase
	{
		public IconView()
		{
		}
		public IconView(object model)
			: base(model)
		{
		}
	}
}
