/*
 * Mirrors another boolean model as its negation in both directions: setting Value writes the
 * inverse into the wrapped model, and the wrapped model's changes come back inverted through the
 * subscribed handler.
 */
namespace AlviVik.Magicka
{
	public class BooleanNotValueModel : BooleanModel, IValueModel<bool>
	{
		public event ValueChangedEvent<bool> ValueChanged;

		public bool Value
		{
			get { return booleanValue; }
			set
			{
				// This check ends the round trip, because the wrapped model's event then sets
				// Value to what it already holds.
				if (booleanValue != value)
				{
					booleanValue = value;
					model.Value = ! value;

					if (ValueChanged != null)
					{
						ValueChanged(! booleanValue, booleanValue);
					}
				}
			}
		}

		private bool booleanValue;
		private IValueModel<bool> model;

		public BooleanNotValueModel(IValueModel<bool> model)
		{
			this.model = model;

			model.ValueChanged += delegate(bool oldvalue, bool newValue)
				{
					Value = !newValue;
				};

			Value = !model.Value;
		}
	}
}
