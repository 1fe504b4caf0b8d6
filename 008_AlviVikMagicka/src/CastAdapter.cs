/*
 * Presents a model of type U as a model of type T through runtime type checks in both directions,
 * and a value that is not of the target type becomes that type's default. Handlers added to
 * ValueChanged are wrapped to convert their arguments and attached to the underlying model.
 */
using System;
using System.Collections.Generic;

namespace AlviVik.Magicka
{
	public class CastAdapter<T, U> : IValueModel<T>, IHasValueModel<U>
	{
		private IValueModel<U> model;
		private Dictionary<ValueChangedEvent<T>, ValueChangedEvent<U>> valueChangedHandlers = new Dictionary<ValueChangedEvent<T>, ValueChangedEvent<U>>();

		public CastAdapter(IValueModel<U> model)
		{
			Model = model;
		}

		protected To Convert<To, From>(From value)
		{
			if (value is To)
			{
				return (To)(object)value;
			}
			else
			{
				return default(To);
			}
		}

		#region IValueModel<T> Members

		public T Value
		{
			get { return Convert<T, U>(Model.Value); }
			set { Model.Value = Convert<U, T>(value); }
		}

		private ValueChangedEvent<U> GetModelValueChangedHandler(ValueChangedEvent<T> valueChanged)
		{
			ValueChangedEvent<U> valueChangedHandler;

			if (!valueChangedHandlers.TryGetValue(valueChanged, out valueChangedHandler))
			{
				// Each handler keeps one wrapper in this map, so removing it passes the same
				// delegate instance that was added and the unsubscribe takes effect.
				valueChangedHandlers[valueChanged] = valueChangedHandler = delegate(U oldValue, U value)
				{
					valueChanged(Convert<T, U>(oldValue), Convert<T, U>(value));
				};
			}

			return valueChangedHandler;
		}

		public event ValueChangedEvent<T> ValueChanged
		{
			add
			{
				Model.ValueChanged += GetModelValueChangedHandler(value);
			}
			remove
			{
				Model.ValueChanged -= GetModelValueChangedHandler(value);
			}
		}
		#endregion

		#region IHasValueModel<U> Members

		public IValueModel<U> Model
		{
			get { return model; }
			set { model = value; }
		}

		#endregion
	}
}
