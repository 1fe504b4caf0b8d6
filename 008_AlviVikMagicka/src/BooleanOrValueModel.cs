/*
 * Combines two boolean models into one read-only boolean through a rule the subclass chooses, AND
 * or OR. The constructor snapshots both inputs. Each input's ValueChanged handler works from those
 * cached copies: it computes the combined value before and after the change, updates its copy, and
 * raises ValueChanged only when the combined result flips. Value is computed from the cache and
 * not re-read from the inputs.
 */
namespace AlviVik.Magicka
{
	public abstract class BooleanCombinatorialValueModel : BooleanModel, IValueModel<bool>
	{
		public event ValueChangedEvent<bool> ValueChanged;

		public bool Value
		{
			get { return CalculateBooleanValue(model1Value, model2Value); }
			// Setting always throws, since the value is derived from the two inputs.
			set { throw new System.Exception("BooleanCombinatorialValueModel does not support setting its value."); }
		}

		protected abstract bool CalculateBooleanValue(bool model1Value, bool model2Value);

		private IValueModel<bool> model1;
		private bool model1Value;
		private IValueModel<bool> model2;
		private bool model2Value;

		public BooleanCombinatorialValueModel(IValueModel<bool> model1, IValueModel<bool> model2)
		{
			this.model1 = model1;
			this.model2 = model2;
			this.model1Value = model1.Value;
			this.model2Value = model2.Value;

			model1.ValueChanged += delegate(bool oldValue, bool newValue)
			{
				// Events whose old and new values match are ignored, so neither the cache nor the
				// combined result moves.
				if (oldValue != newValue)
				{
					bool oldCombinedValue = CalculateBooleanValue(model1Value, model2Value);
					bool newCombinedValue = CalculateBooleanValue(newValue, model2Value);
					model1Value = newValue;
					if (ValueChanged != null && oldCombinedValue != newCombinedValue)
					{
						ValueChanged(oldCombinedValue, newCombinedValue);
					}
				}
			};

			model2.ValueChanged += delegate(bool oldValue, bool newValue)
			{
				if (oldValue != newValue)
				{
					bool oldCombinedValue = CalculateBooleanValue(model1Value, model2Value);
					// Example for AND with cached true and false, which combine to false: model2
					// turning true gives true, so ValueChanged(false, true) is raised.
					bool newCombinedValue =  CalculateBooleanValue(model1Value, newValue);
					model2Value = newValue;
					if (ValueChanged != null && oldCombinedValue != newCombinedValue)
					{
						ValueChanged(oldCombinedValue, newCombinedValue);
					}
				}
			};
		}
	}

	public class BooleanAndValueModel : BooleanCombinatorialValueModel
	{
		public BooleanAndValueModel(IValueModel<bool> model1, IValueModel<bool> model2) : base(model1, model2) { }

		protected override bool CalculateBooleanValue(bool model1Value, bool model2Value)
		{
			return model1Value && model2Value;
		}
	}

	public class BooleanOrValueModel : BooleanCombinatorialValueModel
	{
		public BooleanOrValueModel(IValueModel<bool> model1, IValueModel<bool> model2) : base(model1, model2) { }

		protected override bool CalculateBooleanValue(bool model1Value, bool model2Value)
		{
			return model1Value || model2Value;
		}
	}
}
