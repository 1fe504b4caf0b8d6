/*
 * A markup extension that yields, once at load time, the data context of the target element or of
 * its nearest ancestor of AncestorType. It can instead yield one property of that context, read by
 * reflection.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using XAMLUtilities.UIHelpers.DragDropUtilities;

namespace XAMLUtilities.Extensions
{
	public class DataContextExtension : MarkupExtension
	{
		public DataContextExtension ()
		{
			
		}

		public DataContextExtension (string propertyName)
		{
			PropertyName = propertyName;
		}	
		
		public string PropertyName {get; set;}
		public Type AncestorType {get; set;}

		public override object ProvideValue (IServiceProvider serviceProvider)
		{			
			var pvt = serviceProvider.GetService (typeof(IProvideValueTarget)) as IProvideValueTarget;
			
			var fe = pvt.TargetObject as FrameworkElement;
			
			if (AncestorType != null)
			{
				fe = Utilities.FindAncestor (AncestorType, fe) as FrameworkElement;
			}
			
			// With no PropertyName, or no context to read from, the context itself is returned,
			// and it may be null.
			if (PropertyName == null || fe.DataContext == null)
			{
				return fe.DataContext;
			}

			// Example: PropertyName "Title" returns DataContext.Title, looked up on the context's
			// runtime type.
			return fe.DataContext.GetType().GetProperty (PropertyName).GetValue (fe.DataContext, null);
		}
	}
}
