/*
 * Helpers for grouped number text and case-insensitive string comparison.
 */
using System;

namespace DataBinding
{
    public static class StringHelpers
    {
        public static string CommaFormat(this string s)
        {
            if (s == null)
                return string.Empty;

            // Non-integer text becomes 0: "12.5" gives "0", while "1234567" gives "1,234,567"
            // under a culture that groups with commas.
            int res = s.TryParseInt();
            return string.Format("{0:#,0}", res);
        }

        public static bool EqualsInvariant(this string s1, string s2)
        {
            return string.Equals(s1, s2, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
