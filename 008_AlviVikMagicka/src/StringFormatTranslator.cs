/*
 * Displays a model's value as text by putting its ToString result into a format string, so "{0}
 * kg" turns 5 into "5 kg". Null shows NullValueString, and writing back throws as in the base
 * class.
 */
namespace AlviVik.Magicka
{
	public class StringFormatTranslator<SourceType> : StringToObjectTranslator<SourceType>
	{
		public string FormatString { get; set; }
		public string NullValueString { get; set; }

		public StringFormatTranslator(string formatString, string nullValueString, IValueModel<SourceType> model)
		{
			FormatString = formatString;
			NullValueString = nullValueString;
			Model = model;
		}

		protected override string AsLeftType(SourceType value)
		{
			if (value == null)
				return NullValueString;
			else
				return string.Format(FormatString, base.AsLeftType(value));
		}
	}
}
