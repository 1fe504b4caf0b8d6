/*
 * Shows one character-sheet page, either as stacks of CharSheetPanels in SheetGrid columns or as a
 * grid of PowerCards in CardGrid; the page style given to the constructor fixes which. A layout is
 * one string list per column: the first entry is a width for GridLengthConverter, and the rest are
 * panel type names, each optionally followed by ';' and a custom string. Update applies the stored
 * layout once and afterwards only refreshes panels. ApplyLayout reconciles the live panels with a
 * layout and asks the parent display to save. Card pages take their row and column counts from
 * SetCardMeasure.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Windows.Media;
using System.IO.Packaging;
using CharTracker.Properties;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using D20RulesEngine;
using System.Windows.Threading;

namespace CharTracker
{
	/// <summary>
	/// Interaction logic for PageLayout.xaml
	/// </summary>
	public partial class PageLayout : UserControl
	{
		/// <summary>
		/// Layout column 0 has no ColumnDefinition of its own and sits in row 0 across the grid, so
		/// layout column i uses SheetGrid.ColumnDefinitions[i - 1].
		/// </summary>
		private const int m_specialColumns = 1;
		
		private CharacterSheet.LayoutStyle _layoutStyle = CharacterSheet.LayoutStyle.Portrait;
		private CharacterSheet.PageStyle _baseStyle;
		private bool _isDisplayed = true;
		private bool _isBlankPage;
		private List<string>[] _layoutPage;
		public CharacterSheet.PageStyle BaseStyle {
			get { return _baseStyle; }
		}
		public CharacterSheet.LayoutStyle LayoutStyle {
			get { return _layoutStyle; }
		}
		public bool IsDisplayed {
			get { return _isDisplayed; }
			set { _isDisplayed = value; }
		}
		public bool IsBlankPage {
			get { return _isBlankPage; }
			set { _isBlankPage = value; }
		}
		public List<string>[] LayoutPage
		{
			get { return _layoutPage; }
			// Clearing _layoutApplied makes the next Update rebuild the panels from this layout
			// instead of only refreshing them.
			set {
				_layoutPage = value;
				_layoutApplied = false;
			}
		}
		
		//Power cards acts as a portal for input/output for the page's PowerCards
		private List<PowerCard> _powerCards = new List<PowerCard>();
		public List<PowerCard> PowerCards
		{
			get { return _powerCards; }
			// Assigning places the cards at once; PlaceCards then empties this list, so reading it
			// back gives an empty list.
			set { _powerCards = value; PlaceCards(); }
		}
		
		private int _cardsWide;
		private int _cardsHigh;
		public int MaxNumCards {
			// This is zero until SetCardMeasure runs, so PlaceCards positions nothing before then.
			get { return _cardsHigh * _cardsWide; }
		}

		private int m_columnsInUse = 1;
		/// <summary>
		/// This is the grid row for panel columns added by AddGridColumn; column 0 sits in row 0
		/// above them.
		/// </summary>
		private int m_primaryRow = 1;
		private bool _layoutApplied = false;
		private List<StackPanel> _columns;
		public List<StackPanel> Columns
		{
			get { return _columns; }
			set { _columns = value; }
		}
		private D20Workspace _workspace;
		public D20Workspace Workspace
		{
			get { return _workspace; }
		}
		private CharacterSheetDisplay _parent;
		public CharacterSheetDisplay ParentDisplay
		{
			get { return _parent; }
		}

		/// <summary>
		/// A zoomPercent outside 10-500 makes SetZoomLevel throw before any other state is set. Any
		/// layout other than Landscape leaves the grid sizes unchanged and _layoutStyle at
		/// Portrait.
		/// </summary>
		public PageLayout( CharacterSheet.PageStyle style, CharacterSheet.LayoutStyle layout,
						   int zoomPercent, CharacterSheetDisplay parent )
		{
			InitializeComponent( );
			SetZoomLevel( zoomPercent );
			_parent = parent;
			_workspace = parent.Workspace;
			_layoutPage = GetDefaultLayout( style );
			_baseStyle = style;
			if( CharacterSheet.LayoutStyle.Landscape == layout )
			{
				PrintWrapperGrid.Width = 1000;
				ContentGrid.Width = 1000;
				PrintWrapperGrid.Height = 760;
				ContentGrid.Height = 750;
				_layoutStyle = CharacterSheet.LayoutStyle.Landscape;
			}
			if( CharacterSheet.PageStyle.PowerCards != style )
			{
				// Only column 0 is created here, in row 0 without drag support; the other columns
				// come from AddGridColumn during the first ApplyLayout.
				_columns = new List<StackPanel>( );
				StackPanel col = CreateMobilePanelHolder( 0, 0, false );
				_columns.Add( col );
			}
			else
			{
				// Card pages leave _columns null, and Update sends them to PlaceCards instead.
				SheetGrid.Visibility = Visibility.Collapsed;
				CardGrid.Visibility = Visibility.Visible;
			}
		}

		public void Update( )
		{
			if( CharacterSheet.PageStyle.PowerCards != _baseStyle )
			{
				bool calledApplyLayout = false;
				// New panels from AddCharacterPanel already ran UpdatePanel, so the refresh pass
				// runs only when no layout was applied in this call.
				if( !_layoutApplied )
				{
					_layoutApplied = true;
					calledApplyLayout = true;
					ApplyLayout( );
				}
				if( !calledApplyLayout )
				{
					foreach( StackPanel panel in _columns )
					{
						foreach( var child in panel.Children )
						{
							CharSheetPanel csp = child as CharSheetPanel;
							if( !(null == csp) )
							{
								csp.UpdatePanel( );
							}
						}
					}
				}
			}
			else
			{
				// Unless PowerCards was refilled since the last placement, this removes every card
				// from CardGrid.
				PlaceCards( );
			}
		}
		
		// Build up the page layout.  The layout holds an entry for each
		// column of this page.  The first entry for each column holds its
		// width; the rest name the panels in that column.
		public void ApplyLayout( List<string>[] layout,
				bool animateLayoutChange )
		{
			// For each stackpanel, for each child of each stackpanel,
			// if it is a MessageBox, do nothing;
			// else if it is a CharSheetPanel, either
			// if it is missing from the layout, call HandleHideClick
			// else, check it off
			// Then for each missing element call AddCharacterPanel.
			// UNLESS it does not exist in layout.
			// THEN: if _columns.Count has fallen behind layout.Count,
			// call AddGridColumn, setting row and column so that
			// _columns[i] has G.Row = m_primaryRow and G.Column = i
			// Once this is done, animate the column widths and save
			// the layout data.
			int ngExistingColumns = _columns.Count;
			// The layout sets how many columns are in use, while the loop covers the larger of
			// that count and the existing holders, so surplus columns can be hidden.
			m_columnsInUse = layout.GetLength( 0 );
			int iMostColumns = Math.Max( m_columnsInUse, ngExistingColumns );
			double[] widths = new double[iMostColumns];
			// These are the starting widths for the animation, read before any change. Columns
			// created in this call start at 0.
			for( int c = m_specialColumns; c < ngExistingColumns; ++c )
			{
				widths[c] = SheetGrid.ColumnDefinitions[c - m_specialColumns].
						ActualWidth;
			}
			for( int iCol = 0; iCol < iMostColumns; ++iCol )
			{
				int iChild = 0;
				int nChildren = iCol >= _columns.Count ? 0 : _columns[iCol].
						Children.Count;
				if( iCol < m_columnsInUse )
				{
					List<string> column = layout[iCol];
					// When the layout is longer than the existing holders, a grid column and
					// holder are added so that _columns[iCol] exists below.
					if( iCol >= ngExistingColumns )
					{
						AddGridColumn( );
					}
					if( iCol >= m_specialColumns )
					{
						GridLengthConverter gLenConv = new GridLengthConverter( );
						// The width string is written by GetCurrentLayout, for example "*", "Auto"
						// or a pixel count. Column 0's entry is never read.
						string s = layout[iCol][0];
						SheetGrid.ColumnDefinitions[iCol - m_specialColumns].
								Width = (GridLength)gLenConv.ConvertFromString( s );
					}
					for( int iPanel = 1; iPanel < column.Count; ++iPanel )
					{
						string identifier = null;
						// The entry is split at most once: "NOTES_SESSION;abc" gives the type
						// "NOTES_SESSION" and the custom string "abc". Without ';' the custom
						// string is empty.
						string[] typeNIdentifier = column[iPanel].Split(
								";".ToCharArray( ), 2,
								StringSplitOptions.RemoveEmptyEntries );
						string typenm = typeNIdentifier[0];
						string nm = typeNIdentifier.Length > 1 ?
								typeNIdentifier[1] : string.Empty;
						CharSheetPanel.PanelType type;
						try
						{
							// The match ignores case, and an unknown type name is skipped without
							// adding anything.
							type = (CharSheetPanel.PanelType)Enum.Parse(
									typeof( CharSheetPanel.PanelType ),
									typenm, true );
						}
						catch( Exception )
						{
							continue;
						}
						bool foundPanel = false;
						// The search walks forward from where the last match stopped and hides
						// every CharSheetPanel it passes that is not the wanted type. For example,
						// existing panels [A, B] with layout [B, A] hide A, keep B, then run out
						// of children and add a new A.
						while( iChild < nChildren )
						{
							CharSheetPanel panel = _columns[iCol].
									Children[iChild++] as CharSheetPanel;
							if( !( null == panel ) )
							{
								if( panel.Type == type )
								{
									foundPanel = true;
									break;
								}
								else
								{
									panel.HandleHideClick( );
								}
							}
						}
						// nChildren was counted before any panel was added, so new panels are
						// never scanned.
						if( !foundPanel )
						{
							AddCharacterPanel( type, identifier, iCol,
									animateLayoutChange, nm );
						}
					}
				}
				else if( iCol >= m_specialColumns )
				{
					// A column beyond the layout collapses to zero width, and the loop below hides
					// all its panels because iChild is still 0.
					SheetGrid.ColumnDefinitions[iCol - m_specialColumns].
							Width = new GridLength( 0 );
				}
				// CharSheetPanels left after the last matched entry are hidden.
				while( iChild < nChildren )
				{
					if( _columns[iCol].Children[iChild] is CharSheetPanel )
					{
						CharSheetPanel panel = (CharSheetPanel)
								_columns[iCol].Children[iChild];
						panel.HandleHideClick( );
					}
					++iChild;
				}
			}
			if( animateLayoutChange )
			{
				// A measure pass is forced so that ActualWidth below already holds each column's
				// new width.
				this.SheetGrid.UpdateLayout( );
				for( int c = m_specialColumns; c < iMostColumns; ++c )
				{
					// Declared inside the loop so each Completed handler captures its own column
					// index.
					int gridColumn = c - m_specialColumns;
					double fInitWidth = widths[c];
					double fFinalWidth = SheetGrid.ColumnDefinitions[gridColumn].
							ActualWidth;
					// for whatever reason animations occur between local
					// values in the middle of an animation.  There is no
					// acceptable value to set as resting state, so I'm
					// using Stop, which occurs when the designated
					// timespan expires, but also will simply cut off current
					// animations in response to FillBehavior.Stop.
					DoubleAnimation anim = new DoubleAnimation( fInitWidth,
							fFinalWidth, TimeSpan.FromMilliseconds( 400 ) );
					anim.FillBehavior = FillBehavior.Stop;
					// When the 400 ms run ends, both limits return to their defaults so the column
					// sizes freely again.
					anim.Completed += delegate( object target, EventArgs e )
					{
						this.SheetGrid.ColumnDefinitions[gridColumn].MinWidth
								= 0;
						this.SheetGrid.ColumnDefinitions[gridColumn].MaxWidth
								= Double.PositiveInfinity;

					};
					// A growing column animates MaxWidth from the old width up, capping it while
					// it widens. A shrinking one animates MinWidth down, holding it open while it
					// narrows. For example, a column going from 120 to 200 animates MaxWidth from
					// 120 to 200.
					if( widths[c] < SheetGrid.ColumnDefinitions[gridColumn].
							ActualWidth )
					{
						this.SheetGrid.ColumnDefinitions[gridColumn].
								BeginAnimation(
										ColumnDefinition.MaxWidthProperty,
										anim );
					}
					else
					{
						this.SheetGrid.ColumnDefinitions[gridColumn].
								BeginAnimation(
										ColumnDefinition.MinWidthProperty,
										anim );
					}
				}
			}
			// Saving runs after every application, animated or not.
			ParentDisplay.SaveLayoutData( );
		}

		public void ApplyLayout( )
		{
			// Applies the stored layout without animation, as Update does on first display or
			// after LayoutPage changes.
			ApplyLayout( _layoutPage, false );
		}
		
		public void SetCardMeasure( )
		{
			// Rebuilds the card grid from scratch, dropping any cards already placed.
			CardGrid.Children.Clear( );
			CardGrid.ColumnDefinitions.Clear( );
			CardGrid.RowDefinitions.Clear( );
			
			// The cast applies to the size before dividing, so integer division drops any partial
			// card. For example, a 750-pixel height with 250-pixel cards gives 3 rows.
			_cardsHigh = (int)ContentGrid.Height / PowerCard.CardHeightPixels;
			_cardsWide = (int)ContentGrid.Width / PowerCard.CardWidthPixels;
			for( int i = 0; i < _cardsHigh; i++ )
			{
				RowDefinition rd = new RowDefinition( );
				rd.Height = new GridLength( PowerCard.CardHeightPixels );
				CardGrid.RowDefinitions.Add( rd );
			}
			for( int j = 0; j < _cardsWide; j++ )
			{
				ColumnDefinition cd = new ColumnDefinition( );
				cd.Width = new GridLength( PowerCard.CardWidthPixels );
				CardGrid.ColumnDefinitions.Add( cd );
			}
		}
		
		public void PlaceCards( )
		{
			if( !( null == _powerCards ) )
			{
				List<PowerCard> cardsToRemove = new List<PowerCard>( );
				foreach( PowerCard pc in PowerCards )
				{
					// A card still in another Grid is detached first, since a WPF element can have
					// only one visual parent.
					if( !CardGrid.Children.Contains( pc ) )
					{
						if( !( null == pc.Parent ) )
						{
							Grid g = pc.Parent as Grid;
							g.Children.Remove( pc );
						}
						CardGrid.Children.Add( pc );
					}
				}
				//Remove Unclaimed cards
				foreach( UIElement child in CardGrid.Children )
				{
					if( !PowerCards.Contains( child as PowerCard ) )
						cardsToRemove.Add( child as PowerCard );
				}
				foreach( var child in cardsToRemove )
				{
					CardGrid.Children.Remove( child );
				}
				//Turn the PowerCards into Rows/Column
				for( int i = 0; i < MaxNumCards; i++ )
				{
					PowerCard pc = i < _powerCards.Count ?
							_powerCards[i] : null;
					if( !( null == pc ) )
					{
						Grid.SetColumn( pc, i % _cardsWide );
						Grid.SetRow( pc, i / _cardsWide );
						pc.Update( );
					}
				}
				// The list is one-shot input, so the next call removes every card unless new ones
				// are assigned first.
				PowerCards.Clear( );
			}
		}

		private void AddCharacterPanel( CharSheetPanel.PanelType type,
				string identifier, int column, bool animateLayoutChange,
				string custString )
		{
			// The panel is filled by UpdatePanel before it is appended after the panels already in
			// the column.
			CharSheetPanel p = new CharSheetPanel( type, this, custString );
			p.UpdatePanel( );
			_columns[column].Children.Add( p );
			if( animateLayoutChange )
				p.ExpandPanelFromNothing( );
		}

		// Creates a stack of panels for a single column/div of character sheet
		// panels.
		private StackPanel CreateMobilePanelHolder( int row, int column,
					bool allowDragging )
		{
			StackPanel s = new StackPanel( );
			Grid.SetRow( s, row );
			Grid.SetColumn( s, column );
			// A transparent background, unlike a null one, makes the whole holder hit-testable in
			// WPF, so mouse input over its empty area reaches it.
			s.Background = Brushes.Transparent;
			if( allowDragging )
				s.Tag = "MobilePanelHolder";
			s.Orientation = Orientation.Vertical;
			SheetGrid.Children.Add( s );
			return s;
		}

		private void AddGridColumn( )
		{
			// The grid column is the holder's future index minus one, matching the
			// ColumnDefinitions[i - 1] mapping. With only column 0 present, the new holder goes in
			// grid column 0.
			int column = _columns.Count - 1;
			ColumnDefinition cd = new ColumnDefinition( );
			cd.Width = GridLength.Auto;
			SheetGrid.ColumnDefinitions.Add( cd );
			StackPanel mobilePanelHolder = CreateMobilePanelHolder( m_primaryRow,
					column, true );
			// Each panel column after the first gets a splitter on its left edge, enabled through
			// a binding to the parent display's MobilePanelColumnsResizable. The 5-pixel margin
			// keeps panels clear of the splitter.
			if( column > 0 )
			{
				GridSplitter splitter = new GridSplitter( );
				Grid.SetRow( splitter, m_primaryRow );
				Grid.SetColumn( splitter, column );
				splitter.Width = 5;
				splitter.HorizontalAlignment = HorizontalAlignment.Left;
				splitter.VerticalAlignment = VerticalAlignment.Stretch;
				splitter.Background = Brushes.White;
				// The new size is applied when the drag ends, not while dragging.
				splitter.ShowsPreview = true;
				Binding binding = new Binding( "MobilePanelColumnsResizable" );
				binding.Source = ParentDisplay;
				splitter.SetBinding( GridSplitter.IsEnabledProperty, binding );
				SheetGrid.Children.Add( splitter );
				mobilePanelHolder.Margin = new Thickness( 5, 0, 0, 0 );
			}
			_columns.Add( mobilePanelHolder );
			// Column 0 is stretched across every column definition so it stays above all panel
			// columns.
			Grid.SetColumnSpan( _columns[0], SheetGrid.ColumnDefinitions.Count );
		}

		// Set the zoom level. Zoom percentage is between 10 and 500, 100 is normal
		public void SetZoomLevel( int zoomPercent )
		{
			if( zoomPercent < 10 || zoomPercent > 500 )
			{
				throw new IndexOutOfRangeException( "Zoom level is out of range 10-500!" );
			}
			// For example, 150 gives a scale of 1.5 on both axes.
			double ratio = zoomPercent / 100.0;
			SheetTransform.ScaleX = ratio;
			SheetTransform.ScaleY = ratio;
		}

		// Get the zoom percentage as an integer between 10 and 500
		public int GetZoomLevel( )
		{
			// The cast truncates, so a scale of 1.257 reads back as 125.
			return (int)( SheetTransform.ScaleX * 100 );
		}

		public List<string>[] GetCurrentLayout( )
		{
			// Builds the same shape ApplyLayout takes: one list per column in use, with the width
			// first, then each panel's Serialize string in child order.
			List<string>[] layout = new List<string>[m_columnsInUse];
			for( int column = 0; column < m_columnsInUse; ++column )
			{
				layout[column] = new List<string>( );
				if( column >= m_specialColumns )
				{
					// Records the live width, so sizes changed with the splitters are kept.
					layout[column].Add( SheetGrid.ColumnDefinitions[
							column - m_specialColumns].Width.ToString( ) );
				}
				else
				{
					// Column 0 has no definition of its own, so "*" is written in its place.
					layout[column].Add( "*" );
				}

				foreach( UIElement child in _columns[column].Children )
				{
					CharSheetPanel panel = child as CharSheetPanel;
					if( !( null == panel ) )
					{
						layout[column].Add( panel.Serialize( ) );
					}
				}
			}
			return layout;
		}

		public static List<string>[] GetDefaultLayout(
				CharacterSheet.PageStyle pageStyle )
		{
			List<string>[] layout = null;
			// Every column starts with a "*" width. Page 1 styles put a header alone in column 0,
			// page 2 styles leave column 0 empty, and custom styles leave every column empty.
			// Portrait styles have 4 columns and landscape styles 5.
			switch( pageStyle )
			{
			case CharacterSheet.PageStyle.PortraitPage1:
				layout = new List<string>[4];
				for( int c = 0; c < layout.Length; ++c )
				{
					layout[c] = new List<string>( );
					layout[c].Add( "*" );
				}
				layout[0].Add( CharSheetPanel.PanelType.HEADER.ToString( ) );
				layout[1].Add( CharSheetPanel.PanelType.INITIATIVE.ToString( ) );
				layout[1].Add( CharSheetPanel.PanelType.ABILITY_SCORES.ToString( ) );
				layout[1].Add( CharSheetPanel.PanelType.HIT_POINTS.ToString( ) );
				layout[1].Add( CharSheetPanel.PanelType.SKILLS.ToString( ) );
				layout[2].Add( CharSheetPanel.PanelType.DEFENSES.ToString( ) );
				layout[2].Add( CharSheetPanel.PanelType.ACTION_POINTS.ToString( ) );
				layout[2].Add( CharSheetPanel.PanelType.RACE_FEATURES.ToString( ) );
				layout[2].Add( CharSheetPanel.PanelType.CLASS_FEATURES.ToString( ) );
				layout[2].Add( CharSheetPanel.PanelType.LANGUAGES.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.MOVEMENT.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.SENSES.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.ATTACK_WORKSPACE.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.DAMAGE_WORKSPACE.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.BASIC_ATTACKS.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.FEATS.ToString( ) );
				break;
			case CharacterSheet.PageStyle.PortraitPage2:
				layout = new List<string>[4];
				for( int c = 0; c < layout.Length; ++c )
				{
					layout[c] = new List<string>( );
					layout[c].Add( "*" );
				}
				layout[1].Add( CharSheetPanel.PanelType.POWERS_PANEL.ToString( ) );
				layout[1].Add( CharSheetPanel.PanelType.OTHER_EQUIPMENT.ToString( ) );
				layout[1].Add( CharSheetPanel.PanelType.COINS_AND_WEALTH.ToString( ) );
				layout[2].Add( CharSheetPanel.PanelType.MAGIC_ITEMS_PANEL.ToString( ) );
				layout[2].Add( CharSheetPanel.PanelType.RITUALS.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.PORTRAIT.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.NOTES_PERSONALITY.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.NOTES_APPEARANCE.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.NOTES_BACKGROUND.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.NOTES_ALLIES.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.NOTES_SESSION.ToString( ) );
				break;
			case CharacterSheet.PageStyle.CustomPortrait:
				layout = new List<string>[4];
				for( int c = 0; c < layout.Length; ++c )
				{
					layout[c] = new List<string>( );
					layout[c].Add( "*" );
				}
				break;
			case CharacterSheet.PageStyle.LandscapePage1:
				layout = new List<string>[5];
				for( int c = 0; c < layout.Length; ++c )
				{
					layout[c] = new List<string>( );
					layout[c].Add( "*" );
				}
				layout[0].Add( CharSheetPanel.PanelType.HEADER_LANDSCAPE.ToString( ) );
				layout[1].Add( CharSheetPanel.PanelType.INITIATIVE.ToString( ) );
				layout[1].Add( CharSheetPanel.PanelType.ABILITY_SCORES.ToString( ) );
				layout[1].Add( CharSheetPanel.PanelType.SKILLS.ToString( ) );
				layout[1].Add( CharSheetPanel.PanelType.LANGUAGES_LANDSCAPE.ToString( ) );
				layout[2].Add( CharSheetPanel.PanelType.DEFENSES.ToString( ) );
				layout[2].Add( CharSheetPanel.PanelType.RACE_FEATURES_LANDSCAPE.ToString( ) );
				layout[2].Add( CharSheetPanel.PanelType.CLASS_FEATURES_LANDSCAPE.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.MOVEMENT.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.SENSES.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.ACTION_POINTS.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.FEATS_LANDSCAPE.ToString( ) );
				layout[4].Add( CharSheetPanel.PanelType.HIT_POINTS.ToString( ) );
				layout[4].Add( CharSheetPanel.PanelType.ATTACK_WORKSPACE.ToString( ) );
				layout[4].Add( CharSheetPanel.PanelType.DAMAGE_WORKSPACE.ToString( ) );
				layout[4].Add( CharSheetPanel.PanelType.BASIC_ATTACKS.ToString( ) );
				break;
			case CharacterSheet.PageStyle.LandscapePage2:
				layout = new List<string>[5];
				for( int c = 0; c < layout.Length; ++c )
				{
					layout[c] = new List<string>( );
					layout[c].Add( "*" );
				}
				layout[1].Add( CharSheetPanel.PanelType.POWERS_PANEL.ToString( ) );
				layout[1].Add( CharSheetPanel.PanelType.COINS_AND_WEALTH.ToString( ) );
				layout[2].Add( CharSheetPanel.PanelType.MAGIC_ITEMS_PANEL.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.NOTES_PERSONALITY.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.NOTES_APPEARANCE.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.NOTES_BACKGROUND.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.NOTES_ALLIES.ToString( ) );
				layout[3].Add( CharSheetPanel.PanelType.OTHER_EQUIPMENT_LANDSCAPE.ToString( ) );
				layout[4].Add( CharSheetPanel.PanelType.PORTRAIT.ToString( ) );
				layout[4].Add( CharSheetPanel.PanelType.NOTES_SESSION_LANDSCAPE.ToString( ) );
				layout[4].Add( CharSheetPanel.PanelType.RITUALS_LANDSCAPE.ToString( ) );
				break;
			case CharacterSheet.PageStyle.CustomLandscape:
				layout = new List<string>[5];
				for( int c = 0; c < layout.Length; ++c )
				{
					layout[c] = new List<string>( );
					layout[c].Add( "*" );
				}
				break;
			}
			// Any other style, such as PowerCards, returns null; the constructor stores it, but
			// card pages never apply a layout.
			return layout;
		}
	}
}
