/*
 * Picks the real factory for a model from a ViewModelAttribute on the context's type first, then
 * on the model's type. Creation and the IsViewModel check are both forwarded to that factory.
 * Attribute lookups are cached per runtime type in a static dictionary shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataBinding.ViewModelFactories
{
	public class DefaultViewModelFactory : ViewModelFactoryBase
	{
		#region ViewModelAttribute

		private static Dictionary<Type, IViewModelFactory> attributes = new Dictionary<Type, IViewModelFactory>();

		private IViewModelFactory GetViewModelAttribute(object o)
		{
			if (o != null)
			{
				var type = o.GetType();
				IViewModelFactory result;
				// Misses are cached as null too, so a type without the attribute is reflected over
				// only once.
				if (attributes.TryGetValue(type, out result) == false)
				{
					result = o.GetType().GetCustomAttributes(typeof(ViewModelAttribute), true).FirstOrDefault() as IViewModelFactory;
					attributes[type] = result;
				}
				return result;
			}
			return null;
		}

		#endregion

		#region IViewModelAttribute Members

		public override object CreateViewModel(object model, IViewModelOwnershipContext context)
		{
			var factory = GetRealFactory(model, context);
			if (factory != null)
				return factory.CreateViewModel(model, context);

			return null;
		}

		private IViewModelFactory GetRealFactory(object model, IViewModelOwnershipContext context)
		{
			// The context's attribute takes precedence; the model's is used only when the context
			// has none or is null.
			return GetViewModelAttribute(context) ?? GetViewModelAttribute(model);
		}

		public override bool IsViewModel(object model, IViewModelOwnershipContext context)
		{
			var factory = GetRealFactory(model, context);
			// Gives false when neither type carries the attribute.
			return factory != null && factory.IsViewModel(model, context);
		}

		#endregion
	}
}
