/*
 * Adapts one named property of an object into a value model through reflection. Value reads and
 * writes the property, or yields the default when no object is attached. Swapping Model captures
 * the old value first, rebinds to the new object's property and raises ValueChanged if the visible
 * value differs. The notifying variant also moves its handler from the old object's event, named
 * after the property plus "Changed", to the new object's.
 */
using System;
using System.Reflection;

namespace AlviVik.Magicka
{
	public class PropertyAdapter<T, U> : IAdapter<T, U> where U : IPropertiedAdaptable
	{
		public event ValueChangedEvent<T> ValueChanged;

		public T Value
		{
			get
			{
				return (Model == null) ? default(T) : (T)modelProperty.GetValue(Model, null);
			}
			
			set
			{
				if (Model != null)
				{
					modelProperty.SetValue(Model, value, null);
				}
			}
		}

		public U Model
		{
			get { return model; }
			set
			{
				T oldValue = Value;

				if (model != null && modelEvent != null)
				{
					// The handler is cached, so removal passes the very delegate that was added.
					modelEvent.RemoveEventHandler(model, GetModelValueChangedHandler());
				}

				model = value;

				if (model != null)
				{
					// The lookup is redone for each new object's runtime type, so objects of
					// different types work as long as each has a public property with this name.
					modelProperty = model.GetType().GetProperty(propertyName);
					modelEvent = model.GetType().GetEvent(propertyName + "Changed");
					if (modelEvent != null)
					{
						// The event's delegate type must be ValueChangedEvent<T>, since that is
						// the type of the handler passed in.
						modelEvent.AddEventHandler(model, GetModelValueChangedHandler());
					}
				}

				if (ValueChanged != null && !Object.Equals(oldValue, Value))
				{
					ValueChanged(oldValue, Value);
				}
			}
		}

		private ValueChangedEvent<T> GetModelValueChangedHandler()
		{
			if (modelValueChangedHandler == null)
			{
				modelValueChangedHandler = delegate(T oldValue, T newValue)
				{
					if (!Object.Equals(oldValue, newValue) && ValueChanged != null)
					{
						ValueChanged(oldValue, newValue);
					}
				};
			}

			return modelValueChangedHandler;
		}

		private string propertyName;
		private PropertyInfo modelProperty;
		private EventInfo modelEvent;
		private ValueChangedEvent<T> modelValueChangedHandler;
		private U model;

		public PropertyAdapter(string propertyName)
		{
			this.propertyName = propertyName;
		}

		public PropertyAdapter(U model, string propertyName) : this(propertyName)
		{
			Model = model;
		}
	}

	public class NonNotifyingPropertyAdapter<T, U> : IAdapter<T, U>
	{
		public event ValueChangedEvent<T> ValueChanged;

		public T Value
		{
			get { return (Model == null) ? default(T) : (T)modelProperty.GetValue(Model, null); }
			set { if (Model != null) { modelProperty.SetValue(Model, value, null); } }
		}

		public U Model
		{
			get { return model; }
			set
			{
				T oldValue = Value;

				model = value;

				if (model != null)
				{
					modelProperty = model.GetType().GetProperty(propertyName);
				}

				if (ValueChanged != null && !Object.Equals(oldValue, Value))
				{
					ValueChanged(oldValue, Value);
				}
			}
		}

		private string propertyName;
		private PropertyInfo modelProperty;
		private U model;

		public NonNotifyingPropertyAdapter(string propertyName)
		{
			this.propertyName = propertyName;
		}

		public NonNotifyingPropertyAdapter(U model, string propertyName) : this(propertyName)
		{
			Model = model;
		}
	}
}
