/*
 * Translates between two types with a pair of caller-supplied converter delegates, one for each
 * direction; a missing converter yields the target type's default.
 */
using System;

namespace AlviVik.Magicka
{
	public class SimpleTranslator<T, U> : Translator<T, U>
	{
		public SimpleTranslator(Converter<U, T> leftConverter, Converter<T, U> rightConverter) : this(null, leftConverter, rightConverter)
		{
		}

		public SimpleTranslator(IValueModel<U> model, Converter<U, T> leftConverter, Converter<T, U> rightConverter)
		{
			LeftConverter = leftConverter;
			RightConverter = rightConverter;
			// The converters are set before Model because attaching a model reads Value through
			// the left converter to decide whether to raise ValueChanged.
			Model = model;
		}

		public Converter<U, T> LeftConverter
		{
			get { return leftConverter; }
			set { leftConverter = value; }
		}

		public Converter<T, U> RightConverter
		{
			get { return rightConverter; }
			set { rightConverter = value; }
		}

		protected override T AsLeftType(U value)
		{
			if (leftConverter != null)
			{
				return leftConverter(value);
			}
			return default(T);
		}

		protected override U AsRightType(T value)
		{
			if (rightConverter != null)
			{
				return rightConverter(value);
			}
			return default(U);
		}

		private Converter<U, T> leftConverter;
		private Converter<T, U> rightConverter;
	}
}
