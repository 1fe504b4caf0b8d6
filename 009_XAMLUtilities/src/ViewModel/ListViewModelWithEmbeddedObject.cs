/*
 * Extends ListViewModel with two notifying properties, EmbeddedObject and EmbeddedPosition, both
 * stored through PropertyUpdatePropertyData descriptors. Nothing in this class reads them, and
 * both constructors pass their arguments straight to the base.
 */
using System.Collections;
using System.Windows.Controls;
using XAMLUtilities.NotificationProperties;

namespace XAMLUtilities.ViewModel
{
	public class ListViewModelWithEmbeddedObject : ListViewModel
	{
		/// <summary>
		/// A Dock value. Unset, it defaults to Dock.Left, the enum's zero value.
		/// </summary>
		private Dock _EmbeddedPosition;
		public Dock EmbeddedPosition
		{
			get { return EmbeddedPositionProperty.GetPropertyValue(this, ref _EmbeddedPosition); }
			set { EmbeddedPositionProperty.UpdatePropertyValue(this, ref _EmbeddedPosition, value); }
		}
		public static PropertyUpdatePropertyData EmbeddedPositionProperty =
			PropertyUpdateData.GetPropertyUpdateData(typeof(ListViewModelWithEmbeddedObject), "EmbeddedPosition");

		private object _EmbeddedObject;
		public object EmbeddedObject
		{
			get { return EmbeddedObjectProperty.GetPropertyValue(this, ref _EmbeddedObject); }
			set { EmbeddedObjectProperty.UpdatePropertyValue(this, ref _EmbeddedObject, value); }
		}
		public static PropertyUpdatePropertyData EmbeddedObjectProperty =
			PropertyUpdateData.GetPropertyUpdateData(typeof(ListViewModelWithEmbeddedObject), "EmbeddedObject");


		/// <summary>
		/// There is no parameterless constructor, so a name and list or an item sequence must be
		/// supplied.
		/// </summary>
		public ListViewModelWithEmbeddedObject(string name, IEnumerable list)
			: base(name, list)
		{
		}
		public ListViewModelWithEmbeddedObject(IEnumerable items)
			: base(items)
		{
		}
	}
}
