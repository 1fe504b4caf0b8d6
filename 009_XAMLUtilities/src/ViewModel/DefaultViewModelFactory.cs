/*
 * Creates view models by looking up a ViewModelAttribute on the runtime type of the ownership
 * context first and the model second. It then hands the request to that attribute as an
 * IViewModelFactory. Lookups are cached per type for all instances. DelegateViewModelFactory
 * instead creates and tests through caller-supplied delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using XAMLUtilities.NotificationProperties;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.ViewModel
{
	public class DefaultViewModelFactory : ViewModelFactoryBase
	{
		/// <summary>
		/// Shared by every instance and keyed by runtime type; null results are stored too, so
		/// reflection runs once per type even when no attribute exists.
		/// </summary>
		private static Dictionary<Type , IViewModelFactory> attributes = new Dictionary<Type , IViewModelFactory>();

		private IViewModelFactory GetViewModelAttribute(object o)
		{
			if (o != null)
			{
				var type = o.GetType();
				IViewModelFactory factory;
				if (!attributes.TryGetValue(type , out factory))
				{
					// Inherited attributes count; when several exist only the first is used, and
					// one that is not an IViewModelFactory becomes null.
					factory = type.GetCustomAttributes(typeof(ViewModelAttribute) , true).FirstOrDefault() as IViewModelFactory;
					attributes[type] = factory;
				}

				return factory;
			}

			return null;
		}

		private IViewModelFactory GetRealFactory(object model , IViewModelOwnershipContext context)
		{
			// A factory declared on the context type overrides one on the model type.
			return GetViewModelAttribute(context) ?? GetViewModelAttribute(model);
		}

		public override object CreateViewModel(object model , IViewModelOwnershipContext context)
		{
			var factory = GetRealFactory(model , context);
			if (factory != null)
			{
				return factory.CreateViewModel(model , context);
			}

			return null;
		}

		public override bool IsViewModel(object model , IViewModelOwnershipContext context)
		{
			var factory = GetRealFactory(model , context);
			return factory != null && factory.IsViewModel(model , context);
		}
	}

	public class DelegateViewModelFactory<TModelType> : ViewModelFactoryBase
	{
		private Func<TModelType , object> creator;
		public Func<TModelType , object> Creator
		{
			get { return creator; }
			set { this.UpdatePropertyValue(ref creator , value); }
		}

		private Func<object , bool> test;
		public Func<object , bool> Test
		{
			get { return test; }
			set { this.UpdatePropertyValue(ref test , value); }
		}

		public override object CreateViewModel(object model , IViewModelOwnershipContext context)
		{
			// A null or mismatched model fails the type test and yields null without calling
			// Creator.
			if (typeof(TModelType).IsInstanceOfType(model))
			{
				return Creator((TModelType)model);
			}
			
			return null;
		}

		public override bool IsViewModel(object model , IViewModelOwnershipContext context)
		{
			// With no Test delegate, nothing is reported as a view model.
			return Test != null && Test(model);
		}
	}
}
