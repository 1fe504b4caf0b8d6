/*
 * String parsing helpers that return a fallback instead of throwing. The fallback is zero, or a
 * default the caller supplies; invariant-culture shortcuts are included.
 */
using System;
using System.Globalization;

namespace DataBinding
{
    public static class NumberHelpers
    {
        public static int TryParseInt(this string s)
        {
            // int.TryParse sets result to 0 on failure, so null or non-numeric text gives 0,
            // parsed with the current culture's rules.
            int result;
            int.TryParse(s, out result);
            return result;
        }

        public static double TryParseDouble(this string s, IFormatProvider ifp, double defaultValue)
        {
            double result;
            // Accepts whitespace, a leading sign, a decimal point, thousands separators and an
            // exponent, but not currency symbols or parentheses. With the invariant culture,
            // "1,234.5" gives 1234.5 and "abc" gives defaultValue.
            if(!double.TryParse(s, 
                                NumberStyles.AllowLeadingWhite | 
                                NumberStyles.AllowTrailingWhite | 
                                NumberStyles.AllowLeadingSign | 
                                NumberStyles.AllowDecimalPoint | 
                                NumberStyles.AllowThousands | 
                                NumberStyles.AllowExponent,
                                ifp,
                                out result))
            {
                return defaultValue;
            }
            return result;
        }

        public static double TryParseDoubleInvariant(this string s)
        {
            return s.TryParseDouble(CultureInfo.InvariantCulture, 0);
        }

        public static double TryParseDoubleInvariant(this string s, double defaultValue)
        {
            return s.TryParseDouble(CultureInfo.InvariantCulture, defaultValue);
        }

        public static int TryParseInt32(this string s, IFormatProvider ifp, int defaultValue)
        {
            int result;
            // NumberStyles.Integer allows only surrounding whitespace and a leading sign, so
            // "1,000" and "2.0" both fall back to defaultValue.
            if(!int.TryParse(s, NumberStyles.Integer, ifp, out result))
            {
                return defaultValue;
            }
            return result;
        }

        public static int TryParseInt32Invariant(this string s)
        {
            return s.TryParseInt32(CultureInfo.InvariantCulture, 0);
        }

        public static int TryParseInt32Invariant(this string s, int defaultValue)
        {
            return s.TryParseInt32(CultureInfo.InvariantCulture, defaultValue);
        }
    }
}
