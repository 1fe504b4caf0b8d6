using System.Windows.Controls;

namespace CharTracker
{
	/// <summary>
	/// Simple class to track some info about panel placement
	/// </summary>
	public class PanelPlacementInfo
	{
		/// <summary>
		/// Public fields with no checks; callers set and read them directly.
		/// </summary>
		public PageLayout pageToAddTo;
		public StackPanel spToAddTo;
		public double curShortLen = 10000;
		public bool allPagesZero = true;

	}
}
