using System.Windows;
using System.Windows.Controls;


namespace CharTracker
{
	// CharacterSheetDisplay::CalculatePageLayouts uses this to record
	// some data about several places where we could add an element to
	// the char sheet.
	public class PanelPlacementInfo
	{
		public PanelPlacementInfo( )
		{
		}

		/// <summary>
		/// Starts at 10000, above the 1000-unit page height, so any real column measures shorter.
		/// </summary>
		public double curShortLen = 10000;		// length of shortest column in filled pages
		public bool allPagesZero = true;		// used to initialize curShortLen
		public PageLayout pageToAddTo;			// Which page this message box is on
		public StackPanel spToAddTo;			// Which column on this page it is in
	}
}
