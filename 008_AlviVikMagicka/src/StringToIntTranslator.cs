/*
 * Shows an int as text and parses text back, with unparsable text becoming 0; the blank variant
 * shows 0 as an empty string, which parses back to 0.
 */
namespace AlviVik.Magicka
{
	public class StringToIntTranslator : Translator<string, int>
	{
		protected override string AsLeftType(int value)
		{
			return value.ToString();
		}

		protected override int AsRightType(string value)
		{
			int result = 0;
			int.TryParse(value, out result);
			return result;
		}
	}

	public class StringToIntBlankForZeroTranslator : StringToIntTranslator
	{
		protected override string AsLeftType(int value)
		{
			if (value == 0)
			{
				return "";
			}
			else
			{
				return base.AsLeftType(value);
			}
		}

	}
}
