/*
 * Shows any value as its ToString text and null as an empty string; setting Value with a model
 * attached throws OneWayException.
 */
namespace AlviVik.Magicka
{
	public class StringToObjectTranslator<V> : Translator<string, V>
	{
		protected override string AsLeftType(V value)
		{
			return (value == null) ? "" : value.ToString();
		}

		protected override V AsRightType(string value)
		{
			throw new OneWayException("StringToObjectTranslator is a one-way translator.");
		}
	}
}
