/*
 * Translates between two reference types with the as operator, so null, or a value that isn't of
 * the target type, becomes null.
 */
namespace AlviVik.Magicka
{
	public class CastTranslator<T, U> : Translator<T, U>
		where T : class
		where U : class
	{
		protected To Translate<To, From>(From value) where To : class where From : class
		{
			return value as To;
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
