/*
 * Declares resource keys for the standard icons, each a ComponentResourceKey scoped to this type
 * with a distinct integer ID from 0 to 4, so XAML can define and find the icons by these keys.
 */
using XAMLUtilities.Properties;
using System.Windows;

namespace XAMLUtilities.ResourceKeys
{
	public static class StandardIconKeys
	{
		public static ResourceKey DefaultIconKey = new ComponentResourceKey(typeof(StandardIconKeys), 0);
		public static ResourceKey ExportIconKey = new ComponentResourceKey(typeof(StandardIconKeys), 1);
		public static ResourceKey ImportIconKey = new ComponentResourceKey(typeof(StandardIconKeys), 2);
		public static ResourceKey ResetIconKey = new ComponentResourceKey(typeof(StandardIconKeys), 3);
		public static ResourceKey EditCopyIconKey = new ComponentResourceKey(typeof(StandardIconKeys), 4);
	}
}
