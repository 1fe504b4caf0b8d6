/*
 * Defines the base for two-way translators that show a model of type U as a value of type T. Reads
 * pass the model's value through AsLeftType, and writes pass the new value through AsRightType
 * into the model. Changes raised by the model reach ValueChanged through one cached handler that
 * converts both the old and new values. Swapping Model moves that handler to the new model.
 * ValueFilterTranslator and ValueForEmptyStringTranslator build on this base for same-type
 * filtering.
 */
using System;

namespace AlviVik.Magicka
{
	public class OneWayException : Exception
	{
		public OneWayException() { }
		public OneWayException(string message) : base(message) { }
	};

	public abstract class Translator<T, U> : IValueModel<T>, IHasValueModel<U>
	{
		public event ValueChangedEvent<T> ValueChanged;

		public T Value
		{
			get
			{
				return GetModelValue();
			}

			set
			{
				if (Model != null)
				{
					T oldValue = Value;
					Model.Value = AsRightType(value);
					OnValueChanged(value, oldValue);
				}
				else if (ValueChanged != null)
				{
					ValueChanged(Value, Value);
				}
			}
		}

		protected void OnValueChanged(T value, T oldValue)
		{
			// Raises only when the current Value differs from the value passed in, reporting
			// oldValue and the current Value.
			if (!Object.Equals(Value, value) && this.ValueChanged != null)
			{
				this.ValueChanged(oldValue, Value);
			}
		}

		protected T GetModelValue()
		{
			if (Model != null)
			{
				return AsLeftType(Model.Value);
			}
			else
			{
				return ValueWithNullModel();
			}
		}

		protected abstract T AsLeftType(U value);

		protected abstract U AsRightType(T value);

		public IValueModel<U> Model
		{
			get { return model; }
			set
			{
				T oldValue = Value;

				if (model != null)
				{
					model.ValueChanged -= GetModelValueChangedHandler();
				}

				model = value;

				if (model != null)
				{
					model.ValueChanged += GetModelValueChangedHandler();
				}

				// The event fires when the value through the new model differs from the old one.
				OnValueChanged(oldValue, oldValue);
			}
		}

		private ValueChangedEvent<U> GetModelValueChangedHandler()
		{
			// Caching the handler keeps one delegate instance, so the -= in Model's setter removes
			// exactly what += added.
			if (modelValueChangedHandler == null)
			{
				modelValueChangedHandler = delegate(U oldValue, U newValue)
				{
					if (!Object.Equals(oldValue, newValue) && ValueChanged != null)
					{
						ValueChanged(AsLeftType(oldValue), AsLeftType(newValue));
					}
				};
			}

			return modelValueChangedHandler;
		}

		protected virtual T ValueWithNullModel()
		{
			return default(T);
		}

		ValueChangedEvent<U> modelValueChangedHandler;
		IValueModel<U> model;
	}

	public abstract class ValueFilterTranslator<T> : Translator<T, T>
	{
		public bool EnableFilter
		{
			get { return enableFilter; }
			set
			{
				if (value != enableFilter)
				{
					T oldValue = Value;
					enableFilter = value;
					OnValueChanged(oldValue, oldValue);
				}
			}
		}

		protected abstract T FilterLeftValue(T value);
		protected abstract T FilterRightValue(T value);

		protected override T AsLeftType(T value)
		{
			if (EnableFilter)
			{
				return FilterLeftValue(value);
			}
			else
			{
				return value;
			}
		}

		protected override T AsRightType(T value)
		{
			if (EnableFilter)
			{
				return FilterRightValue(value);
			}
			else
			{
				return value;
			}
		}

		/// <summary>
		/// Starts false, so the filters do nothing until EnableFilter is set.
		/// </summary>
		private bool enableFilter;
	}

	public class ValueForEmptyStringTranslator : ValueFilterTranslator<string>
	{
		public string EmptyValue { get; set; }

		public ValueForEmptyStringTranslator(string emptyValue)
		{
			EmptyValue = emptyValue;
		}

		protected override string FilterLeftValue(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return EmptyValue;
			}
			else
			{
				return value;
			}
		}

		protected override string FilterRightValue(string value)
		{
			// Example with EmptyValue "(none)": a model holding "" reads as "(none)", and writing
			// "(none)" stores "" in the model.
			if (value == EmptyValue)
			{
				return "";
			}
			else
			{
				return value;
			}
		}
	}
}
