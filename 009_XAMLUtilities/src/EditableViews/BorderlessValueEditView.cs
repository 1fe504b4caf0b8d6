/*
 * Editable views that each produce one value edit field and present it wrapped in an EditView.
 * SimpleEditableView<T> leaves the making of the field to subclasses through InstantiateEditField.
 * CreateEditField then binds that field to this view's PropertyName when the field names no
 * property of its own. The non-generic SimpleEditableView uses a supplied ValueEditField model as
 * the field. ChoiceView builds a ChoiceEditField on its own string Model and copies its choice
 * settings into it.
 */
using System;
using System.Collections.Generic;
using XAMLUtilities.Editing;
using XAMLUtilities.Attributes;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.GeneralHelpers;
using System.Windows.Data;
using XAMLUtilities.Extensions;
using System.Windows;
using System.Windows.Markup;
using System.Collections;

namespace XAMLUtilities.EditableViews
{
	public abstract class SimpleEditableView<TModelType> : EditableViewModel<TModelType>
		where TModelType:class
	{
		string _PropertyName;
		public static PropertyUpdatePropertyData PropertyNameProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(SimpleEditableView<TModelType>), "PropertyName");
		public string PropertyName
		{
			get { return PropertyNameProperty.GetPropertyValue(this, ref _PropertyName); }
			set { PropertyNameProperty.UpdatePropertyValue(this, ref _PropertyName, value); }
		}

		static SimpleEditableView()
		{
			ModelProperty.AddPropertyStores(typeof(SimpleEditableView), new LazyAttribute());
		}

		public SimpleEditableView() { }
		public SimpleEditableView(string name) : this(name, null) { }
		public SimpleEditableView(string name, TModelType model)
			: base(model)
		{
			Name = name;
		}
        public SimpleEditableView(TModelType model)
            : base(model)
        {
        }

		ValueEditField _EditField;
		public static PropertyUpdatePropertyData EditFieldProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(SimpleEditableView<TModelType>), "EditField");
		[OwnedObject(Weak=true)]
		[Lazy]
		public ValueEditField EditField
		{
			get { return EditFieldProperty.GetPropertyValue(this, ref _EditField); }
			set { EditFieldProperty.UpdatePropertyValue(this, ref _EditField, value); }
		}

		/// <summary>
		/// Subclasses return the field to show; a null result passes through CreateEditField
		/// unchanged.
		/// </summary>
		protected abstract ValueEditField InstantiateEditField();

		protected virtual ValueEditField CreateEditField()
		{
			ValueEditField editField = InstantiateEditField();
			// The field is rebound only when this view names a property and the field does not, so
			// a field that already targets a property keeps it. The field's Model becomes this
			// view, so the name is looked up on the view rather than on the view's model.
			if (PropertyName != null && editField != null && editField.PropertyName == null)
			{
				editField.Model = this;
				editField.PropertyName = PropertyName;
			}
			return editField;
		}

		/// <summary>
		/// Each read builds a new EditView around the current EditField.
		/// </summary>
		public override object EditableView { get { return new EditView( EditField); } }
	}

	public class SimpleEditableView : SimpleEditableView<ValueEditField>
	{
		public SimpleEditableView() { }
		public SimpleEditableView(string name, ValueEditField model)
			: base(name, model) { return; }
		public SimpleEditableView(ValueEditField model)
			: base(model) { return; }

		/// <summary>
		/// The supplied model is itself the field, so no new field is made.
		/// </summary>
		protected override ValueEditField InstantiateEditField()
		{
			return Model;
		}
	}

	public class ChoiceView : SimpleEditableView<string>
	{
		IEnumerable choices = null;
		public IEnumerable Choices
		{
			get { return choices; }
			set { this.UpdatePropertyValue("Choices", ref choices, value); }
		}

		bool isEditable = false;
		public bool IsEditable
		{
			get { return isEditable; }
			set { this.UpdatePropertyValue("IsEditable", ref isEditable, value); }
		}

		UpdateSourceTrigger _UpdateSourceTrigger = UpdateSourceTrigger.Default;
		public static PropertyUpdatePropertyData UpdateSourceTriggerProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ChoiceView), "UpdateSourceTrigger");
		public UpdateSourceTrigger UpdateSourceTrigger
		{
			get { return UpdateSourceTriggerProperty.GetPropertyValue(this, ref _UpdateSourceTrigger); }
			set { UpdateSourceTriggerProperty.UpdatePropertyValue(this, ref _UpdateSourceTrigger, value); }
		}
		public ChoiceView() { }
		/// <summary>
		/// Passes a null name to the base constructor, so the view starts without a name.
		/// </summary>
		public ChoiceView(string model) : base(null, model) { }

		/// <summary>
		/// The field is bound to this view's own Model property. Choices, IsEditable and
		/// UpdateSourceTrigger are copied once, when the field is made; this code does not pass
		/// later changes on to the field.
		/// </summary>
		protected override ValueEditField InstantiateEditField()
		{
			return new ChoiceEditField(this, "Model") { Choices = Choices, IsEditable = IsEditable, UpdateSourceTrigger = UpdateSourceTrigger };
		}
	}
}
