/*
 * Three-section format strings (positive;negative;zero); a zero value prints the last section's
 * text instead of a digit.
 */
namespace DataBinding
{
    public static class NumberFormat
    {
        public static string DashesForZeroFormat = ",#;,-#;---";
        public static string NumberWithSign = ",+#;,-#;---";
        public static string NumberWithSignOrNotApplication = ",+#;,-#;n/a";
    }
}
