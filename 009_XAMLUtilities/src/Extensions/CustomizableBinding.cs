/*
 * A markup extension that lets the target element's data context choose the binding for a path. If
 * the context implements ICustomizeBindings, it builds a binding, and that binding supplies the
 * value.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using XAMLUtilities.Extensions.Interfaces;

namespace XAMLUtilities.Extensions
{
	public class CustomizableBinding : MarkupExtension
	{
		public CustomizableBinding (string path)
		{
			Path = path;
		}
		public string Path {get; set;}
		
		/// <summary>
		/// Kept across calls on the same extension instance and passed back to GetBinding, so the
		/// provider can reuse or adjust the binding it gave before.
		/// </summary>
		BindingBase lastBinding = null;
		
		public override object ProvideValue (IServiceProvider serviceProvider)
		{
			IProvideValueTarget pvt = serviceProvider.GetService (typeof(IProvideValueTarget)) as IProvideValueTarget;
			
			FrameworkElement target = pvt.TargetObject as FrameworkElement;
			
			if (target != null)
			{
				ICustomizeBindings customizingBinding = target.DataContext as ICustomizeBindings;
				if (customizingBinding == null)
				{
					// The property stays unset when the data context can't supply bindings.
					return DependencyProperty.UnsetValue;
				}
				
				lastBinding = customizingBinding.GetBinding (this.Path, lastBinding);
				
				return lastBinding.ProvideValue (serviceProvider);
			}
			else
			{
				return this;
			}
		}
	}
}
