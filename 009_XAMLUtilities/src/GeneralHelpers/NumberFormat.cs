/*
 * Custom numeric format strings. Sections split by semicolons apply to positive, negative and zero
 * values, so 0 formatted with NumberWithSign shows a dash.
 */
namespace XAMLUtilities.GeneralHelpers
{
	public static class NumberFormat
	{
		public static string CommasFormat = "#,#";
		
		public static string DashesForZeroFormat = "#,#;–#,#;—";
		
		public static string NumberWithSign = "+#,#;–#,#;—";
		
		public static string BonusFormat = "+#,#;–#,#;+0";
		
		public static string NumberWithSignOrNotApplication = "+#,#;–#,#;n/a";
		
		public static string ParenthesizedBonus = "(+#,#);(–#,#); ";
	}
}
