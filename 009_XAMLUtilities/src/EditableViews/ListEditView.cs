/*
 * Editable view whose single editable component is the ListViewModel it wraps.
 */
using System.Collections.Generic;
using XAMLUtilities.Editing;
using XAMLUtilities.ViewModel;
using System.Windows;

namespace XAMLUtilities.EditableViews
{
	public class ListEditView : EditableViewModel<ListViewModel>
	{
		public ListEditView(string name, ListViewModel model) : base(name, model) { }
		public ListEditView(ListViewModel model) : base(model) { }

		protected override IEnumerable<object> CreateEditableComponents()
		{
			yield return Model;
		}
	}
}
