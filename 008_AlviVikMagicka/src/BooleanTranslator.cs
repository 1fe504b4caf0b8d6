/*
 * Turns any model into a read-only boolean that reports whether the model's value equals a chosen
 * index value, or the reverse when indexBooleanValue is false. Attaching a model through Model
 * unsubscribes the previous one, subscribes the new one and recomputes from its current value. The
 * handler raises ValueChanged only when the boolean flips. The null and not-null variants compare
 * against null.
 */
namespace AlviVik.Magicka
{
	public class BooleanTranslator<RightType> : BooleanModel, IValueModel<bool>
	{
		public BooleanTranslator(IValueModel<RightType> model, RightType indexModelValue) : this(model, indexModelValue, true) { }

		public BooleanTranslator(IValueModel<RightType> model, RightType indexModelValue, bool indexBooleanValue)
		{
			this.indexModelValue = indexModelValue;
			this.indexBooleanValue = indexBooleanValue;
			// Attaching the model computes the starting value from the model's current value.
			Model = model;
		}

		public IValueModel<RightType> Model
		{
			get { return model; }

			set
			{
				if (model != null)
				{
					model.ValueChanged -= HandleModelValueChanged;
				}

				model = value;

				if (model != null)
				{
					model.ValueChanged += HandleModelValueChanged;
					// Passing the current value as both arguments recomputes the boolean, because
					// the handler ignores the old value.
					HandleModelValueChanged(model.Value, model.Value);
				}
			}
		}

		#region IValueModel<bool> Members

		public event ValueChangedEvent<bool> ValueChanged;

		public bool Value
		{
			get { return modelMatchesIndexModelValue; }
			set { throw new System.InvalidOperationException("BooleanTranslator is a one-way (right-to-left) translator."); }
		}

		#endregion

		private void HandleModelValueChanged(RightType oldValue, RightType newValue)
		{
			// object.Equals handles null on either side. Example: index 3 with indexBooleanValue
			// false gives false for 3 and true for 5.
			bool newModelMatchesIndexModelValue = object.Equals(newValue, indexModelValue) ? indexBooleanValue : !indexBooleanValue;
			if (newModelMatchesIndexModelValue != modelMatchesIndexModelValue)
			{
				modelMatchesIndexModelValue = newModelMatchesIndexModelValue;
				if (ValueChanged != null)
				{
					ValueChanged(! modelMatchesIndexModelValue, modelMatchesIndexModelValue);
				}
			}
		}

		private RightType indexModelValue;
		private bool indexBooleanValue;
		private IValueModel<RightType> model;
		/// <summary>
		/// Starts false, so a first computed true raises ValueChanged.
		/// </summary>
		private bool modelMatchesIndexModelValue;
	}

	public class BooleanIsNullTranslator<RightType> : BooleanTranslator<RightType> 
		where RightType : class
	{
		public BooleanIsNullTranslator(IValueModel<RightType> model) : base(model, default(RightType)) { }
	}

	public class BooleanIsNotNullTranslator<RightType> : BooleanTranslator<RightType>
		where RightType : class
	{
		public BooleanIsNotNullTranslator(IValueModel<RightType> model) : base(model, default(RightType), false) { }
	}
}
