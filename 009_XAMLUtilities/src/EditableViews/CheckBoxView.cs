/*
 * Editable view that shows one checkbox for a single property of a notifying model, with a
 * CheckBoxEditField as its only editable component.
 */
using System;
using System.Collections.Generic;
using XAMLUtilities.Attributes;
using XAMLUtilities.Editing;
using XAMLUtilities.NotificationProperties;
using System.ComponentModel;

namespace XAMLUtilities.EditableViews
{
	public class CheckBoxView : EditableViewModel
	{
		/// <summary>
		/// The chained constructor first sets Name to the property name, and this body then
		/// replaces it with the given name.
		/// </summary>
		public CheckBoxView(string name, INotifyPropertyChanged model, string propertyName)
			: this(model, propertyName)
		{
			Name = name;
		}
		public CheckBoxView(INotifyPropertyChanged model, string propertyName)
			: base(model)
		{
			PropertyName = propertyName;
			Name = propertyName;
			ViewID = "BorderlessEdit";
		}

		string _PropertyName;
		public string PropertyName
		{
			get { return PropertyNameProperty.GetPropertyValue(this, ref _PropertyName); }
			set { PropertyNameProperty.UpdatePropertyValue(this, ref _PropertyName, value); }
		}

		public static PropertyUpdatePropertyData PropertyNameProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(CheckBoxView), "PropertyName");

		CheckBoxEditField _EditField;
		[OwnedObject]
		[Lazy]
		public CheckBoxEditField EditField
		{
			get { return EditFieldProperty.GetPropertyValue(this, ref _EditField); }
			set { EditFieldProperty.UpdatePropertyValue(this, ref _EditField, value); }
		}

		/// <summary>
		/// Binds the checkbox field to the same model and PropertyName as this view.
		/// </summary>
		protected CheckBoxEditField CreateEditField()
		{
			return new CheckBoxEditField(Model, PropertyName);
		}

		/// <summary>
		/// Yields exactly one component, the EditField.
		/// </summary>
		protected override IEnumerable<object> CreateEditableComponents()
		{
			yield return EditField;
		}

		public static PropertyUpdatePropertyData EditFieldProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(CheckBoxView), "EditField");
	}
}
