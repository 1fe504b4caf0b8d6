/*
 * Translates through a fixed list of pairs by linear search, and the first match wins in each
 * direction; an unmatched value yields the default.
 */
using System;
using System.Collections.Generic;

namespace AlviVik.Magicka
{
	public class StaticValueTranslator<T, U> : Translator<T, U>
	{
		private List<KeyValuePair<T, U>> values = new List<KeyValuePair<T, U>>();

		public StaticValueTranslator(params KeyValuePair<T, U>[] values)
		{
			this.values.AddRange(values);
		}
		public StaticValueTranslator() { }

		public List<KeyValuePair<T, U>> Values { get { return values; } }

		protected override T AsLeftType(U value)
		{
			// Example: with ("On", true) and ("Off", false), true gives "On", and a later pair
			// holding true would never be reached.
			foreach (KeyValuePair<T, U> pair in values)
			{
				if (object.Equals(pair.Value, value))
				{
					return pair.Key;
				}
			}
			return default(T);
		}

		protected override U AsRightType(T value)
		{
			foreach (KeyValuePair<T, U> pair in values)
			{
				if (object.Equals(pair.Key, value))
				{
					return pair.Value;
				}
			}
			return default(U);
		}
	}
}
