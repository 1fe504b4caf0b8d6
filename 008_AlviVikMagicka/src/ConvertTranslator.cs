/*
 * Translates between convertible types with Convert.ChangeType, for example int 3 to the string
 * "3"; text that cannot be parsed throws.
 */
using System;

namespace AlviVik.Magicka
{

	public class ConvertTranslator<T, U> : Translator<T, U>
		where T : IConvertible 
		where U : IConvertible 
	{

		protected To Translate<To, From>(From value)
		{
			return (To)Convert.ChangeType(value, typeof(To));
		}

		protected override T AsLeftType(U value)
		{
			return Translate<T, U>(value);
		}

		protected override U AsRightType(T value)
		{
			return Translate<U, T>(value);
		}

	}
	
}
