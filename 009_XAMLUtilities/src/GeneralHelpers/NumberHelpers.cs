/*
 * Extension helpers for parsing numbers without exceptions and for counting ranges. Each parse
 * helper returns a fallback when the text doesn't parse; that fallback is 0 unless a default is
 * given. The Invariant variants fix the culture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace XAMLUtilities.GeneralHelpers
{
public static class NumberHelpers
{
	static FontSizeConverter fontSizeConverter = new FontSizeConverter();
	
	public static int TryParseInt (this string s)
	{
		// TryParse sets result to 0 on failure, so bad or null text gives 0.
		int.TryParse (s, out int result);
		return result;
	}
	
	public static double ParseFontSize (this string s)
	{
		// FontSizeConverter accepts unit suffixes such as px, in, cm and pt and returns
		// device-independent pixels. For example, "12pt" becomes 16.
		return Convert.ToDouble (fontSizeConverter.ConvertFrom (null, CultureInfo.InvariantCulture, s), CultureInfo.InvariantCulture);
	}
	
	public static double TryParseDouble (this string s, IFormatProvider ifp, double defaultValue)
	{
		double result;

		// Allows surrounding spaces, a sign, a decimal point, thousands separators and an
		// exponent, but not currency symbols or parentheses. Invariant "1,234.5e2" gives 123450.
		if (!double.TryParse (s, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, ifp, out result))
		{
			return defaultValue;
		}
		
		return result;
	}
	
	public static double TryParseDoubleInvariant (this string s)
	{
		return s.TryParseDouble (CultureInfo.InvariantCulture, 0);
	}

	public static double TryParseDoubleInvariant (this string s, double defaultValue)
	{
		return s.TryParseDouble (CultureInfo.InvariantCulture, defaultValue);
	}

	public static int TryParseInt32 (this string s, IFormatProvider ifp, int defaultValue)
	{
		int result;

		if (!int.TryParse (s, NumberStyles.Integer, ifp, out result))
		{
			return defaultValue;
		}
		
		return result;
	}
	
	public static int TryParseInt32Invariant (this string s)
	{
		return s.TryParseInt32 (CultureInfo.InvariantCulture, 0);
	}

	public static int TryParseInt32Invariant (this string s, int defaultValue)
	{
		return s.TryParseInt32 (CultureInfo.InvariantCulture, defaultValue);
	}
	
	public static IEnumerable<int> To (this int first, int last)
	{
		// Inclusive and lazy: 3.To(5) yields 3, 4, 5, and nothing is yielded when last is below
		// first.
		for (int ii = first ; ii <= last ; ii++)
		{
			yield return ii;
		}
	}
}
}
