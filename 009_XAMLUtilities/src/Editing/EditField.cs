/*
 * Edit fields that hold a value copied from one property of a notifying model and write edits back
 * to it. ValueEditField finds the named property on the model and listens for its changes. It
 * copies each new model value into Value through ModelToView. When Value changes from the view,
 * PushToModel writes it back through ViewToModel unless the binding mode is OneWay or Default. The
 * field also builds the WPF binding a view uses and rebuilds it when the trigger or converter
 * changes. Subclasses add checkbox, choice, numeric, rich text and plain text behaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XAMLUtilities.ViewModel;
using XAMLUtilities.NotificationProperties;
using System.Collections;
using System.ComponentModel;
using XAMLUtilities.WeakReferenceUtilities;
using System.Windows.Data;
using XAMLUtilities.Attributes;
using System.Reflection;
using XAMLUtilities.Extensions.Interfaces;
using System.Windows.Markup;
using XAMLUtilities.GeneralHelpers;
using System.Linq.Expressions;
using System.Windows;
using XAMLUtilities.Commands.Interfaces;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.Editing
{
	public abstract class EditField<TModelType> : ViewModelBase<TModelType>
		where TModelType : class, INotifyPropertyChanged
	{
		public EditField(TModelType model) : base(model) { return; }
	}

	/// <summary>
	/// Fixes the model type to INotifyPropertyChanged, so fields can attach to any notifying model.
	/// </summary>
	public abstract class EditField : EditField<INotifyPropertyChanged>
	{
		public EditField(INotifyPropertyChanged model) : base(model) { return; }
	}

	public abstract class ValueEditField : EditField, ICustomizeBindings
	{
		/// <summary>
		/// Only the name is stored here; UpdateProperty resolves the reflected Property from it.
		/// </summary>
		public ValueEditField(INotifyPropertyChanged model, string propertyName) : base(model)
		{
			PropertyName = propertyName;
		}

		/// <summary>
		/// Copied into each binding that CustomizeBinding prepares, when it is not null; it gives
		/// the value shown for a null source value.
		/// </summary>
		public static PropertyUpdatePropertyData TargetNullValueProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ValueEditField), "TargetNullValue");
		object _TargetNullValue;
		public object TargetNullValue
		{
			get { return TargetNullValueProperty.GetPropertyValue(this, ref _TargetNullValue); }
			set { TargetNullValueProperty.UpdatePropertyValue(this, ref _TargetNullValue, value); }
		}

		string propertyName;
		[DependentProperty("Property")]
		/// <summary>
		/// Sets the name of the property this should be bound to within Model
		/// </summary>
		public string PropertyName { get { return propertyName; } set { this.UpdatePropertyValue("PropertyName", ref propertyName, value); } }

		#region Value
		/// <summary>
		/// Holds the model value after ModelToView; this is the value the view shows and edits.
		/// </summary>
		object val;
		public static PropertyUpdatePropertyData ValueProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ValueEditField), "Value");
		[CallOnChangedMethod]
		public object Value
		{
			get { return val; }
			set { this.UpdatePropertyValue("Value", ref val, value); }
		}

		/// <summary>
		/// Writes a changed Value back to the model, except while Model_PropertyChanged is copying
		/// a value in from the model, which would otherwise write the same value straight back.
		/// </summary>
		protected void OnValueChanged()
		{
			if (updatingValue == false)
				PushToModel();
		}

		/// <summary>
		/// With no resolved Property, for example when PropertyName is empty, the model object
		/// itself is the value.
		/// </summary>
		protected virtual object GetValue()
		{
			if (Property != null)
				return Property.GetValue(Model, null);
			return Model;
		}

		/// <summary>
		/// Expects Property to be set; PushToModel checks that before it calls here.
		/// </summary>
		protected virtual void SetValue(object value)
		{
			Property.SetValue(Model, value, null);
		}

		/// <summary>
		/// Writes back for TwoWay, OneTime and OneWayToSource. OneWay and Default leave the model
		/// untouched, and so does a missing Property.
		/// </summary>
		protected virtual void PushToModel()
		{
			if (BindingMode != System.Windows.Data.BindingMode.OneWay && BindingMode != System.Windows.Data.BindingMode.Default)
			{
				if (Property != null)
					SetValue(ViewToModel(Value));
			}
		}

		/// <summary>
		/// Identity conversion; subclasses override ModelToView and ViewToModel as a pair, as
		/// NumberEditField does.
		/// </summary>
		protected virtual object ModelToView(object value)
		{
			return value;
		}

		protected virtual object ViewToModel(object value)
		{
			return value;
		}
		#endregion

		#region Property
		PropertyInfo property;
		public static PropertyUpdatePropertyData PropertyProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ValueEditField), "Property");
		[CallUpdateMethod]
		public PropertyInfo Property
		{
			get { return property; }
			private set { this.UpdatePropertyValue("Property", ref property, value); }
		}
		#endregion

		/// <summary>
		/// After the base attach, Property is invalidated so that a value found for an earlier
		/// model is not kept.
		/// </summary>
		protected override void AttachToModel()
		{
			base.AttachToModel();
			PropertyProperty.InvalidateProperty(this);
		}

		/// <summary>
		/// True only while Model_PropertyChanged runs. It is reset in a finally block, so an
		/// exception from GetValue or ModelToView cannot leave pushes blocked.
		/// </summary>
		bool updatingValue = false;
		/// <summary>
		/// Static handler that gets its field from slot 0 of the event key, where UpdateProperty
		/// stores it. The event arguments are never read, so passing null, as UpdateProperty does,
		/// simply forces a refresh.
		/// </summary>
		protected static void Model_PropertyChanged(object sender, EventKey key, PropertyChangedEventArgs e)
		{
			ValueEditField editField = key.GetValue<ValueEditField>(0);
			editField.updatingValue = true;
			try
			{
				editField.Value = editField.ModelToView(editField.GetValue());
			}
			finally
			{
				editField.updatingValue = false;
			}
		}

		/// <summary>
		/// Runs only when both Model and PropertyName are set. An empty name leaves Property as it
		/// was, so GetValue can return the model itself. After the change listener is registered,
		/// the handler is called once directly, so Value holds the current model value at once
		/// rather than after the first change.
		/// </summary>
		protected void UpdateProperty()
		{
			if (Model != null && PropertyName != null)
			{
				if (PropertyName != "")
					Property = Model.GetType().GetProperty(PropertyName);
				EventKey key = new EventKey(true, this, PropertyName);
				WeakEventHelpers.AddPropertyChangedListener(Model, key, PropertyName, Model_PropertyChanged);
				Model_PropertyChanged(Model, key, null);
			}
		}

		public static PropertyUpdatePropertyData BindingConverterProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ValueEditField), "BindingConverter");
		IValueConverter _BindingConverter;
		public IValueConverter BindingConverter { get { return BindingConverterProperty.GetPropertyValue(this, ref _BindingConverter); } set { BindingConverterProperty.UpdatePropertyValue(this, ref _BindingConverter, value); } }

		UpdateSourceTrigger updateSourceTrigger;
		public UpdateSourceTrigger UpdateSourceTrigger { get { return updateSourceTrigger; } set { this.UpdatePropertyValue("UpdateSourceTrigger", ref updateSourceTrigger, value); } }

		public static PropertyUpdatePropertyData BindingModeProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ValueEditField), "BindingMode");
		BindingMode _BindingMode;
		public BindingMode BindingMode { get { return BindingModeProperty.GetPropertyValue(this, ref _BindingMode); } set { BindingModeProperty.UpdatePropertyValue(this, ref _BindingMode, value); } }

		/// <summary>
		/// Reuses the binding passed in unless it is missing or NeedNewBinding finds it stale; a
		/// replacement is created for the path and then customized.
		/// </summary>
		BindingBase ICustomizeBindings.GetBinding(string path, BindingBase lastBinding)
		{
			if (lastBinding == null || NeedNewBinding(lastBinding))
			{
				lastBinding = CreateBinding(path);
				CustomizeBinding(lastBinding);
			}
			return lastBinding;
		}

		protected virtual BindingBase CreateBinding(string path)
		{
			return new Binding(path); ;
		}

		/// <summary>
		/// Only the update trigger and the converter are compared, so a changed BindingMode or
		/// TargetNullValue alone does not cause a rebuild. Binding types other than Binding and
		/// MultiBinding always count as current. The MultiBinding converter is cast to object
		/// because its type differs from IValueConverter.
		/// </summary>
		protected virtual bool NeedNewBinding(BindingBase binding)
		{
			Binding normalBinding = binding as Binding;
			if (normalBinding != null)
				return normalBinding.UpdateSourceTrigger != UpdateSourceTrigger
					|| normalBinding.Converter != BindingConverter;
			MultiBinding multiBinding = binding as MultiBinding;
			if (multiBinding != null)
				return multiBinding.UpdateSourceTrigger != UpdateSourceTrigger
					|| (object)multiBinding.Converter != BindingConverter;
			return false;
		}

		/// <summary>
		/// Both binding kinds get the field's trigger and mode and validate on exceptions. Only a
		/// plain Binding receives the converter and the validation-error notification. A null
		/// BindingConverter leaves the binding's own converter in place.
		/// </summary>
		protected virtual void CustomizeBinding(BindingBase binding)
		{
			Binding normalBinding = binding as Binding;
			if (normalBinding != null)
			{
				normalBinding.UpdateSourceTrigger = UpdateSourceTrigger;
				normalBinding.Mode = BindingMode;
				if (BindingConverter != null)
					normalBinding.Converter = BindingConverter;
				normalBinding.ValidatesOnExceptions = true;
				normalBinding.NotifyOnValidationError = true;
			}
			else
			{
				MultiBinding multiBinding = binding as MultiBinding;
				if (multiBinding != null)
				{
					multiBinding.UpdateSourceTrigger = UpdateSourceTrigger;
					multiBinding.Mode = BindingMode;
					multiBinding.ValidatesOnExceptions = true;
				}
			}
			if (TargetNullValue != null)
				binding.TargetNullValue = TargetNullValue;
		}
	}

	/// <summary>
	/// Value edit field with an IsThreeState flag for the checkbox view; it does not change how
	/// values move.
	/// </summary>
	public class CheckBoxEditField : ValueEditField
	{
		bool isThreeState;
		public CheckBoxEditField(INotifyPropertyChanged model, string propertyName) : base(model, propertyName) { }

		public bool IsThreeState
		{
			get { return isThreeState; }
			set { this.UpdatePropertyValue("IsThreeState", ref isThreeState, value); }
		}
	}

	/// <summary>
	/// Value edit field for picking from Choices, with free text allowed when IsEditable is true;
	/// Text and Value are kept in step through StringToObject and ObjectToString.
	/// </summary>
	public class ChoiceEditField : ValueEditField
	{
		string _Text;
		public static PropertyUpdatePropertyData TextProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ChoiceEditField), "Text");
		/// <summary>
		/// The value of the combobox's text. 
		/// Only available if IsEditable is true.
		/// </summary>
		[CallOnChangedMethod]
		public string Text
		{
			get { return TextProperty.GetPropertyValue(this, ref _Text); }
			set { TextProperty.UpdatePropertyValue(this, ref _Text, value); }
		}
		public bool LoadedAlready { get; set; }

		/// <summary>
		/// Turns typed text into Value only when it differs from the current text form of Value,
		/// which ends the round trip with PushToModel. For example, if Value is 5 and
		/// ObjectToString gives "5", setting Text to "5" finds no change. Without StringToObject
		/// the raw text becomes Value.
		/// </summary>
		protected void OnTextChanged()
		{
			if (IsEditable)
			{
				string currentText = ValueToString();
				if (currentText != Text)
				{
					if (StringToObject != null)
						Value = StringToObject(Text);
					else
						Value = Text;
				}
			}
		}

		/// <summary>
		/// Without ObjectToString, a Value that is not a string yields null.
		/// </summary>
		string ValueToString()
		{
			string currentText = Value as string;
			if (ObjectToString != null)
				currentText = ObjectToString(Value);
			return currentText;
		}

		/// <summary>
		/// After the write to the model, Text is refreshed from Value so the combobox text shows
		/// the accepted value.
		/// </summary>
		protected override void PushToModel()
		{
			base.PushToModel();
			if (IsEditable)
				Text = ValueToString();
		}

		public Func<string, object> StringToObject { get; set; }
		public Func<object,string> ObjectToString { get; set; }
		IEnumerable choices;

		public IEnumerable Choices
		{
			get { return choices; }
			set { this.UpdatePropertyValue("Choices", ref choices, value); }
		}

		bool isEditable;

		public bool IsEditable
		{
			get { return isEditable; }
			set { this.UpdatePropertyValue("IsEditable", ref isEditable, value); }
		}

		string displayMemberPath;

		public string DisplayMemberPath
		{
			get { return displayMemberPath; }
			set { this.UpdatePropertyValue("DisplayMemberPath", ref displayMemberPath, value); }
		}

		public ChoiceEditField(INotifyPropertyChanged model, string propertyName) : base(model, propertyName) { }
	}

	/// <summary>
	/// View model over a wrapper view model that carries a transaction command for its edits.
	/// </summary>
	public class EditScope : ViewModelBase<IWrapperViewModel>
	{
		public EditScope(IWrapperViewModel model) : base(model) { }

		ITransactionCommand editCommand;

		public ITransactionCommand EditCommand
		{
			get { return editCommand; }
			set { this.UpdatePropertyValue("EditCommand", ref editCommand, value); }
		}
	}

	/// <summary>
	/// Numeric edit field: the view side is a double clamped between MinimumValue and MaximumValue,
	/// and edits are converted back to the type of the model property.
	/// </summary>
	public class NumberEditField<TValueType> : ValueEditField
		where TValueType:struct
	{
		Type propertyType;
		double tickFrequency = 1;

		public double TickFrequency
		{
			get { return tickFrequency; }
			set { this.UpdatePropertyValue("TickFrequency", ref tickFrequency, value); }
		}
		/// <summary>
		/// The default range is the Int32 range whatever TValueType is.
		/// </summary>
		double minimumValue = Int32.MinValue;

		public double MinimumValue
		{
			get { return minimumValue; }
			set { this.UpdatePropertyValue("MinimumValue", ref minimumValue, value); }
		}
		double maximumValue = Int32.MaxValue;

		public double MaximumValue
		{
			get { return maximumValue; }
			set { this.UpdatePropertyValue("MaximumValue", ref maximumValue, value); }
		}

		/// <summary>
		/// Any property change reads the target type again, so propertyType follows Property once
		/// it is set. A Nullable type is unwrapped, so int? becomes int, because Convert.ChangeType
		/// cannot target Nullable&lt;T&gt;. With no Property, the type argument is used.
		/// </summary>
		public override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			if (Property != null)
			{
				propertyType = Property.PropertyType;
				if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
					propertyType = propertyType.GetGenericArguments()[0];
			}
			else
			{
				propertyType = typeof(TValueType);
			}
		}

		/// <summary>
		/// For example, 3.0 from the view becomes int 3 for an int property; Convert rounds halves
		/// to even, so 2.5 gives 2.
		/// </summary>
		protected override object ViewToModel(object value)
		{
			return Convert.ChangeType(value, propertyType);
		}

		protected override object ModelToView(object value)
		{
			double valueAsDouble = Convert.ToDouble(value);
			return Math.Max(MinimumValue, Math.Min(valueAsDouble, MaximumValue));
		}

		public NumberEditField(INotifyPropertyChanged model, string propertyName) : base(model, propertyName) { }
	}

	/// <summary>
	/// Numeric field whose fallback type is int.
	/// </summary>
	public class NumberEditField : NumberEditField<int>
	{
		public NumberEditField(INotifyPropertyChanged model, string propertyName) : base(model, propertyName) { return; }
	}

	/// <summary>
	/// Value edit field that keeps a FlowDocument as XAML text in Value and shows it in a hosting
	/// RichTextBox held through a weak reference.
	/// </summary>
	public class RichTextEditField : ValueEditField
	{
		public static PropertyUpdatePropertyData HostingTextBoxProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(RichTextEditField), "HostingTextBox");
		XAMLUtilities.WeakReferenceUtilities.WeakReference<System.Windows.Controls.RichTextBox> _HostingTextBox;
		[CallOnChangedMethod]
		public XAMLUtilities.WeakReferenceUtilities.WeakReference<System.Windows.Controls.RichTextBox> HostingTextBox { get { return HostingTextBoxProperty.GetPropertyValue(this, ref _HostingTextBox); } set { HostingTextBoxProperty.UpdatePropertyValue(this, ref _HostingTextBox, value); } }

		/// <summary>
		/// A FlowDocument can be hosted by only one RichTextBox at a time. So the held document is
		/// cleared, rebuilt from Value through UpdateDocument and then assigned to the new box.
		/// </summary>
		protected void OnHostingTextBoxChanged()
		{
			Document = null;
			UpdateDocument();
			HostingTextBox.Target.Document = Document;
		}



		public static PropertyUpdatePropertyData DocumentProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(RichTextEditField), "Document");
		System.Windows.Documents.FlowDocument _Document;
		[Lazy]
		[CallUpdateMethod]
		public System.Windows.Documents.FlowDocument Document { get { return DocumentProperty.GetPropertyValue(this, ref _Document); } set { DocumentProperty.UpdatePropertyValue(this, ref _Document, value); } }

		protected System.Windows.Documents.FlowDocument CreateDocument()
		{
			System.Windows.Documents.FlowDocument doc = new System.Windows.Documents.FlowDocument();
			doc.LineHeight = FormattingHelpers.MinDpiWidth;
			return doc;
		}

		public static PropertyUpdatePropertyData EditingCommandsProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(RichTextEditField), "EditingCommands");
		ObservableList<ViewModel.CommandView> _EditingCommands;
		[Lazy]
		[OwnedList]
		public ObservableList<XAMLUtilities.ViewModel.CommandView> EditingCommands { get { return EditingCommandsProperty.GetPropertyValue(this, ref _EditingCommands); } set { EditingCommandsProperty.UpdatePropertyValue(this, ref _EditingCommands, value); } }

		/// <summary>
		/// Points each command view at the hosting text box so that editing commands act on it;
		/// with no host, the target is left as it was.
		/// </summary>
		protected void AttachToEditingCommands(INotifyPropertyChanged item)
		{
			ViewModel.CommandView commandView = item as ViewModel.CommandView;
			if (HostingTextBox != null)
				commandView.CommandTarget = HostingTextBox.Target;
		}

		static RichTextEditField()
		{
			ValueEditField.ValueProperty.AddPropertyStores(typeof(RichTextEditField), new DependentPropertyAttribute("Document"));
		}
		public RichTextEditField(INotifyPropertyChanged model, string propertyName) : base(model, propertyName) 
		{
			// A null model value shows as empty text, because CustomizeBinding copies this into
			// each binding.
			TargetNullValue = string.Empty;
		}

		/// <summary>
		/// Set while UpdateValue writes the serialized document, so UpdateDocument does not rebuild
		/// the document from the text it has just been given.
		/// </summary>
		bool settingValue = false;
		/// <summary>
		/// A Value that is not a string, including null, leaves the document as it is; an empty
		/// string clears it.
		/// </summary>
		protected void UpdateDocument()
		{
			if (!settingValue)
			{
				string valueText = Value as string;
				if (valueText != null)
				{
					// Value holds XAML for a FlowDocument, or else is shown as plain text; blocks are
					// moved into the existing document so the hosting text box keeps the same instance.
					System.Windows.Documents.FlowDocument doc = null;
					if (valueText.Length > 0)
					{
						try
						{
							doc = System.Windows.Markup.XamlReader.Parse(valueText) as System.Windows.Documents.FlowDocument;
						}
						catch (XamlParseException) { }
						catch (System.Xml.XmlException) { }
					}
					// Assign blocks
					Document.Blocks.Clear();
					if (doc != null)
						Document.Blocks.AddRange(doc.Blocks.ToArray());
					else if (valueText.Length > 0)
						Document.Blocks.Add(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(valueText)));
				}
			}
		}

		/// <summary>
		/// Saves the whole document as XAML into Value; call it after the document is edited to
		/// copy the edits into Value.
		/// </summary>
		public void UpdateValue()
		{
			settingValue = true;
			Value = System.Windows.Markup.XamlWriter.Save(Document);
			settingValue = false;
		}
	}

	/// <summary>
	/// Plain text field with a wrapping setting; like the rich text field, it shows a null model
	/// value as empty text.
	/// </summary>
	public class TextEditField : ValueEditField
	{
		System.Windows.TextWrapping textWrapping;
		public TextEditField(INotifyPropertyChanged model, string propertyName) : base(model, propertyName) 
		{
			TargetNullValue = string.Empty;
		}

		public System.Windows.TextWrapping TextWrapping
		{
			get { return textWrapping; }
			set { this.UpdatePropertyValue("TextWrapping", ref textWrapping, value); }
		}
	}
}
