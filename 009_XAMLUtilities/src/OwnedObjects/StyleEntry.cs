/*
 * Builds WPF presentation resources for one view entry, each created lazily from the one before.
 * Source is derived from ID, Dictionary loads that Source, TemplateSelector reads from Dictionary,
 * Style applies that selector to ContentPresenter, and ViewTemplate shows Model through a
 * ContentPresenter styled with Style. AddResourcesToOwner publishes the selector, style and view
 * template into the owning application's resources.
 */
using System;
using System.Collections.Generic;
using XAMLUtilities.ViewModel.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.Controls;
using XAMLUtilities.Selectors;
using System.IO;

namespace XAMLUtilities.OwnedObjects
{
	public class StyleEntry : BaseOwnedObject<ApplicationBase>, IDataItem
	{
		#region ViewType Property
		private Type _ViewType;
		public Type ViewType
		{
			get { return ViewTypeProperty.GetPropertyValue(this, ref _ViewType); }
			set { ViewTypeProperty.UpdatePropertyValue(this, ref _ViewType, value); }
		}

		public static PropertyUpdatePropertyData ViewTypeProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(StyleEntry), "ViewType");
		#endregion
		#region Source Property
		private Uri _Source;
		[XAMLUtilities.Attributes.Lazy]
		public Uri Source
		{
			get { return SourceProperty.GetPropertyValue(this, ref _Source); }
			set { SourceProperty.UpdatePropertyValue(this, ref _Source, value); }
		}

		protected Uri CreateSource()
		{
			// For example, ID "Editor" with TemplatesDirectory "Templates" gives the relative Uri
			// "Templates\Editor.xaml". An ID containing a dot loses its last segment, so "a.b"
			// becomes "a.xaml".
			string path = Path.ChangeExtension(ID, ".xaml");
			if (Owner.TemplatesDirectory != null)
			{
				path = Path.Combine(Owner.TemplatesDirectory, path);
			}
			return new Uri(path, UriKind.Relative);
		}

		public static PropertyUpdatePropertyData SourceProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(StyleEntry), "Source");
		#endregion
		#region ID Property
		private string _ID;
		public string ID
		{
			get { return IDProperty.GetPropertyValue(this, ref _ID); }
			set { IDProperty.UpdatePropertyValue(this, ref _ID, value); }
		}

		public static PropertyUpdatePropertyData IDProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(StyleEntry), "ID");
		#endregion
		#region Dictionary Property
		private ResourceDictionary _Dictionary;
		[XAMLUtilities.Attributes.Lazy]
		public ResourceDictionary Dictionary
		{
			get { return DictionaryProperty.GetPropertyValue(this, ref _Dictionary); }
			set { DictionaryProperty.UpdatePropertyValue(this, ref _Dictionary, value); }
		}

		protected ResourceDictionary CreateDictionary()
		{
			return new ResourceDictionary()
			{
				Source = Source,
			};
		}

		public static PropertyUpdatePropertyData DictionaryProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(StyleEntry), "Dictionary");
		#endregion
		#region TemplateSelector Property
		private DataTemplateSelector _TemplateSelector;
		[XAMLUtilities.Attributes.Lazy]
		public DataTemplateSelector TemplateSelector
		{
			get { return TemplateSelectorProperty.GetPropertyValue(this, ref _TemplateSelector); }
			set { TemplateSelectorProperty.UpdatePropertyValue(this, ref _TemplateSelector, value); }
		}

		protected DataTemplateSelector CreateTemplateSelector()
		{
			return new DictionaryTemplateSelector()
			{
				Dictionary = Dictionary,
			};
		}

		public static PropertyUpdatePropertyData TemplateSelectorProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(StyleEntry), "TemplateSelector");
		#endregion
		#region Style Property
		private Style _Style;
		[XAMLUtilities.Attributes.Lazy]
		public Style Style
		{
			get { return StyleProperty.GetPropertyValue(this, ref _Style); }
			set { StyleProperty.UpdatePropertyValue(this, ref _Style, value); }
		}

		protected Style CreateStyle()
		{
			return new Style()
			{
				Setters =
				{
					new Setter(ContentPresenter.ContentTemplateSelectorProperty, TemplateSelector),
				}
			};
		}

		public static PropertyUpdatePropertyData StyleProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(StyleEntry), "Style");
		#endregion

		#region ViewTemplate Property
		private DataTemplate _ViewTemplate;
		[XAMLUtilities.Attributes.Lazy]
		public DataTemplate ViewTemplate
		{
			get { return ViewTemplateProperty.GetPropertyValue(this, ref _ViewTemplate); }
			set { ViewTemplateProperty.UpdatePropertyValue(this, ref _ViewTemplate, value); }
		}

		protected DataTemplate CreateViewTemplate()
		{
			// The template is typed by ViewType, so resources can pick it implicitly for that
			// type.
			DataTemplate result = new DataTemplate(ViewType);

			result.VisualTree = new FrameworkElementFactory(typeof(ContentPresenter));

			// Binding to "Model" shows the view object's Model through the styled
			// ContentPresenter, whose selector chooses its template.
			result.VisualTree.SetBinding(ContentPresenter.ContentProperty, new Binding("Model"));

			result.VisualTree.SetValue(FrameworkElement.StyleProperty, Style);

			return result;
		}

		public static PropertyUpdatePropertyData ViewTemplateProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(StyleEntry), "ViewTemplate");
		#endregion

		public void AddResourcesToOwner()
		{
			// Keys are ID + "TemplateSelector" and ID + "Style"; reading these properties triggers
			// the lazy chain back to Source.
			Owner.Resources.Add(ID + "TemplateSelector", TemplateSelector);
			Owner.Resources.Add(ID + "Style", Style);
			if (ViewType != null)
			{
				// The view template is registered under a DataTemplateKey only when ViewType is
				// set.
				Owner.Resources.Add(new DataTemplateKey(ViewType), ViewTemplate);
			}
		}
	}
}
