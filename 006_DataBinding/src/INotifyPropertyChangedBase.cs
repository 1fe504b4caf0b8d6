/*
 * Provides property change notification plus a per-type list of stores. The stores are told about
 * each update and invalidation. UpdatePropertyValue hands the ref field to ValueHelpers with a
 * callback. That callback feeds each store registered for this runtime type and property name,
 * then runs the caller's valueChanged callback, then raises PropertyChanged. InvalidateProperty
 * follows the same path without a new value. It lets stores read the current value lazily.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Linq.Expressions;

namespace DataBinding
{
	[Serializable]
	[DataContract]
	public class NotifyPropertyChangedBase : IDataSource, INotifyPropertyChanged
	{
		// Used for updating, and triggering the noficiation of property changes to storage objects
		private object dataSourceOwner;

		#region Constructors

		public NotifyPropertyChangedBase()
		{
		}

		/// <summary>
		/// Assigns the place where storage objects will be attached to.
		/// If not specified, the value of the NotifyPropertyChangedBase will be used.
		/// </summary>
		public NotifyPropertyChangedBase(object dataSourceOwner)
		{
			DataSourceOwner = dataSourceOwner;
		}

		private object DataSourceOwner
		{
			get 
			{
				// When no owner was given, the object itself is the place stores attach to.
				return dataSourceOwner ?? this;
			}
			set
			{
				UpdatePropertyValue<NotifyPropertyChangedBase, object>("Owner", ref dataSourceOwner, value);
			}
		}

		#endregion

		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

        public virtual bool UpdatePropertyValue<TOwnerType, TValueType>(string propertyName, ref TValueType currentValue, TValueType newValue, Action<TValueType> valueChanged)
		{
            // Captured before the ref is handed on, so stores still receive the prior value after
            // currentValue is overwritten.
            TValueType oldValue = currentValue;

			return ValueHelpers.UpdatePropertyValue<TOwnerType, TValueType>(ref currentValue, newValue, (TValueType finalValue) =>
			{
                var data = PropertyUpdateData.GetPropertyStores(this.GetType(), propertyName);

                foreach (var store in data)
				{
                    // Stores get the caller's newValue, while valueChanged below gets the helper's
                    // finalValue.
                    store.UpdatePropertyValue<TValueType>(DataSourceOwner, this, oldValue, newValue);
				}

				if (valueChanged != null)
                    valueChanged(finalValue);

				OnPropertyChanged(propertyName);
			});
		}

        public virtual bool UpdatePropertyValue<TOwnerType, TValueType>(string propertyName, ref TValueType currentValue, TValueType newValue)
        {
            return UpdatePropertyValue<TOwnerType, TValueType>(propertyName, ref currentValue, newValue, null);
        }

		// Forms without type arguments, for bare and base. calls; a lambda names the property.
		public bool UpdatePropertyValue<TValueType>(string propertyName, ref TValueType currentValue, TValueType newValue, Action<TValueType> valueChanged = null)
		{
			// Forwards with object as the owner type argument.
			return UpdatePropertyValue<object, TValueType>(propertyName, ref currentValue, newValue, valueChanged);
		}

		public bool UpdatePropertyValue<TValueType>(Expression<Func<TValueType>> property, ref TValueType currentValue, TValueType newValue)
		{
			// The lambda body must be a plain member access such as () => Name; any other
			// expression fails this cast.
			return UpdatePropertyValue<object, TValueType>(((MemberExpression)property.Body).Member.Name, ref currentValue, newValue);
		}

		public void InvalidateProperty(string propertyName)
		{
			bool gotten = false;
			object currentValue = null;
			// The reflection read runs at most once, and only if a store calls the getter.
			// propertyName must name a public property of the runtime type.
			Func<object> getCurrentValue = () =>
				{
					if (gotten == false)
					{
						gotten = true;
						currentValue = GetType().GetProperty(propertyName).GetValue(this, null);
					}
					return currentValue;
				};

            var data = PropertyUpdateData.GetPropertyStores(this.GetType(), propertyName);

			foreach (var store in data)
			{
				store.InvalidateProperty(DataSourceOwner, this, getCurrentValue);
			}

			OnPropertyChanged(propertyName);
		}

		#endregion
	}

	/// <summary>
	/// Adds change notification to the two factory members, which subclasses must supply.
	/// </summary>
	public abstract class ViewModelFactoryBase : NotifyPropertyChangedBase, IViewModelFactory
	{
		#region IViewModelAttribute Members

		public abstract object CreateViewModel(object model, IViewModelOwnershipContext context);

		public abstract bool IsViewModel(object model, IViewModelOwnershipContext context);

		#endregion
	}
}
