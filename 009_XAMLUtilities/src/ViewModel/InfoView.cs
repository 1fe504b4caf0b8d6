/*
 * Finds and shows help content for an object. GetInfoDocument derives a resource name and returns
 * a ResourceRtfView when the static InfoResourceManager holds that name. GetInfoObject falls back
 * to an ISupportInfo's InfoObject. ShowObject clears Model, then assigns the found content on the
 * dispatcher at ApplicationIdle priority.
 */
using XAMLUtilities.Commands;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.Attributes;
using System;
using System.Resources;
using System.Windows.Threading;
using System.Windows;
using XAMLUtilities.NotificationProperties;

namespace XAMLUtilities.ViewModel
{
	public class InfoView : TemplateViewBase,
		Interfaces.IDescribedObject
	{

		public static ResourceKey InfoViewIconKey = new System.Windows.ComponentResourceKey(typeof(InfoView), 0);

		public InfoView()
		{
			Name = "Information";
			this.Icon = new IconView(InfoViewIconKey);
		}

		/// <summary>
		/// Static and shared by every InfoView. While it is null, ShowObject returns at once and
		/// GetInfoDocument returns null.
		/// </summary>
		public static ResourceManager InfoResourceManager = null;

		private ShowInfoCommand _ShowInfoCommand;
		[Lazy, OwnedObject]
		public ShowInfoCommand ShowInfoCommand
		{
			get { return ShowInfoCommandProperty.GetPropertyValue(this, ref _ShowInfoCommand); }
			set { ShowInfoCommandProperty.UpdatePropertyValue(this, ref _ShowInfoCommand, value); }
		}
		public static PropertyUpdatePropertyData ShowInfoCommandProperty =
			PropertyUpdateData.GetPropertyUpdateData(typeof(InfoView), "ShowInfoCommand");

		public void ShowObject(object model)
		{
			if (InfoResourceManager == null || model == null)
				return;
			var newModel = GetInfoObject(model);
			if (newModel != null)
			{
				// Model becomes null immediately, and the new content is assigned later, once the
				// dispatcher is idle.
				Model = null;
				Dispatcher.CurrentDispatcher.BeginInvoke(
					new Action(() => Model = newModel),
						DispatcherPriority.ApplicationIdle);
			}
		}

		/// <summary>
		/// Tries a resource document first. Failing that, an ISupportInfo whose InfoObject is a
		/// Type or UseThisPlaceholder is returned itself. A string InfoObject is wrapped in a new
		/// InfoView with that string as ViewID, and any other InfoObject is returned as is.
		/// Anything else gives null.
		/// </summary>
		public static object GetInfoObject(object model)
		{
			object o = null;
			var vm = model as Interfaces.IViewModel;
			o = GetInfoDocument(model, null);
			if (o == null)
			{
				var hasInfo = vm as ISupportInfo;
				if (hasInfo != null)
				{
					Type t = hasInfo.InfoObject as Type;
					if (t != null)
						return hasInfo;
					if (hasInfo.InfoObject is string)
						return new InfoView() { Model = hasInfo, ViewID = hasInfo.InfoObject as string };
					if (hasInfo.InfoObject == Editing.EditableViewModel.UseThisPlaceholder)
						return hasInfo;
					return hasInfo.InfoObject;
				}
			}
			return o;
		}
		/// <summary>
		/// The name comes from the ViewID, or from the string itself, or, if still null, from the
		/// type name. An IViewModel with a null ViewID therefore uses its type name. Example: the
		/// Type Foo with category "Edit" looks up "Foo_Edit".
		/// </summary>
		public static RtfView GetInfoDocument(object model, string category)
		{
			var vm = model as Interfaces.IViewModel;
			string docName = null;
			if (vm != null)
				docName = vm.ViewID;
			if (model is string)
				docName = (string)model;
			if (docName == null && model != null)
			{
				Type t = model as Type;
				if (t == null)
					t = model.GetType();
				docName = t.Name;
			}
			if (category != null)
				docName = string.Format("{0}_{1}", docName, category);
			if (InfoResourceManager != null && InfoResourceManager.GetObject(docName) != null)
				return new ResourceRtfView()
				{
					ResourceManager = InfoResourceManager,
					ResourceName = docName
				};
			return null;
		}

		public string Description
		{
			get { return "View Information"; }
		}
	}
}
