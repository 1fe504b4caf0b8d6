/*
 * A WPF user control that lays out a character sheet as a series of PageLayout pages in PageGrid,
 * fills some pages with panels and others with power cards, and stores the whole arrangement in
 * the D20Workspace as a delimited string. Layout changes follow one pattern: change _pageLayouts
 * or a setting, call PlacePages to rebuild the grid, then call SaveLayoutData to write
 * RULE.LAYOUT_DATA and push a quick update through the parent window. UpdatePowerCardList builds
 * cards from the character's powers, alternates and loot, and UpdatePowerCardPages then sizes and
 * fills the card pages from the visible ones. Text boxes, check boxes and popups write edits back
 * into the workspace, while mouse handlers resize text panels and pan or zoom the portrait, saving
 * their values as workspace strings.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using D20RulesEngine;
using Microsoft.Windows.Themes;

namespace CharTracker
{
    /// <summary>
    /// Interaction logic for CharacterSheetDisplay.xaml
    /// </summary>
    public partial class CharacterSheetDisplay : UserControl, INotifyPropertyChanged
    {
        #region Event Handlers
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String name)
        {
            // Copying the event to a local before the null test means a handler removed on another
            // thread between the test and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
                handler(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        #region Class Members
        /// <summary>
        /// All character data this control reads or writes goes through _workspace, and
        /// SaveLayoutData also stores the serialized layout there.
        /// </summary>
        protected D20Workspace _workspace = null;
        /// <summary>
        /// _parent supplies the prompts, int parsing, title refresh and UpdateCharBuilder calls
        /// used here. It is also the element the drag handlers hook MouseMove and MouseLeftButtonUp
        /// on, so a drag keeps tracking outside the dragged grid.
        /// </summary>
        protected CharTrackerWindow _parent = null;
        protected bool _mobilePanelColumnsResizable = false;
        /// <summary>
        /// Panels start locked, and the MobilePanelsLocked setter keeps
        /// _mobilePanelColumnsResizable equal to the inverse of this flag.
        /// </summary>
        protected bool _mobilePanelsLocked = true;
        /// <summary>
        /// _zoomLevel is a percentage that SetZoomLevel keeps between 25 and 400. It is passed to
        /// each PageLayout constructed in this class.
        /// </summary>
        protected int _zoomLevel = 100;
        
        /// <summary>
        /// Edits and rests set _isDirty, and SetupLayout clears it at its end; only MakeDirty and
        /// MakeClean write it.
        /// </summary>
        protected bool _isDirty = false;
        /// <summary>
        /// _pageLayouts holds the pages in display order. AddPage keeps PowerCards pages after the
        /// other pages, and UpdatePowerCardPages relies on that order when it trims card pages from
        /// the end.
        /// </summary>
        List<PageLayout> _pageLayouts = new List<PageLayout>();

        /// <summary>
        /// These four characters define the layout string. '&amp;' comes before each page, '|'
        /// separates general settings and columns, '/' separates a page's properties and the panels
        /// within a column, and '=' separates a key from its value.
        /// </summary>
        public const char separatorPage = '&';
        public const char separatorColumn = '|';
        public const char separatorPanel = '/';
        public const char separatorProp = '=';

        /// <summary>
        /// Orientation decides whether PlacePages puts each extra page to the right of the first
        /// one (Horizontal) or below it (Vertical).
        /// </summary>
        protected CharacterSheet.OrientationStyle _currentOrientation = CharacterSheet.OrientationStyle.Vertical;
        /// <summary>
        /// The affinities set the layout of pages created later. _newPageLayoutAffinity applies to
        /// overflow pages from PlacePanel, and _newPowerLayoutAffinity applies to card pages from
        /// UpdatePowerCardPages.
        /// </summary>
        protected CharacterSheet.LayoutStyle _newPageLayoutAffinity = CharacterSheet.LayoutStyle.Portrait;
        protected CharacterSheet.LayoutStyle _newPowerLayoutAffinity = CharacterSheet.LayoutStyle.Portrait;
        protected bool _showPowerCardPages = true;
        protected bool _showBlankPowerCardPage = false;
        protected bool _personalizedData = true;
        protected bool _showOptionalCards = true;
        /// <summary>
        /// There is one holder per weapon, basic attack and note panel. The Get...ByPanel lookups
        /// match panels to holders by reference.
        /// </summary>
        public List<WeaponWorkspaceHolder> WeaponWorkspaceList = new List<WeaponWorkspaceHolder>();
        public List<BasicAttackHolder> BasicAttackList = new List<BasicAttackHolder>();
        public List<NoteHolder> NoteList = new List<NoteHolder>();
        /// <summary>
        /// PowerCardList keeps every card generated so far, in sheet order. UpdatePowerCardList
        /// collapses cards that no character data backs any more instead of removing them, so card
        /// objects persist across updates.
        /// </summary>
        protected List<PowerCard> PowerCardList = new List<PowerCard>();
        /// <summary>
        /// curCustPanel and curPowerCard name the panel or card whose selection or note popup is
        /// open. Both are null when no such popup is open.
        /// </summary>
        public CharSheetPanel curCustPanel = null;
        public PowerCardPower curPowerCard = null;
        protected bool _showPageNumbers = true;

        /// <summary>
        /// These five fields carry a pending stat edit from TaggedTextBox_LostFocus through the
        /// user edit popup: the stat key and signed difference to apply, the text to restore on
        /// cancel, whether to quick update, and the text box that raised the edit.
        /// </summary>
        protected int _statDiffVal = 0;
        protected string _statToEdit = string.Empty;
        protected string _statOrigVal = string.Empty;
        protected bool _statQuickUpdate = false;
        protected TextBox _statTextBox = null;

        protected bool _showAllWeaponsForCards = false;

        /// <summary>
        /// This drag state is shared by the text resize and portrait pan handlers. It holds the
        /// window-relative start point, the portrait margin when the drag began, and the view and
        /// unscaled image sizes that PortraitTranslate clamps against.
        /// </summary>
        Point _startDragPoint = new Point();
        Thickness _oldMargin;
        Point _curViewSize = new Point();
        Point _curImageSize = new Point();
        #endregion

        #region Properties
        public D20Workspace Workspace
        {
            get { return _workspace; }
            set { _workspace = value; }
        }
        public CharTrackerWindow ParentWindow
        {
            get { return _parent; }
        }
        /// <summary>
        /// Update sets this from the workspace Name, but only when that value is non-empty.
        /// </summary>
        public string DisplayName { get; set; }
        public bool MobilePanelsLocked
        {
            get { return _mobilePanelsLocked; }
            // Setting the lock also flips column resizing. Only MobilePanelColumnsResizable raises
            // PropertyChanged, so bindings see the change through that name.
            set { _mobilePanelsLocked = value; MobilePanelColumnsResizable = !value; }
        }
        public bool MobilePanelColumnsResizable
        {
            get { return _mobilePanelColumnsResizable; }
            set { _mobilePanelColumnsResizable = value; OnPropertyChanged("MobilePanelColumnsResizable"); }
        }
        public bool IsDirty { get { return _isDirty; } }
        public void MakeDirty() { _isDirty = true; }
        public void MakeClean() { _isDirty = false; }
        /// <summary>
        /// The list can be replaced as a whole. Setting it does not re-place pages; the methods
        /// here use the new list on their next call.
        /// </summary>
        public List<PageLayout> PageLayouts { get { return _pageLayouts; } set { _pageLayouts = value; } }
        public CharacterSheet.OrientationStyle CurrentOrientationStyle { get { return _currentOrientation; } }
        public CharacterSheet.LayoutStyle NewPageLayoutAffinity { get { return _newPageLayoutAffinity; } }
        public CharacterSheet.LayoutStyle NewPowerLayoutAffinity { get { return _newPowerLayoutAffinity; } }
        public bool ShowPowerCardPages { get { return _showPowerCardPages; } }
        public bool ShowBlankPowerCardPage { get { return _showBlankPowerCardPage; } }
        public bool PersonalizedData { get { return _personalizedData; } }
        public bool ShowOptionalCards { get { return _showOptionalCards; } }
        public bool ShowAllWeaponsForCards { get { return _showAllWeaponsForCards; } }
        public bool ShowPageNumbers { get { return _showPageNumbers; } }
        public bool IsBlankSheet { get; set; }
        #endregion

        #region CharacterSheet
        /// <summary>
        /// InitializeComponent must run before SetupLayout, because page placement uses PageGrid
        /// and other elements created from the XAML. A blank sheet hides optional cards and
        /// requests the blank card page, but a layout string read in SetupLayout can override both
        /// flags.
        /// </summary>
        public CharacterSheetDisplay(CharTrackerWindow parent, D20Workspace workspace, bool isBlank)
        {
            _parent = parent;
            _workspace = workspace;
            IsBlankSheet = false;
            this.InitializeComponent(); // Loads Stuff from CharacterSheetDisplay.xaml
            if (isBlank)
            {
                IsBlankSheet = true;
                _showOptionalCards = false;
                _showBlankPowerCardPage = true;
            }
            SetupLayout();
        }

        // Reset the erases all user data and sets up a blank sheet.
        public void Reset()
        {
            // Holder lists and cards are cleared before SetupLayout, so the rebuild generates
            // every card again from the current workspace instead of matching old cards.
            WeaponWorkspaceList.Clear();
            BasicAttackList.Clear();
            NoteList.Clear();
            PowerCardList.Clear();
            SetupLayout();
        }

        private void SetupLayout()
        {
            // The saved default layout from application settings wins when it is non-empty and
            // either OverrideFileLayout is set or the workspace has no layout. Otherwise the
            // workspace's own layout is used, and with neither, a fresh two-page portrait layout
            // is built. DeserializeLayout does not place pages, so PlacePages follows each call to
            // it.
            if (Properties.Settings.Default.DefaultLayout != string.Empty &&
                (Properties.Settings.Default.OverrideFileLayout || _workspace.GetTextString(RULE.LAYOUT_DATA) == string.Empty))
            {
                DeserializeLayout(Properties.Settings.Default.DefaultLayout);
                PlacePages();
            }
            else if (_workspace.GetTextString(RULE.LAYOUT_DATA) != string.Empty)
            {
                DeserializeLayout(_workspace.GetTextString(RULE.LAYOUT_DATA));
                PlacePages();
            }
            else
            {
                // ResetLayout already places and saves the pages, so only the panel lock is set
                // here.
                InitializePageLayouts();
                this.MobilePanelsLocked = true;
            }
            // SaveLayoutData runs during loading and can mark the sheet dirty through
            // UpdateWorkspace. Clearing the flag here means a freshly opened sheet starts
            // unmodified.
            MakeClean();
        }

        #endregion

        #region CharacterSheet Sub-Panel and Page Methods
        private void InitializePageLayouts()
        {
            ResetLayout(CharacterSheet.LayoutStyle.Portrait);
        }

        /// <summary>
        /// Only grid placement depends on orientation, so the pages are re-placed without updating
        /// their content. The orientation is saved as part of the layout string.
        /// </summary>
        public void ChangeOrientation(CharacterSheet.OrientationStyle newOrientation)
        {
            _currentOrientation = newOrientation;

            PlacePages();
            SaveLayoutData();
        }

        public PageLayout AddPage(CharacterSheet.PageStyle style, CharacterSheet.LayoutStyle layout, bool redraw)
        {
            return AddPage(style, layout, redraw, false);
        }

        /// <summary>
        /// Creates a page at the current zoom. A non-card page is inserted at the index of the
        /// first PowerCards page, which keeps card pages after the others; a card page is appended.
        /// For example, with [PortraitPage1, PortraitPage2, PowerCards, PowerCards], a new portrait
        /// page lands at index 2. With redraw false the caller must run Update and PlacePages
        /// itself. The layout is saved either way.
        /// </summary>
        public PageLayout AddPage(CharacterSheet.PageStyle style, CharacterSheet.LayoutStyle layout, bool redraw, bool blank)
        {
            // The value stays -1 when no PowerCards page exists or when the new page is itself a
            // card page, and in that case the page is appended.
            int powerCardFirst = -1;

            // If this page is a power card page insert it before any existing power card pages
            if (CharacterSheet.PageStyle.PowerCards != style)
            {
                for (int i=0; i < _pageLayouts.Count; i++)
                {
                    if (CharacterSheet.PageStyle.PowerCards == _pageLayouts[i].BaseStyle)
                    {
                        powerCardFirst = i;
                        break;
                    }
                }
            }

            PageLayout newPage = new PageLayout(style, layout, _zoomLevel, this);
            newPage.IsBlankPage = blank;

            if (powerCardFirst < 0)
            {
                _pageLayouts.Add(newPage);
            }
            else
            {
                _pageLayouts.Insert(powerCardFirst, newPage);
            }

            if (redraw)
            {
                newPage.Update();
                PlacePages();
            }

            SaveLayoutData();
            return newPage;
        }

        /// <summary>
        /// Sums the panels across all columns of each non-card page and removes pages with no
        /// columns or only empty columns. Pages are removed after the scan, because removing from
        /// _pageLayouts inside its foreach would invalidate the enumerator. Returns the number
        /// removed, for example 1 when only the second of two sheet pages was empty.
        /// </summary>
        public int RemoveEmptyPages()
        {
            int count = 0;
            Stack<PageLayout> pageRemove = new Stack<PageLayout>();

            foreach (PageLayout page in _pageLayouts)
            {
                if (CharacterSheet.PageStyle.PowerCards != page.BaseStyle)
                {
                    int panelCount = 0;
                    if (null != page.Columns && page.Columns.Count > 0)
                    {
                        foreach (StackPanel column in page.Columns)
                        {
                            panelCount += column.Children.Count;
                        }
                    }
                    if (panelCount == 0)
                    {
                        pageRemove.Push(page);
                    }
                }
            }

            count = pageRemove.Count;
            foreach (PageLayout page in pageRemove)
            {
                _pageLayouts.Remove(page);
            }
            PlacePages();
            SaveLayoutData();
            return count;
        }

        /// <summary>
        /// Out-of-range indexes are ignored. A valid removal re-places and saves at once, and
        /// UpdatePowerCardPages relies on that when it trims pages.
        /// </summary>
        public void RemovePage(int pageIdx)
        {
            if (pageIdx < 0 || pageIdx >= _pageLayouts.Count)
               return; 

            _pageLayouts.RemoveAt(pageIdx);
            PlacePages();
            SaveLayoutData();
        }

        /// <summary>
        /// Rebuilds PageGrid from _pageLayouts. It clears the children, trims the column and row
        /// definitions back to the three defined in XAML, then adds each displayed page with a
        /// fresh page number and the current player and character names. Pages that are not
        /// displayed are skipped and do not take a page number.
        /// </summary>
        public void PlacePages()
        {
            // Add Player/Character Name Data to new page
            string playerName = _workspace.GetTextString("Player");
            string characterName = _workspace.GetTextString(RULE.NAME);

            // Remove All Pages
            PageGrid.Children.Clear();

            // Remove all but the 3 initial Column Definitions
            while (PageGrid.ColumnDefinitions.Count > 3)
            {
                PageGrid.ColumnDefinitions.RemoveAt(PageGrid.ColumnDefinitions.Count - 1);
            }

            // Remove all but the 3 initial Row Definitions
            while (PageGrid.RowDefinitions.Count > 3)
            {
                PageGrid.RowDefinitions.RemoveAt(PageGrid.RowDefinitions.Count - 1);
            }

            // Reinsert the Pages in order
            int pageCount = 0;
            foreach (PageLayout page in _pageLayouts)
            {
                if (page.IsDisplayed)
                {
                    page.PageNumber.Text = "Page " + (pageCount + 1);
                    page.PlayerName.Text = playerName;
                    page.CharacterName.Text = characterName;

                    // The first displayed page sits in the centre cell of the XAML's three rows
                    // and columns. Each later page adds a star-sized track for itself and a
                    // 20-pixel gap track, then takes index 2n+1. In Horizontal mode the second
                    // page (n = 1) goes in column 3 with column 4 as its gap, and the third page
                    // goes in column 5. Vertical mode does the same with rows.
                    if (pageCount < 1)
                    {
                        // First page goes in the standard slot
                        Grid.SetColumn(page, 1); // Column 1
                        Grid.SetRow(page, 1); // Row 1
                        Panel.SetZIndex(page, 1);

                        PageGrid.Children.Add(page);
                    }
                    else
                    {
                        // Any other pages we have to create new column/row definitions
                        GridLengthConverter converter = new GridLengthConverter();
                        ColumnDefinition cd = null;
                        RowDefinition rd = null;
                        if (CharacterSheet.OrientationStyle.Horizontal == CurrentOrientationStyle)
                        {
                            cd = new ColumnDefinition();
                            cd.Width = (GridLength)converter.ConvertFromString("*");
                            PageGrid.ColumnDefinitions.Add(cd);

                            cd = new ColumnDefinition();
                            cd.Width = (GridLength)converter.ConvertFromString("20");
                            PageGrid.ColumnDefinitions.Add(cd);

                            Grid.SetColumn(page, pageCount*2 + 1); // Column 2,4
                            Grid.SetRow(page, 1); // Row 1

                            Panel.SetZIndex(page, 1);

                            PageGrid.Children.Add(page);
                        }
                        else if (CharacterSheet.OrientationStyle.Vertical == CurrentOrientationStyle)
                        {
                            rd = new RowDefinition();
                            rd.Height = (GridLength)converter.ConvertFromString("*");
                            PageGrid.RowDefinitions.Add(rd);

                            rd = new RowDefinition();
                            rd.Height = (GridLength)converter.ConvertFromString("20");
                            PageGrid.RowDefinitions.Add(rd);

                            Grid.SetColumn(page, 1); // Column 1
                            Grid.SetRow(page, pageCount*2 + 1); // Row 2,4

                            Panel.SetZIndex(page, 1);

                            PageGrid.Children.Add(page);
                        }
                    }
                    pageCount++;
                }
            }
        }

        /// <summary>
        /// Chooses the column for a new or moved panel. Column 0 of each page is measured but never
        /// chosen; its height is added to each other column's summed child heights to give the
        /// length compared. The first empty column found ends the search. Otherwise the column with
        /// the smallest combined length wins, provided it is shorter than the starting curShortLen.
        /// Returns null when no column qualifies, for example when every displayed page has a
        /// single column.
        /// </summary>
        public PanelPlacementInfo GetPanelPlacement()
        {
            // Place on each page in order
            PanelPlacementInfo info = new PanelPlacementInfo();

            StackPanel possibleSP = null;

            foreach (PageLayout page in _pageLayouts)
            {
                if (page.IsDisplayed && null != page.Columns && page.Columns.Count >= 1)
                {
                    // Because of &=, one displayed page with a non-zero height clears the flag.
                    // PlacePanel sends the panel through its overflow path while the flag is still
                    // set.
                    info.allPagesZero &= (0 == page.ActualHeight);
                    double curFirstLen = page.Columns[0].ActualHeight;

                    // Check all columns on the page except the first
                    for (int i = 1; i < page.Columns.Count; i++)
                    {
                        StackPanel sp = page.Columns[i];
                        if (sp.Children.Count < 1)
                        {
                             // Empty column get it!
                            info.pageToAddTo    = page;
                            info.spToAddTo      = sp;
                            info.curShortLen    = curFirstLen;
                            break;
                        }
                        else
                        {
                            double sum = 0.0;
                            foreach (FrameworkElement element in sp.Children)
                            {
                                sum += element.ActualHeight;
                            }

                            // Example: a first column 300 high and this column holding panels of
                            // 200 and 150 give a length of 650. This column becomes the candidate,
                            // along with its page, only if 650 is below the shortest length so
                            // far.
                            if (sum + curFirstLen < info.curShortLen)
                            {
                                info.pageToAddTo    = page;
                                possibleSP          = sp;
                                info.curShortLen    = sum + curFirstLen;
                            }
                        }
                    }
                    // The search stops at the first page that has an empty column, so earlier
                    // pages fill before later ones.
                    if (null != info.spToAddTo)
                        break;
                }
            }
            // When no column is empty anywhere, the shortest column found is used instead.
            if (null == info.spToAddTo && null != possibleSP)
                info.spToAddTo = possibleSP;
            if (null == info.spToAddTo)
                return null;

            return info;
        }

        /// <summary>
        /// This overload asks the user before adding an overflow page.
        /// </summary>
        public void AddNewPanel(CharSheetPanel.PanelType type)
        {
            AddNewPanel(type, true);
        }

        // Add's a panel to the sheet figuring out if any updates are necessary
        public void AddNewPanel(CharSheetPanel.PanelType type, bool promptUser)
        {
            // The new panel is built with the chosen page as its parent before placement, because
            // PlacePanel may move it to a fresh page. When GetPanelPlacement finds no column, no
            // panel is created.
            PanelPlacementInfo ppi = GetPanelPlacement();

            if (null != ppi)
            {
                CharSheetPanel panel = new CharSheetPanel(type, ppi.pageToAddTo, string.Empty);
                PlacePanel(panel, ppi, promptUser, true);
            }
        }

        /// <summary>
        /// Re-places an existing panel without prompting. The panel must already be detached from
        /// its old StackPanel, because a WPF element can be a child of only one panel and
        /// Children.Add would throw otherwise.
        /// </summary>
        public void MovePanel(CharSheetPanel panel)
        {
            PanelPlacementInfo ppi = GetPanelPlacement();

            if (null != ppi)
            {
                PlacePanel(panel, ppi, false, false);
            }
        }

        /// <summary>
        /// UpdatePanel runs before insertion and UpdateLayout right after it, so panel.ActualHeight
        /// is measured when the fit test reads it. If pages have never been measured, or the column
        /// length plus the panel exceeds the page's ContentGrid height, a sheet page of the current
        /// affinity is added and the panel moves to its column 1. Example: 650 used, a 200-high
        /// panel and an 800-high grid give 850 &gt; 800. Declining the prompt leaves the panel
        /// where it was added.
        /// </summary>
        public void PlacePanel(CharSheetPanel panel, PanelPlacementInfo ppi, bool promptUser, bool isNew)
        {
            if (null == ppi)
                return;

            panel.UpdatePanel();
            ppi.spToAddTo.Children.Add(panel);
            ppi.spToAddTo.UpdateLayout();

            if (ppi.allPagesZero ||
                ppi.curShortLen + panel.ActualHeight > ppi.pageToAddTo.ContentGrid.ActualHeight)
            {
                if (!promptUser || _parent.ShowQuery("Place Panel Warning", "The new panel you've added does not fit cleanly into the existing pages. Click Okay to have a new page added and place the new panel on it or Cancel to prevent creating a new page but add the new panel to existing pages."))
                {
                    CharacterSheet.PageStyle newPageType = (_newPageLayoutAffinity == CharacterSheet.LayoutStyle.Landscape) ? CharacterSheet.PageStyle.LandscapePage1 : CharacterSheet.PageStyle.PortraitPage1;
                    // AddPage redraws here, which also places the pages. The new page's Columns
                    // must contain index 1 after Update, because the panel is moved into that
                    // column.
                    PageLayout newPage = AddPage(newPageType, _newPageLayoutAffinity, true);
                    newPage.Update();

                    // m_parent is pointed at the new page so that it matches the column the panel
                    // moves into.
                    panel.m_parent = newPage;

                    // Make panel child of StackPanel
                    ppi.spToAddTo.Children.Remove(panel);

                    // Add this panel to its parent stack panel
                    newPage.Columns[1].Children.Add(panel);
                    panel.UpdatePanel();
                }
            }
            
            // The layout is saved whether or not a new page was added.
            SaveLayoutData();
        }
        #endregion

        #region Character Data Handlers
        public void DebugLine(String msg)
        {
            bool breakhere = false;
        }

        /// <summary>
        /// Refreshes the sheet from the workspace. With resetLists, each basic attack and weapon
        /// holder is updated, note holders are re-initialized and the card list is regenerated
        /// before any page draws, so the pages render current data. Without it, only the pages are
        /// redrawn. The parent window's title is refreshed last, after any change to DisplayName.
        /// </summary>
        public void Update(bool resetLists)
        {
            if (resetLists)
            {
                foreach (BasicAttackHolder holder in BasicAttackList)
                {
                    holder.Update();
                }
                foreach (WeaponWorkspaceHolder holder in WeaponWorkspaceList)
                {
                    holder.Update();
                }
                foreach (NoteHolder holder in NoteList)
                {
                    holder.Initialize();
                }
                UpdatePowerCardList(false);
            }

            UpdateCharSheetPages();
            UpdatePowerCardPages();

            // Get the updated name for the sheet
            String charName = _workspace.GetTextString("Name");
            if (null != charName &&
                string.Empty != charName)
            {
                this.DisplayName = charName;
            }

            _parent.SetTitle();
        }
        public void Update()
        {
            Update(true);
        }

        /// <summary>
        /// Updates only the displayed sheet pages. UpdatePowerCardPages fills and updates the card
        /// pages separately.
        /// </summary>
        private void UpdateCharSheetPages()
        {
            int counter = 1;
            foreach (PageLayout page in _pageLayouts)
            {
                DebugLine("      START CharSheet PAGE ( " + counter + " ) Update");
                if (page.IsDisplayed && CharacterSheet.PageStyle.PowerCards != page.BaseStyle)
                {
                    page.Update();
                }
                DebugLine("      END CharSheet PAGE ( " + counter + " ) Update");
                counter++;
            }
        }

        unsafe bool CharElemHasPowerCard(CharElement* charElem)
        {
            return !String.IsNullOrEmpty(GetCharElemPowerCardId(charElem));
        }
        /// <summary>
        /// Maps a character element to its rules element and reuses the rules-element lookup, so
        /// both kinds share one id scheme.
        /// </summary>
        unsafe string GetCharElemPowerCardId(CharElement* charElem)
        {
            if (null == charElem)
                return string.Empty;
            RulesElement* rulesElem = _workspace.CharToRulesElement(charElem);
            return GetRulesElemPowerCardId(rulesElem);
        }

        unsafe bool RulesElemHasPowerCard(RulesElement* rulesElem)
        {
            return !String.IsNullOrEmpty(GetRulesElemPowerCardId(rulesElem));
        }
        /// <summary>
        /// Builds the card id for a rules element: '_CUSTOM_' plus the name for custom elements, or
        /// the element's ID otherwise. The id is returned only when PowerCardList already holds a
        /// card with that InternalId. An empty string means no card exists yet or the element is
        /// null, and the Has... wrappers turn that into a bool.
        /// </summary>
        unsafe string GetRulesElemPowerCardId(RulesElement* rulesElem)
        {
            if (null == rulesElem) return string.Empty;
            String id = _workspace.RulesElementCustom(rulesElem) ? "_CUSTOM_" + _workspace.RulesElementName(rulesElem) : _workspace.RulesElementID(rulesElem);
            foreach (PowerCard card in PowerCardList)
            {
                 // Check to see if a card already exists for this power/alternate
                if (card.InternalId == id)
                    return id;
            }
            return string.Empty;
        }

        unsafe bool CharLootHasPowerCard(CharLoot* loot)
        {
            return !String.IsNullOrEmpty(GetCharLootPowerCardId(loot));
        }
        /// <summary>
        /// Loot ids follow their own scheme. A custom base item gives '_CUSTOM_' plus its name;
        /// otherwise the id is the base item's ID, with the enchantment's ID appended directly when
        /// there is one. As with the other lookups, the id is returned only when a card already has
        /// it.
        /// </summary>
        unsafe string GetCharLootPowerCardId(CharLoot* loot)
        {
            string id = string.Empty;
            if (null == loot)
                return id;

            // IDs are inconsistent on CharLoot elements need this hack
            RulesElement* baseItem = _workspace.CharLootBase(loot);
            if (_workspace.RulesElementCustom(baseItem))
            {
                id = "_CUSTOM_" + _workspace.RulesElementName(baseItem);
            }
            else
            {
                RulesElement* enchant = _workspace.CharLootEnchant(loot);
                id = (null == baseItem) ? string.Empty :
                    ((null == enchant) ? _workspace.RulesElementID(baseItem) : _workspace.RulesElementID(baseItem) + _workspace.RulesElementID(enchant));
            }
            foreach (PowerCard card in PowerCardList)
            {
                 // Check to see if a card already exists for this power/alternate
                if (card.InternalId == id)
                    return id;
            }
            return string.Empty;
        }

        bool SpecialHasPowerCard(string type)
        {
            return null != GetSpecialPowerCard(type);
        }
        /// <summary>
        /// Special cards use fixed strings as their InternalId, so this returns the matching card
        /// itself rather than an id.
        /// </summary>
        PowerCard GetSpecialPowerCard(string type)
        {
            foreach (PowerCard card in PowerCardList)
            {
                // Check to see if a card already exists for this power/alternate
                if (card.InternalId == type)
                    return card;
            }
            return null;
        }

        /// <summary>
        /// Brings PowerCardList in line with the character without removing any card. A power,
        /// alternate or loot item whose id already has a card is only marked visible; otherwise a
        /// new card is generated and queued by type. Optional special cards are appended at once,
        /// then the queues are appended in PowerTypes order, so new cards come after existing ones,
        /// sorted by type. Finally, cards seen in this pass become Visible and all others
        /// Collapsed. Without workspace rights nothing changes.
        /// </summary>
        public unsafe void UpdatePowerCardList(bool eeShow)
        {
            if (!_workspace.HasRights())
            {
                return;
            }

            // There is one queue per entry in PowerCardFactory.PowerTypes, and each queue's index
            // is its type's index in that list.
            Queue<PowerCard>[] tempCardsList = new Queue<PowerCard>[PowerCardFactory.PowerTypes.Count];
            for (int i = 0; i < PowerCardFactory.PowerTypes.Count; i++)
            {
                tempCardsList[i] = new Queue<PowerCard>();
            }

            List<string> visiblePowerCards = new List<string>();

            // Character powers
            CharElement* nextCharPower = null;
            RulesElement* nextPower = null;
            CharLoot* nextLootItem = null;
            string curType = null;
            int curTypeIdx = 0;

            // Each call passes the previous element to get the next one, starting from null, and
            // the loop ends when null comes back.
            while (null != (nextCharPower = _workspace.IterateCharElements(nextCharPower, _workspace.StockTypePower())))
            {
                string id = GetCharElemPowerCardId(nextCharPower);
                if (!string.IsNullOrEmpty(id))
                {
                    visiblePowerCards.Add(id);
                    continue;
                }

                PowerCard nextPowerCard = PowerCardFactory.GenerateFromCharElementPower(this, nextCharPower, true);

                if (null != nextPowerCard)
                {
                    curTypeIdx = PowerCardFactory.PowerTypes.IndexOf(nextPowerCard.Type);
                    // Only cards whose type is at positions 0 to 4 of PowerTypes are kept. A
                    // generated card with a type outside that range, or not in the list at all
                    // (IndexOf gives -1), is discarded.
                    if (0 <= curTypeIdx && curTypeIdx <= 4)
                    {
                        visiblePowerCards.Add(nextPowerCard.InternalId);
                        tempCardsList[curTypeIdx].Enqueue(nextPowerCard);
                    }
                }
            }

            // Rules powers
            for (uint i = _workspace.AlternateCount(), j = 0; j < i; j++)
            {
                // Alternates are read by index from 0 to AlternateCount - 1, and a null entry is
                // skipped.
                nextPower = _workspace.GetAlternate(j);
                if (null != nextPower)
                {
                    string id = GetRulesElemPowerCardId(nextPower);
                    if (!string.IsNullOrEmpty(id))
                    {
                        visiblePowerCards.Add(id);
                        continue;
                    }

                    PowerCard nextPowerCard = PowerCardFactory.GenerateFromRulesElementPower(this, nextPower, true);
                    if (null != nextPowerCard)
                    {
                        curTypeIdx = PowerCardFactory.PowerTypes.IndexOf(nextPowerCard.Type);
                        if (0 <= curTypeIdx && curTypeIdx <= 4)
                        {
                            visiblePowerCards.Add(nextPowerCard.InternalId);
                            tempCardsList[curTypeIdx].Enqueue(nextPowerCard);
                        }
                    }
                }
            }

            // Loot items
            curType = "Magic Item";
            // Every loot card goes into the Magic Item queue, without the type range check used
            // for powers.
            curTypeIdx = PowerCardFactory.PowerTypes.IndexOf(curType);
            while (null != (nextLootItem = _workspace.IterateCharLoot(nextLootItem)))
            {
                string id = GetCharLootPowerCardId(nextLootItem);
                if (!string.IsNullOrEmpty(id))
                {
                    visiblePowerCards.Add(id);
                    continue;
                }

                PowerCard nextPowerCard = PowerCardFactory.GenerateFromCharLoot(this, nextLootItem);
                if (null != nextPowerCard)
                {
                    visiblePowerCards.Add(nextPowerCard.InternalId);
                    tempCardsList[curTypeIdx].Enqueue(nextPowerCard);
                }
            }

            // Special values for characters
            if (_showOptionalCards)
            {
                // The three special cards are created once and afterwards only marked visible
                // again. When optional cards are off they are not marked, so existing special
                // cards are collapsed by the visibility pass below.
                if (!SpecialHasPowerCard("CharSummaryCard"))
                {
                    PowerCardList.Add(PowerCardFactory.GenerateSpecialCard(this, "CharSummaryCard"));
                }
                visiblePowerCards.Add("CharSummaryCard");

                if (!SpecialHasPowerCard("ActionPointCard"))
                {
                    PowerCardList.Add(PowerCardFactory.GenerateSpecialCard(this, "ActionPointCard"));
                }
                visiblePowerCards.Add("ActionPointCard");

                if (!SpecialHasPowerCard("SecondWindCard"))
                {
                    PowerCardList.Add(PowerCardFactory.GenerateSpecialCard(this, "SecondWindCard"));
                }
                visiblePowerCards.Add("SecondWindCard");
            }

            // Add each queue back to the list so they're ordered by power type
            for (int i = 0; i < tempCardsList.Length; i++)
            {
                // Draining the queues in index order puts all new cards of the first type before
                // those of the second, and so on. Within a type, cards keep the order in which
                // they were found.
                while (tempCardsList[i].Count > 0)
                {
                    PowerCardList.Add(tempCardsList[i].Dequeue());
                }
            }

            // Don't show cards we don't want
            if (eeShow)
            {
                // eeShow adds one more fixed special card after the queued ones. It is visible
                // only on passes that pass true.
                if (!SpecialHasPowerCard("Aloecius"))
                {
                    PowerCardList.Add(PowerCardFactory.GenerateSpecialCard(this, "Aloecius"));
                }
                visiblePowerCards.Add("Aloecius");
            }

            foreach(PowerCard card in PowerCardList)
            {
                // UpdatePowerCardPages counts and places only Visible cards, so this visibility
                // decides which cards appear.
                card.Visibility = visiblePowerCards.Contains(card.InternalId) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sizes the card pages to the number of visible cards, fills them in list order and adds
        /// the blank card page when asked. Capacity is the sum of MaxNumCards over the non-blank
        /// card pages. Pages are added until capacity covers the visible count, then removed from
        /// the end while the rest still covers it. Example at 8 cards per page with 10 visible:
        /// from 0, two pages are added for 16, and removing one would leave 8 &lt; 10. With three
        /// pages (24), one is dropped.
        /// </summary>
        public void UpdatePowerCardPages()
        {
            bool placePages = false;

            // Put the user controlled data in the power card pages
            int reqCards = 0;
            int pageIdx = -1;

            bool blankEmpty = false;

            // powerMetrics pairs each non-blank card page's capacity with its index in
            // _pageLayouts. Entries are added in increasing index order, so the last entry is the
            // highest-indexed card page.
            List<IntIntHash> powerMetrics = new List<IntIntHash>();
            
            foreach (PageLayout page in _pageLayouts)
            {
                // pageIdx counts every page, power card or not, so it holds the page's index in
                // _pageLayouts for the RemovePage call below.
                pageIdx++;
                if (CharacterSheet.PageStyle.PowerCards != page.BaseStyle)
                {
                    continue;
                }
                if (page.IsBlankPage)
                {
                    blankEmpty = true;
                    continue;
                }

                reqCards += page.MaxNumCards;
                powerMetrics.Add(new IntIntHash(page.MaxNumCards, pageIdx));
            }

            int numVisiblePowerCards = 0;
            foreach(PowerCard card in PowerCardList)
            {
                if (Visibility.Visible == card.Visibility)
                    numVisiblePowerCards++;
            }

            while (reqCards < numVisiblePowerCards)
            {
                PageLayout newPage = AddPage(CharacterSheet.PageStyle.PowerCards, _newPowerLayoutAffinity, false);
                // SetCardMeasure runs before MaxNumCards is read, so the new page's capacity is
                // known before the next loop test.
                newPage.SetCardMeasure();
                reqCards += newPage.MaxNumCards;
                powerMetrics.Add(new IntIntHash(newPage.MaxNumCards, _pageLayouts.IndexOf(newPage)));
                placePages = true;
            }

            // Removing the highest-indexed page first leaves the stored indexes of the remaining
            // entries valid. RemovePage re-places and saves on each removal.
            while (powerMetrics.Count > 0 &&
                   reqCards - powerMetrics.Last().MaxCards >= numVisiblePowerCards)
            {
                RemovePage(powerMetrics.Last().PageIndex);
                reqCards -= powerMetrics.Last().MaxCards;
                powerMetrics.Remove(powerMetrics.Last());
                placePages = true;
            }

            // Assign the power cards to the pages
            int cardsIdx = 0;
            foreach (PageLayout page in _pageLayouts)
            {
                if (CharacterSheet.PageStyle.PowerCards != page.BaseStyle || page.IsBlankPage)
                    continue;

                // Each of the page's MaxNumCards slots takes the next Visible card. Once the list
                // runs out, the remaining slots stay empty while cardsIdx keeps advancing.
                for (int i = 0; i < page.MaxNumCards; i++)
                {
                    // Skip any hidden PowerCards
                    while (cardsIdx < PowerCardList.Count && Visibility.Visible != PowerCardList[cardsIdx].Visibility)
                    {
                        cardsIdx++;
                    }

                    if (cardsIdx < PowerCardList.Count)
                    {
                        page.PowerCards.Add(PowerCardList[cardsIdx]);
                    }

                    cardsIdx++;
                }
                page.Update();
            }

            // Slap the blank cards page on the end of everything
            if (!blankEmpty && _showBlankPowerCardPage)
            {
                // The blank page is added only when none exists yet. It is marked blank, so the
                // capacity count and card assignment above skip it. It holds two blank cards each
                // of At-Will, Encounter, Daily and Utility.
                PageLayout newPage = AddPage(CharacterSheet.PageStyle.PowerCards, _newPowerLayoutAffinity, false, true);
                newPage.SetCardMeasure();
                newPage.PowerCards.Add(PowerCardFactory.GenerateBlankCard(this, "At-Will"));
                newPage.PowerCards.Add(PowerCardFactory.GenerateBlankCard(this, "At-Will"));
                newPage.PowerCards.Add(PowerCardFactory.GenerateBlankCard(this, "Encounter"));
                newPage.PowerCards.Add(PowerCardFactory.GenerateBlankCard(this, "Encounter"));
                newPage.PowerCards.Add(PowerCardFactory.GenerateBlankCard(this, "Daily"));
                newPage.PowerCards.Add(PowerCardFactory.GenerateBlankCard(this, "Daily"));
                newPage.PowerCards.Add(PowerCardFactory.GenerateBlankCard(this, "Utility"));
                newPage.PowerCards.Add(PowerCardFactory.GenerateBlankCard(this, "Utility"));
                newPage.Update();
                placePages = true;
            }
            // Grid placement is redone only when this method added or removed pages; filling
            // existing pages needs only their Update.
            if (placePages)
            {
                PlacePages();
            }
        }

        /// <summary>
        /// Flips the card page layout affinity and removes every card page, the blank one included,
        /// so UpdatePowerCardPages rebuilds them all in the new layout. The index advances only
        /// when nothing was removed, because RemoveAt shifts the next page into the current slot.
        /// </summary>
        public void TogglePowerCardLayout()
        {
            // Toggle our basic power card layout
            _newPowerLayoutAffinity = (CharacterSheet.LayoutStyle.Portrait == _newPowerLayoutAffinity) ? CharacterSheet.LayoutStyle.Landscape : CharacterSheet.LayoutStyle.Portrait;

            // Remove all current Power Card Pages
            int counter = 0;
            while (counter < _pageLayouts.Count)
            {
                if (CharacterSheet.PageStyle.PowerCards == _pageLayouts[counter].BaseStyle)
                    _pageLayouts.RemoveAt(counter);
                else
                    counter++;

            }

            UpdatePowerCardPages();
            SaveLayoutData();
        }

        /// <summary>
        /// Shows or hides all card pages, the blank one included, through IsDisplayed. PlacePages
        /// then skips the hidden pages and renumbers the rest.
        /// </summary>
        public void TogglePowerCardPages()
        {
            _showPowerCardPages = !_showPowerCardPages;

            foreach (PageLayout page in _pageLayouts)
            {
                if (CharacterSheet.PageStyle.PowerCards == page.BaseStyle)
                {
                    page.IsDisplayed = _showPowerCardPages;
                }
            }

            PlacePages();
            SaveLayoutData();
        }

        /// <summary>
        /// Flips the blank page flag. With doUpdate false only the flag changes and nothing is
        /// saved. Otherwise an existing blank page is shown or hidden. If there is none,
        /// UpdatePowerCardPages is called, and it creates the page only when the flag is now on.
        /// </summary>
        public void ToggleBlankPowerCardPage(bool doUpdate)
        {
            _showBlankPowerCardPage = !_showBlankPowerCardPage;
            if (!doUpdate)
                return;

            bool cardsFound = false;
            foreach (PageLayout page in _pageLayouts)
            {
                if (CharacterSheet.PageStyle.PowerCards == page.BaseStyle && page.IsBlankPage)
                {
                    page.IsDisplayed = _showBlankPowerCardPage;
                    cardsFound = true;
                    PlacePages();
                    break;
                }
            }

            if (!cardsFound)
            {
                UpdatePowerCardPages();
            }
            SaveLayoutData();
        }
        public void ToggleBlankPowerCardPage()
        {
            ToggleBlankPowerCardPage(true);
        }

        /// <summary>
        /// Flips whether the three optional special cards show. With doUpdate, the card list is
        /// rebuilt, which collapses or restores those cards, and the card pages are resized to
        /// match. The flag is saved either way.
        /// </summary>
        public void ToggleOptionalCards(bool doUpdate)
        {
            _showOptionalCards = !_showOptionalCards;

            if(doUpdate)
            {
                UpdatePowerCardList(false);
                UpdatePowerCardPages();
            }
            SaveLayoutData();
        }
        public void ToggleOptionalCards()
        {
            ToggleOptionalCards(true);
        }

        /// <summary>
        /// Flips _personalizedData, redraws the card pages and saves the new flag with the layout.
        /// </summary>
        public void TogglePowerCardPersonalization()
        {
            _personalizedData = !_personalizedData;
            UpdatePowerCardPages();
            SaveLayoutData();
        }
        /// <summary>
        /// Flips _showAllWeaponsForCards, refreshes each basic attack holder that owns a card, and
        /// then refits the card pages.
        /// </summary>
        public void ToggleAllWeaponsForCards()
        {
            _showAllWeaponsForCards = !_showAllWeaponsForCards;
            foreach (BasicAttackHolder basicAttack in BasicAttackList)
            {
                if (null != basicAttack.PowerCard)
                {
                    basicAttack.Update();
                }
            }
            UpdatePowerCardPages();
        }
        public void ToggleShowPageNumbers()
        {
            SetShowPageNumbers(!_showPageNumbers);
        }
        public void SetShowPageNumbers(bool ok)
        {
            _showPageNumbers = ok;
            foreach (PageLayout page in _pageLayouts)
            {
                // Hidden, unlike Collapsed, keeps the page info area's space in the layout, so
                // toggling page numbers does not move page content.
                page.PageInfoPanel.Visibility = _showPageNumbers ? Visibility.Visible : Visibility.Hidden;
            }
            SaveLayoutData();
        }

        /// <summary>
        /// Toggles the Visibility of the ButtonVisControl resource and returns true on success.
        /// FindResource throws when no resource has that key; the catch turns that into false, and
        /// a resource of another type also gives false.
        /// </summary>
        public bool ToggleButtonVisibility()
        {
            try
            {
                ButtonVis bvis = this.FindResource("ButtonVisControl") as ButtonVis;
                if (null != bvis)
                {
                    bvis.Visibility = (Visibility.Visible == bvis.Visibility) ? Visibility.Hidden : Visibility.Visible;
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Reads the same resource. If it cannot be found, or is of another type, the method
        /// reports false, the same as hidden.
        /// </summary>
        public bool GetButtonVisibility()
        {
            try
            {
                ButtonVis bvis = this.FindResource("ButtonVisControl") as ButtonVis;
                if (null != bvis)
                {
                    return (Visibility.Visible == bvis.Visibility);
                }
            }
            catch
            {
            }
            return false;
        }

        public void SetZoomLevel(int percentZoom)
        {
            // Values outside 25 to 400 percent, such as 20 or 500, are ignored without any change
            // or save.
            if (percentZoom < 25
                || percentZoom > 400) return;
            _zoomLevel = percentZoom;

            foreach (PageLayout page in _pageLayouts)
            {
                page.SetZoomLevel(_zoomLevel);
            }
            SaveLayoutData();
        }
        public int GetZoomLevel()
        {
            return _zoomLevel;
        }
        #endregion

        #region Serialization/Deserialization and Workspace Store Routines
        /// <summary>
        /// Discards all pages and starts over with two sheet pages of the given layout, setting
        /// both new-page affinities to match. An unrecognized layout falls back to portrait. The
        /// card list and card pages are then rebuilt and all pages placed.
        /// </summary>
        public unsafe void ResetLayout(CharacterSheet.LayoutStyle layout)
        {
            _pageLayouts.Clear();

            _newPageLayoutAffinity = layout;
            _newPowerLayoutAffinity = layout;

            switch (layout)
            {
                case CharacterSheet.LayoutStyle.Portrait:
                    _pageLayouts.Add(new PageLayout(CharacterSheet.PageStyle.PortraitPage1, layout, _zoomLevel, this));
                    _pageLayouts.Add(new PageLayout(CharacterSheet.PageStyle.PortraitPage2, layout, _zoomLevel, this));
                    break;
                case CharacterSheet.LayoutStyle.Landscape:
                    _pageLayouts.Add(new PageLayout(CharacterSheet.PageStyle.LandscapePage1, layout, _zoomLevel, this));
                    _pageLayouts.Add(new PageLayout(CharacterSheet.PageStyle.LandscapePage2, layout, _zoomLevel, this));
                    break;
                default:
                    _pageLayouts.Add(new PageLayout(CharacterSheet.PageStyle.PortraitPage1, CharacterSheet.LayoutStyle.Portrait, _zoomLevel, this));
                    _pageLayouts.Add(new PageLayout(CharacterSheet.PageStyle.PortraitPage2, CharacterSheet.LayoutStyle.Portrait, _zoomLevel, this));

                    _newPageLayoutAffinity = CharacterSheet.LayoutStyle.Portrait;
                    _newPowerLayoutAffinity = CharacterSheet.LayoutStyle.Portrait;
                    break;
            }

            UpdatePowerCardList(false);
            // Update(false) skips the holder refresh but still fills the card pages. Running it
            // after UpdatePowerCardList means it works from a current card list.
            Update(false);
            PlacePages();

            // A companion panel is added, without a prompt, only when the workspace has the rules
            // element with this id and the first companion choice has a chosen element. If either
            // step is missing, ok ends false and no panel is added.
            RulesElement* compSubType = null;
            RulesElement* compType = _workspace.FindRulesElement("ID_FMP_CLASS_FEATURE_1030", null);
            bool ok = (null != compType) && _workspace.HasRulesElement(compType);
            if (ok)
            {
                M_D20Choice nextChoice = _workspace.IterateCharChoices(null, _workspace.StockTypeCompanion());
                if (null != nextChoice)
                {
                    compSubType = nextChoice.ChosenElement();
                }
            }
            if (null == compSubType)
            {
                ok = false;
            }
            if (ok)
            {
                AddNewPanel(CharSheetPanel.PanelType.COMPANION, false);
            }

            SaveLayoutData();
        }
        public void ResetLayout()
        {
            ResetLayout(CharacterSheet.LayoutStyle.Portrait);
        }

        /// <summary>
        /// Produces the string that DeserializeLayout reads. General settings are written as
        /// Key=Value joined by '|'. Each non-card page then adds '&amp;', 'BaseStyle=...' '/'
        /// 'LayoutStyle=...', and for each column a '|' followed by its panel strings joined by
        /// '/'. For example,
        /// '...|PersonalizedData=True&amp;BaseStyle=PortraitPage1/LayoutStyle=Portrait|A/B|C' is
        /// one page with columns [A, B] and [C]. Card pages are left out because
        /// UpdatePowerCardPages regenerates them.
        /// </summary>
        public string SerializeLayout()
        {
            string serStr = string.Empty;

            // Add General Data
            serStr += "MobilePanelsLocked=" + (MobilePanelsLocked).ToString() + '|';
            // bool.ToString gives 'True' or 'False', which matches the == "True" tests on reading.
            // Enums are written by name, so Enum.Parse can read them back.
            serStr += "CurrentOrientationStyle=" + (CurrentOrientationStyle).ToString() + '|';
            serStr += "NewPageLayoutAffinity=" + (NewPageLayoutAffinity).ToString() + '|';
            serStr += "NewPowerLayoutAffinity=" + (NewPowerLayoutAffinity).ToString() + '|';
            serStr += "ShowPowerCardPages=" + (ShowPowerCardPages).ToString() + '|';
            serStr += "ShowOptionalCards=" + (ShowOptionalCards).ToString() + '|';
            serStr += "ShowBlankPowerCardPage=" + (ShowBlankPowerCardPage).ToString() + '|';
            serStr += "ShowPageNumbers=" + (ShowPageNumbers).ToString() + '|';
            serStr += "ZoomLevel=" + GetZoomLevel() + '|';
            serStr += "PersonalizedData=" + PersonalizedData.ToString();

            // Add PageLayout info but not for PowerCard pages
            foreach (PageLayout page in _pageLayouts)
            {
                if (CharacterSheet.PageStyle.PowerCards != page.BaseStyle)
                {
                    serStr += CharacterSheetDisplay.separatorPage;
                    serStr += "BaseStyle=" + (page.BaseStyle).ToString() + separatorPanel;
                    serStr += "LayoutStyle=" + (page.LayoutStyle).ToString();
                    if (CharacterSheet.PageStyle.PowerCards != page.BaseStyle) // Don't serialize PowerCard layouts
                    {
                        var pageLayout = page.GetCurrentLayout();
                        for (int i = 0; i < pageLayout.Length; i++)
                        {
                            // Add Column Separator
                            serStr += CharacterSheetDisplay.separatorColumn;

                            string colString = string.Empty;
                            // Panel strings must not contain '&', '|' or '/', because any of these
                            // would split the page differently on reading.
                            foreach (string panelStr in pageLayout[i])
                            {
                                if (string.Empty != colString)
                                    colString += CharacterSheetDisplay.separatorPanel;
                                colString += panelStr;
                            }

                            serStr += colString;
                        }
                    }
                }
            }

            return serStr;
        }

        /// <summary>
        /// Rebuilds _pageLayouts from a SerializeLayout string. Settings absent from the string
        /// keep their current values. Entries that '=' does not split into exactly one key and one
        /// value are ignored. Each later '&amp;' segment becomes a page: its first '|' field
        /// carries the page's styles, and the remaining fields are its columns.
        /// </summary>
        public void DeserializeLayout(string serStr)
        {
            _pageLayouts.Clear(); // We're deserializing so clear any unsaved changes we might've had
            // After splitting on '&', element 0 is the general settings block and each later
            // element is one page.
            String[] pages = serStr.Split(CharacterSheetDisplay.separatorPage);

            // Read general settings
            HashTable settings = new HashTable();
            String[] generalProps = pages[0].Split(CharacterSheetDisplay.separatorColumn);
            foreach (String nextProp in generalProps)
            {
                String[] prop = nextProp.Split(CharacterSheetDisplay.separatorProp);
                if (2 == prop.Length)
                {
                    settings.Add(prop[0], prop[1]);
                }
            }
            if (settings.Lookup("MobilePanelsLocked") != null)
                MobilePanelsLocked = settings.Lookup("MobilePanelsLocked") == "True";
            // Enum.Parse throws for a name the enum does not define, so an unknown orientation or
            // style stops the load with an exception.
            if (settings.Lookup("CurrentOrientationStyle") != null)
                _currentOrientation = (CharacterSheet.OrientationStyle)Enum.Parse(typeof(CharacterSheet.OrientationStyle), settings.Lookup("CurrentOrientationStyle"));
            if (settings.Lookup("NewPageLayoutAffinity") != null)
                _newPageLayoutAffinity = (CharacterSheet.LayoutStyle)Enum.Parse(typeof(CharacterSheet.LayoutStyle), settings.Lookup("NewPageLayoutAffinity"));
            if (settings.Lookup("NewPowerLayoutAffinity") != null)
                _newPowerLayoutAffinity = (CharacterSheet.LayoutStyle)Enum.Parse(typeof(CharacterSheet.LayoutStyle), settings.Lookup("NewPowerLayoutAffinity"));
            if (settings.Lookup("ShowPowerCardPages") != null)
                _showPowerCardPages = settings.Lookup("ShowPowerCardPages") == "True";
            if (settings.Lookup("ShowOptionalCards") != null)
                _showOptionalCards = settings.Lookup("ShowOptionalCards") == "True";
            if (settings.Lookup("ShowBlankPowerCardPage") != null)
                _showBlankPowerCardPage = settings.Lookup("ShowBlankPowerCardPage") == "True";
            // _pageLayouts is empty at this point, so SetShowPageNumbers only sets the flag. Each
            // page built below copies the flag into its own PageInfoPanel.
            if (settings.Lookup("ShowPageNumbers") != null)
                SetShowPageNumbers(settings.Lookup("ShowPageNumbers") == "True");
            // Zoom is applied before any page is built, so each new PageLayout receives it through
            // its constructor. SetZoomLevel ignores an out-of-range value.
            if (settings.Lookup("ZoomLevel") != null)
                SetZoomLevel(_parent.ToInt(settings.Lookup("ZoomLevel")));
            if (settings.Lookup("PersonalizedData") != null)
                _personalizedData = settings.Lookup("PersonalizedData") == "True";

            // Read page layouts
            for (int i = 1; i < pages.Length; i++)
            {
                string[] columns = pages[i].Split(CharacterSheetDisplay.separatorColumn);
                HashTable page = new HashTable();
                foreach (String nextProp in columns[0].Split(CharacterSheetDisplay.separatorPanel))
                {
                    String[] prop = nextProp.Split(CharacterSheetDisplay.separatorProp);
                    if (2 == prop.Length)
                    {
                        page.Add(prop[0], prop[1]);
                    }
                }

                // Create new layout
                CharacterSheet.PageStyle order = (CharacterSheet.PageStyle)((null != page.Lookup("BaseStyle")) ? Enum.Parse(typeof(CharacterSheet.PageStyle), page.Lookup("BaseStyle")) : 0);
                CharacterSheet.LayoutStyle layout = (CharacterSheet.LayoutStyle)((null != page.Lookup("LayoutStyle")) ? Enum.Parse(typeof(CharacterSheet.LayoutStyle), page.Lookup("LayoutStyle")) : 0);

                PageLayout newPage = new PageLayout(order, layout, _zoomLevel, this);
                // theLayout has one list per column, and an empty column field still splits into
                // one empty string. Example: 'BaseStyle=PortraitPage1/LayoutStyle=Portrait|A/B|'
                // yields the lists [A, B] and [""].
                List<string>[] theLayout = new List<string>[columns.Length - 1];
                for (int j = 1; j < columns.Length; j++)
                {
                    theLayout[j - 1] = columns[j].Split(CharacterSheetDisplay.separatorPanel).ToList();
                }
                newPage.LayoutPage = theLayout;
                newPage.PageInfoPanel.Visibility = (ShowPageNumbers ? Visibility.Visible : Visibility.Hidden);
                _pageLayouts.Add(newPage);
            }

            // Update Power Card Pages
            UpdatePowerCardList(false);
            // Card pages are not in the string. Rebuilding the card list and calling Update(false)
            // recreates them and fills the sheet pages.
            Update(false);
            
            // Don't place the new possibly empty pages here we'll do it in the calling function
        }

        /// <summary>
        /// Writing the serialized layout into the workspace and quick-updating is what makes a
        /// layout change part of the character data.
        /// </summary>
        public void SaveLayoutData()
        {
            _workspace.SetTextString(RULE.LAYOUT_DATA, SerializeLayout());
            UpdateWorkspace(true);
        }

        /// <summary>
        /// This lookup and the two after it search their lists linearly, compare panels by
        /// reference, and return null when no holder owns the panel.
        /// </summary>
        public WeaponWorkspaceHolder GetWeaponWorkspaceByPanel(CharSheetPanel curCustPanel)
        {
            foreach(WeaponWorkspaceHolder holder in WeaponWorkspaceList)
            {
                if (holder.workspace_panel == curCustPanel)
                {
                    return holder;
                }
            }
            return null;
        }

        public BasicAttackHolder GetBasicAttackByPanel(CharSheetPanel curCustPanel)
        {
            foreach (BasicAttackHolder holder in BasicAttackList)
            {
                if (holder.basic_attack_panel == curCustPanel)
                {
                    return holder;
                }
            }
            return null;
        }

        public NoteHolder GetNoteHolderByPanel(CharSheetPanel curCustPanel)
        {
            foreach (NoteHolder holder in NoteList)
            {
                if (holder.Panel == curCustPanel)
                {
                    return holder;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks up the logical Parent chain from fe until it reaches an element whose exact type
        /// is CharSheetPanel; a derived type does not match. Returns null at the top of the tree,
        /// or when a parent that is not a FrameworkElement ends the walk.
        /// </summary>
        public CharSheetPanel GetParentPanel(FrameworkElement fe)
        {
            object curObj = fe;
            FrameworkElement curFE = null;
            while (null != curObj)
            {
                if (curObj.GetType() == typeof(CharSheetPanel))
                {
                    return curObj as CharSheetPanel;
                }
                curFE = curObj as FrameworkElement;
                curObj = (null == curFE) ? null : curFE.Parent;
            }

            return null;
        }
        #endregion

        #region Rest Routines

        /// <summary>
        /// Clears the used marks of encounter powers and of second wind. The type checked is Power
        /// Type when that is Utility, otherwise Power Usage, so a utility power never counts as an
        /// encounter power here. Usage flags are workspace strings keyed by RULE.USAGE_PREDICATE
        /// plus the power name, with '2' and '3' appended for extra uses. A power with 3 encounter
        /// uses therefore has three keys cleared.
        /// </summary>
        public unsafe void ApplyShortRest()
        {
            CharElement* power = null;
            RulesElement* rulesElem = null;

            while ((null != (power = _workspace.IterateCharElements(power, _workspace.StockTypePower()))))
            {
                string name = _workspace.RulesElementName(power);

                rulesElem = _workspace.CharToRulesElement(power);
                string type = _workspace.RulesElementField(rulesElem, "Power Type");
                int eu = _workspace.RulesElementEncounterUses(rulesElem);
                if (type != "Utility")
                {
                    type = _workspace.RulesElementField(rulesElem, "Power Usage");
                }

                if (type.StartsWith("Encounter"))
                {
                    _workspace.SetTextString(RULE.USAGE_PREDICATE + name, "false");
                    if (eu > 1)
                    {
                        _workspace.SetTextString(RULE.USAGE_PREDICATE + name + "2", "false");
                    }
                    if (eu > 2)
                    {
                        _workspace.SetTextString(RULE.USAGE_PREDICATE + name + "3", "false");
                    }
                }
            }

            _workspace.SetTextString(RULE.CUR_SECWIND, "false");

            // The sheet is marked dirty and the parent quick-updates. Update(false) then redraws
            // the pages without refreshing the holder lists.
            MakeDirty();
            UpdateWorkspace(true);
            Update(false);
        }

        /// <summary>
        /// Does everything the short rest does, and also clears the first usage flag of daily and
        /// utility powers. It empties current hit points and surges, sets one action point and
        /// clears the three death saves. A utility power has only its first flag cleared, whatever
        /// its number of encounter uses.
        /// </summary>
        public unsafe void ApplyExtendedRest()
        {
            CharElement* power = null;
            RulesElement* rulesElem = null;

            while ((null != (power = _workspace.IterateCharElements(power, _workspace.StockTypePower()))))
            {
                string name = _workspace.RulesElementName(power);

                rulesElem = _workspace.CharToRulesElement(power);
                string type = _workspace.RulesElementField(rulesElem, "Power Type");
                int eu = _workspace.RulesElementEncounterUses(rulesElem);
                if (type != "Utility")
                {
                    type = _workspace.RulesElementField(rulesElem, "Power Usage");
                }

                if (type.StartsWith("Encounter"))
                {
                    _workspace.SetTextString(RULE.USAGE_PREDICATE + name, "false");
                    if (eu > 1)
                    {
                        _workspace.SetTextString(RULE.USAGE_PREDICATE + name + "2", "false");
                    }
                    if (eu > 2)
                    {
                        _workspace.SetTextString(RULE.USAGE_PREDICATE + name + "3", "false");
                    }
                }
                else if (type.StartsWith("Daily"))
                {
                    _workspace.SetTextString(RULE.USAGE_PREDICATE + name, "false");
                }
                else if (type.StartsWith("Utility"))
                {
                    _workspace.SetTextString(RULE.USAGE_PREDICATE + name, "false");
                }
            }

            // Current hit points are stored as the shortfall from maximum (see
            // TaggedTextBox_LostFocus). Emptying the value removes any recorded shortfall.
            _workspace.SetTextString(RULE.CUR_HP, string.Empty);
            _workspace.SetTextString(RULE.CUR_SURGES, string.Empty);
            _workspace.SetTextString(RULE.CUR_ACTION_POINTS, "1");
            _workspace.SetTextString(RULE.CUR_SECWIND, "false");
            _workspace.SetTextString(RULE.CUR_DEATHSAVE1, "false");
            _workspace.SetTextString(RULE.CUR_DEATHSAVE2, "false");
            _workspace.SetTextString(RULE.CUR_DEATHSAVE3, "false");

            MakeDirty();
            UpdateWorkspace(true);
            // UpdateWorkspace doesn't have the power of the full Update() we need so execute it.
            Update(false);
        }

        #endregion
        #region Note/Workspace Selection and Handling
        /// <summary>
        /// Closes any open customization popup first, so only one panel is edited at a time. It
        /// then fills and shows the weapon workspace selector for the given panel.
        /// </summary>
        internal void OpenWorkspaceSelection(CharSheetPanel panel)
        {
            if (null != curCustPanel) // Close and other open panels
            {
                HandleCustomizeClose(null, null);
            }

            PopupShade.Visibility = Visibility.Visible;

            WeaponWorkspaceHolder holder = GetWeaponWorkspaceByPanel(panel);
            if (null == holder)
                return;
            curCustPanel = panel;

            holder.PopulateWorkspaceSelectionPanel();
            WorkspaceStackPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Like OpenWorkspaceSelection, but it also closes an open power card selection first,
        /// because HandleCustomizeClose treats curPowerCard as part of the basic attack selector.
        /// </summary>
        internal void OpenBasicAttackSelection(CharSheetPanel panel)
        {
            if (null != curCustPanel || null != curPowerCard) // Close and other open panels
            {
                HandleCustomizeClose(null, null);
            }

            PopupShade.Visibility = Visibility.Visible;

            BasicAttackHolder holder = GetBasicAttackByPanel(panel);
            if (null == holder)
                return;
            curCustPanel = panel;

            holder.PopulateBasicAttackSelectionPanel();
            BasicAttackStackPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Closes whichever selector is open, saving its choices first. The weapon workspace
        /// selector saves into its holder; the basic attack selector saves into its holder or into
        /// curPowerCard. The affected panel or card is redrawn and its reference cleared. The
        /// layout is then saved and the shade hidden, even when no selector was open.
        /// </summary>
        public void HandleCustomizeClose(object sender, RoutedEventArgs e)
        {
            if (Visibility.Visible == WorkspaceStackPanel.Visibility)
            {
                WorkspaceStackPanel.Visibility = Visibility.Collapsed;
                WeaponWorkspaceHolder holder = GetWeaponWorkspaceByPanel(curCustPanel);
                if (null != holder)
                {
                    holder.SaveSelections();
                }

                // Update the panel to reflect user's selection
                curCustPanel.UpdatePanel();
                curCustPanel = null;
            }
            if (Visibility.Visible == BasicAttackStackPanel.Visibility)
            {
                BasicAttackStackPanel.Visibility = Visibility.Collapsed;
                if (null != curCustPanel)
                {
                    BasicAttackHolder holder = GetBasicAttackByPanel(curCustPanel);
                    if (null != holder)
                    {
                        holder.SaveSelections();
                    }
                    curCustPanel.UpdatePanel();
                    curCustPanel = null;
                }
                if (null != curPowerCard)
                {
                    curPowerCard.SaveSelections();
                    curPowerCard.Update();
                    curPowerCard = null;
                }
            }
            SaveLayoutData();
            PopupShade.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Builds one bold header and one editable text box per note. Each box's Tag holds the note
        /// name, so HandleNoteEditorClose can write the text back to the right key. A panel without
        /// a note holder opens nothing.
        /// </summary>
        internal void OpenNoteEditor(CharSheetPanel panel)
        {
            NoteHolder holder = GetNoteHolderByPanel(panel);
            if (null == holder)
                return;

            // Populate the stack panel based on notes
            NoteEditStackPanel.Children.Clear();
            foreach (String noteName in holder.Notes.Keys)
            {
                TextBlock noteHeader = new TextBlock();
                noteHeader.FontSize = 10;
                noteHeader.FontWeight = FontWeights.Bold;
                noteHeader.Foreground = Brushes.LightGray;
                noteHeader.Text = noteName;
                NoteEditStackPanel.Children.Add(noteHeader);

                TextBox noteText = new TextBox();
                noteText.FontSize = 10;
                noteText.Background = Brushes.White;
                noteText.Foreground = Brushes.Black;
                noteText.BorderBrush = Brushes.Black;
                noteText.BorderThickness = new Thickness(1);
                noteText.Padding = new Thickness(2);
                noteText.HorizontalAlignment = HorizontalAlignment.Stretch;
                noteText.Text = holder.Notes[noteName];
                noteText.Tag = noteName;
                noteText.Margin = new Thickness(0, 1, 0, 4);
                NoteEditStackPanel.Children.Add(noteText);
            }

            PopupShade.Visibility = Visibility.Visible;
            curCustPanel = panel;
            NoteEditorPopup.Visibility = Visibility.Visible;
        }

        public void HandleNoteEditorClose(object sender, RoutedEventArgs e)
        {
            NoteHolder holder = GetNoteHolderByPanel(curCustPanel);
            if (null == holder)
            {
                NoteEditorPopup.Visibility = Visibility.Collapsed;
                curCustPanel = null;
                return;
            }

            // Only a Button whose content is the string 'Accept' saves the notes. Any other sender
            // closes the editor and discards the edits. Tags not yet present in Notes are added.
            Button but = sender as Button;
            if (null != but)
            {
                String content = but.Content as string;
                if (null != content && "Accept" == content)
                {
                    // Save the Editors
                    foreach (FrameworkElement fe in NoteEditStackPanel.Children)
                    {
                        TextBox textBox = fe as TextBox;
                        if (null != textBox)
                        {
                            string tag = textBox.Tag as string;
                            if (null != tag)
                            {
                                if (holder.Notes.ContainsKey(tag))
                                {
                                    holder.Notes[tag] = textBox.Text;
                                }
                                else
                                {
                                    holder.Notes.Add(tag, textBox.Text);
                                }
                            }
                        }
                    }
                    holder.SaveNotes();
                }
            }

            NoteEditorPopup.Visibility = Visibility.Collapsed;
            curCustPanel.UpdatePanel();
            PopupShade.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Ctrl-click lowers the font size by one down to 4, then wraps to 12. Alt-click raises it
        /// by one up to 12, then wraps to 4. Example: size 5 with Ctrl becomes 4, and the next
        /// Ctrl-click sets 12.
        /// </summary>
        private void SelectFontSize_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (sender.GetType() == typeof(Label) || sender.GetType() == typeof(TextBlock))
                {
                    Control item = sender as Control;
                    if (null != item)
                    {
                        if (item.FontSize > 4)
                        {
                            item.FontSize -= 1;
                        }
                        else
                            item.FontSize = 12;
                        item.UpdateLayout();
                    }
                }
            }
            else if (Keyboard.IsKeyDown(Key.LeftAlt))
            {
                if (sender.GetType() == typeof(Label) || sender.GetType() == typeof(TextBlock))
                {
                    Control item = sender as Control;
                    if (null != item)
                    {
                        if (item.FontSize < 12.0f)
                        {
                            item.FontSize += 1;
                        }
                        else
                            item.FontSize = 4;
                        item.UpdateLayout();
                    }
                }
            }
        }
        /// <summary>
        /// Switches the selector between the by-weapon and by-power tree views. This handler and
        /// the next do nothing unless the open panel has a weapon workspace holder.
        /// </summary>
        private void WorkspaceSelectSortByWeaponRadio_Checked(object sender, RoutedEventArgs e)
        {
            WeaponWorkspaceHolder holder = GetWeaponWorkspaceByPanel(curCustPanel);
            if (null == holder)
                return;

            WorkspaceSelectionByWeaponTreeView.Visibility = Visibility.Visible;
            WorkspaceSelectionByPowerTreeView.Visibility = Visibility.Collapsed;
        }

        private void WorkspaceSelectSortByPowerRadio_Checked(object sender, RoutedEventArgs e)
        {
            WeaponWorkspaceHolder holder = GetWeaponWorkspaceByPanel(curCustPanel);
            if (null == holder)
                return;

            WorkspaceSelectionByPowerTreeView.Visibility = Visibility.Visible;
            WorkspaceSelectionByWeaponTreeView.Visibility = Visibility.Collapsed;
        }
        #endregion
        #region Character Sheet User Interaction
        /// <summary>
        /// Routes an edited box by its Tag. Skill, passive and numbered stats open the user edit
        /// popup with the difference from the current value, values with the cur prefix are written
        /// straight to the workspace, and ability scores rewrite the base score directly. All but
        /// the cur-prefixed edits need workspace rights. An unchanged skill, passive or stat value
        /// does nothing.
        /// </summary>
        public unsafe void TaggedTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox SenderTextBox = sender as TextBox;
            if (null == SenderTextBox)
                return;

            // Cache out some data about what we're doing
            _statTextBox = SenderTextBox;
            bool hasRights = _workspace.HasRights();

            bool quickUpdate = false;
            String tagStr = SenderTextBox.Tag as String;
            if (string.IsNullOrEmpty(tagStr))
                return;

            // Skill Modifier Updates
            if (hasRights && null != _workspace.FindRulesElement(tagStr, _workspace.StockTypeSkill()))
            {
                _statOrigVal = _workspace.GetCharStat(tagStr).ToString(); // record the old stat value so we can restore it if the user cancels out
                // Example: a skill stat of 7 with the box now reading 9 gives a diff of 2, which
                // is proposed as a bonus to tagStr plus ' misc'.
                int diff = (_parent.ToInt(SenderTextBox.Text) - _workspace.GetCharStat(tagStr));
                if (0 == diff)
                    return;

                _statQuickUpdate = quickUpdate;
                OpenUserEditPopup(tagStr + " misc", diff);
            }
            else if (hasRights && tagStr.StartsWith("Passive "))
            {
                // Substring(8) removes the 'Passive ' prefix. A passive value is the skill stat
                // plus 10, so a stat of 7 shows 17, and typing 19 proposes +2.
                string passTag = tagStr.Substring(8);
                if (null == _workspace.FindRulesElement(passTag, _workspace.StockTypeSkill()))
                    return;

                _statOrigVal = (_workspace.GetCharStat(passTag) + 10).ToString(); // record the old stat value so we can restore it if the user cancels out

                int diff = (_parent.ToInt(SenderTextBox.Text) - (_workspace.GetCharStat(passTag) + 10));
                if(0 == diff)
                    return;

                _statQuickUpdate = quickUpdate;
                OpenUserEditPopup(passTag + " misc", diff);
            }
            else if (tagStr.StartsWith(RULE.CUR_PREDICATE))
            {
                // Current hit points are stored as the difference from maximum: with a maximum of
                // 40, typing 25 stores '15'. A typed 0 is stored as '0' unchanged, and an empty
                // box stores an empty string.
                if (RULE.CUR_HP == tagStr)
                {
                    if (String.IsNullOrEmpty(SenderTextBox.Text))
                    {
                        _workspace.SetTextString(tagStr, string.Empty);
                    }
                    else
                    {
                        int maxHP = _workspace.GetCharStat("Hit Points");
                        int curHP = _parent.ToInt(SenderTextBox.Text);
                        if (curHP == 0)
                            _workspace.SetTextString(tagStr, SenderTextBox.Text);
                        else
                            _workspace.SetTextString(tagStr, (maxHP - curHP).ToString());
                    }
                }
                else
                {
                    _workspace.SetTextString(tagStr, SenderTextBox.Text);
                }

                // Cur-prefixed edits need only a quick update, which runs at the end of the
                // method.
                quickUpdate = true;
                MakeDirty();
            }
            else if(hasRights) 
            {
                // Stats in the first list get a popup with the numeric difference. The six
                // abilities are matched by position, and that position is the index passed to
                // score_base, score_value and set_score.
                List<string> StatByNumber = new List<string>() { "Initiative", "AC", "Fortitude Defense", "Reflex Defense", "Will Defense", RULE.SPEED, "Hit Points", "Healing Surges" };
                List<string> StatByDice = new List<string>() { "Strength", "Constitution", "Dexterity", "Intelligence", "Wisdom", "Charisma" };

                int diff = 0;
                if (StatByNumber.Contains(tagStr))
                {
                    _statOrigVal = _workspace.GetCharStat(tagStr).ToString(); // record the old stat value so we can restore it if the user cancels out

                    diff = _parent.ToInt(SenderTextBox.Text) - _workspace.GetCharStat(tagStr);
                    if (0 == diff)
                        return;

                    _statQuickUpdate = false;
                    OpenUserEditPopup(tagStr, diff);
                }
                else if (StatByDice.Contains(tagStr))
                {
                    int ability = StatByDice.IndexOf(tagStr);
                    int baseScore = (int)_workspace.score_base((uint)(ability));
                    int curScore = (int)_workspace.score_value((uint)(ability));
                    int desScore = _parent.ToInt(SenderTextBox.Text);
                    if (desScore == curScore)
                        return;

                    // The base score shifts by the change the user asked for: base 14, current 16
                    // and desired 18 give 18 - 16 + 14 = 16. A result below 1 restores the box to
                    // the current score instead.
                    diff = desScore - curScore + baseScore;
                    if (diff < 1)
                    {
                        SenderTextBox.Text = curScore.ToString();
                        return;
                    }

                    // Ability changes mark the sheet dirty and request a non-quick update.
                    _workspace.set_score((uint)(ability), (uint)(diff));
                    quickUpdate = false;
                    MakeDirty();
                    UpdateWorkspace(false);
                }
            }

            if (quickUpdate)
            {
                UpdateWorkspace(true);
            }
        }

        /// <summary>
        /// Only tags with the cur or usage prefix are handled. The check box state is stored as
        /// 'true' or 'false', and an indeterminate (null) state is stored as 'false'.
        /// </summary>
        public void TaggedCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            CheckBox SenderCheckBox = sender as CheckBox;
            if (null == SenderCheckBox)
                return;

            bool hasRights = _workspace.HasRights();

            bool update = false;
            bool quickUpdate = false;
            String tagStr = SenderCheckBox.Tag as String;
            if (string.IsNullOrEmpty(tagStr))
                return;

            if (tagStr.StartsWith(RULE.CUR_PREDICATE) || tagStr.StartsWith(RULE.USAGE_PREDICATE))
            {
                _workspace.SetTextString(tagStr, (SenderCheckBox.IsChecked ?? false) ? "true" : "false");
                update = true;
                quickUpdate = true;
                MakeDirty();
            }

            if (update)
            {
                UpdateWorkspace(quickUpdate);
            }
        }

        /// <summary>
        /// Asks the parent to update the character builder first. When that call returns false, the
        /// sheet is marked dirty; a quick update stops there, while a full one recomputes the
        /// workspace and redraws the sheet with Update(). When it returns true, nothing more
        /// happens here.
        /// </summary>
        public void UpdateWorkspace(bool quickUpdate)
        {
            if (!_parent.UpdateCharBuilder(quickUpdate))
            {
                MakeDirty();

                if (quickUpdate) return;
                _workspace.Update();
                Update();
            }
        }
        #endregion   
        #region User Editting
        /// <summary>
        /// Stores the stat key and signed difference for HandleUserEditAccept_Clicked and shows the
        /// popup. The message formats the difference with CharSheetPanel.StrBonusFormat, and the
        /// note field starts empty.
        /// </summary>
        public void OpenUserEditPopup(string statEdit, int diffVal)
        {
            // Initialize the User Edit Display
            UserEditChangesText.Text = "Granting '" + statEdit + "' a " + CharSheetPanel.StrBonusFormat(diffVal);
            UserEditNote.Text = string.Empty;

            _statToEdit = statEdit;
            _statDiffVal = diffVal;

            this.UserEditStatPopup.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Cancel discards the pending edit. When an original value was recorded, it is put back
        /// into the box that raised the popup.
        /// </summary>
        private void HandleUserEditCancel_Clicked(object sender, RoutedEventArgs e)
        {
            this.UserEditStatPopup.Visibility = Visibility.Collapsed;

            _statToEdit = string.Empty;
            _statDiffVal = 0;

            // If there's state text box to restore do that
            if (null != _statTextBox)
            {
                if (!string.IsNullOrEmpty(_statOrigVal))
                {
                    _statTextBox.Text = _statOrigVal;
                }
            }
            _statOrigVal = string.Empty;
            _statTextBox = null;
        }

        /// <summary>
        /// Accept applies the difference as a user edit with the typed note. An empty stat key or a
        /// zero difference leaves the popup open and changes nothing.
        /// </summary>
        private unsafe void HandleUserEditAccept_Clicked(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_statToEdit))
                return;
            if (0 == _statDiffVal)
                return;

            _workspace.UserEditStatAdd(_statToEdit, null, _statDiffVal, UserEditNote.Text);
            MakeDirty();
            UpdateWorkspace(_statQuickUpdate);
            this.UserEditStatPopup.Visibility = Visibility.Collapsed;
        }
        #endregion
        #region Mouse Interaction Handlers
        /// <summary>
        /// _curMouseGrid is the grid under an active resize or portrait drag. _origSize is the text
        /// area's height when a resize drag started.
        /// </summary>
        Grid _curMouseGrid = null;
        int _origSize = 0;

        /// <summary>
        /// While panels are unlocked, the sizer shows on hover and hides on leave. The grid's
        /// fourth child (index 3) must be that DockPanel.
        /// </summary>
        private void WrappedText_MouseEnter(object sender, MouseEventArgs e)
        {
            if(this.MobilePanelsLocked)
                return;

            Grid grid = sender as Grid;
            if (null == grid)
                return;

            DockPanel sizer = grid.Children[3] as DockPanel;
            if (null == sizer)
                return;

            sizer.Visibility = Visibility.Visible;
        }

        private void WrappedText_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.MobilePanelsLocked)
                return;

            Grid grid = sender as Grid;
            if (null == grid)
                return;

            DockPanel sizer = grid.Children[3] as DockPanel;
            if (null == sizer)
                return;

            sizer.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// A resize drag starts only in the bottom 20 pixels of an unlocked wrapped-text grid whose
        /// Tag is a SubPanel. Move and button-up are hooked on the parent window, so the drag keeps
        /// tracking when the pointer leaves the grid.
        /// </summary>
        private void WrappedText_MouseDown(object sender, MouseEventArgs e)
        {
            if(this.MobilePanelsLocked)
                return;

            _curMouseGrid = sender as Grid;
            if (null == _curMouseGrid)
                return;
            CharSheetPanel.SubPanel sp = _curMouseGrid.Tag as CharSheetPanel.SubPanel;
            if (null == sp)
                return;

            _startDragPoint = e.GetPosition(this._parent);
            Point curPoint = e.GetPosition(_curMouseGrid);
            if (curPoint.Y < _curMouseGrid.ActualHeight - 20) // Only resize when on the divider line
                return;

            // If clicked in the bottom 20 pixels, allow us to resize the box
            _origSize = (int)_curMouseGrid.ActualHeight;
            _parent.MouseMove += new MouseEventHandler(WrappedText_MouseMove);
            _parent.MouseLeftButtonUp += new MouseButtonEventHandler(WrappedText_MouseUp);
        }

        /// <summary>
        /// Unsubscribing with new delegate instances works because delegates compare equal when
        /// they share a target and method. The layout is saved once, when the drag ends, rather
        /// than on every move.
        /// </summary>
        private void WrappedText_MouseUp(object sender, MouseEventArgs e)
        {
            _parent.MouseMove -= new MouseEventHandler(WrappedText_MouseMove);
            _parent.MouseLeftButtonUp -= new MouseButtonEventHandler(WrappedText_MouseUp);
            _curMouseGrid = null;
            e.MouseDevice.Capture(null);       

            // Force the layout to be saved
            SaveLayoutData();
        }

        /// <summary>
        /// deltaY is start minus current, so dragging down 30 pixels gives -30 and a 100-pixel area
        /// becomes 130. The height is clamped to 20..750 and written to Value0 as a string. If the
        /// button has been released, the drag ends first, and the now-null grid stops this move.
        /// </summary>
        private void WrappedText_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                WrappedText_MouseUp(sender, e);
            }

            Point curPoint = e.GetPosition(this._parent);
            double deltaY = _startDragPoint.Y - curPoint.Y;
            if (deltaY != 0.0f)
            {
                // Resize the panel based on Y-Drag, get the initial Y value for our panel and add the delta to it
                if(null == _curMouseGrid)
                    return;
                CharSheetPanel.SubPanel sp = _curMouseGrid.Tag as CharSheetPanel.SubPanel;
                if(null == sp)
                    return;

                int newSize = _origSize - (int)deltaY;

                if(newSize < 20)
                    newSize = 20;
                if(newSize > 750)
                    newSize = 750;

                sp.Value0 = newSize.ToString();
            }
        }

        private void Portrait_MouseEnter(object sender, MouseEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (null == fe)
                return;
        }

        private void Portrait_MouseLeave(object sender, MouseEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (null == fe)
                return;
        }

        /// <summary>
        /// Recomputes the zoom range when the portrait grid resizes and restores the saved zoom and
        /// pan. The SubPanel values are strings the wheel handler reads: Value0 is the current
        /// scale, Value1 the minimum, Value2 the maximum and Value3 the step. fitScale fits the
        /// image along the side that overflows more. Below 1 the range is fit..2, otherwise
        /// 0.25..fit, split into 12 steps. Example: a fit of 0.5 gives a minimum of 0.5, a maximum
        /// of 2 and a step of 0.125.
        /// </summary>
        public void Portrait_Rescale(object sender, SizeChangedEventArgs e)
        {
            _curMouseGrid = sender as Grid;
            if (null == _curMouseGrid)
                return;
            CharSheetPanel.SubPanel sp = _curMouseGrid.Tag as CharSheetPanel.SubPanel;
            if (null == sp)
                return;

            Border bord = _curMouseGrid.Children[1] as Border;
            if (null == bord)
                return;
            Image img = bord.Child as Image;
            if (null == img || null == img.Source)
                return;

            double viewWidth = bord.ActualWidth;
            double viewHeight = _curMouseGrid.ActualWidth - 25.0f - 27.0f;
            double fitScale = 0.0f;

            // See if we can fit it vertical or horizontal or both by evaluating which
            // one we have more of.
            if (img.ActualWidth - viewWidth > img.ActualHeight - viewHeight)
            {
                fitScale = viewWidth / img.ActualWidth;
            }
            else
            {
                fitScale = viewHeight / img.ActualHeight;
            }

            if (fitScale < 1.0f)
            {
                sp.Value1 = fitScale.ToString();
                sp.Value2 = 2.0f.ToString();
                sp.Value3 = ((2.0f - fitScale) / 12.0f).ToString();
            }
            else
            {
                sp.Value1 = 0.25f.ToString();
                sp.Value2 = fitScale.ToString();
                sp.Value3 = ((fitScale - 0.25f) / 12.0f).ToString();
            }

            // restore the zoomLevel or set to exactly the fit
            string zoomLevel = _workspace.GetTextString("PortraitZoomScale");
            // A zoom saved by PortraitSaveValues takes priority over the fit. Without one, the
            // image starts exactly fitted.
            if (string.IsNullOrEmpty(zoomLevel))
                zoomLevel = fitScale.ToString();
            sp.Value0 = zoomLevel;

            // Restore the panning
            double panLeft = 0.0f;
            double panTop = 0.0f;

            // Missing or unparsable pan margins stay 0, the top-left position, because
            // Double.Parse throws on them and the exception is ignored.
            try
            {
                panLeft = Double.Parse(_workspace.GetTextString("PortraitLeftMargin"));
            }
            catch
            {
                // Ignore
            }

            try
            {
                panTop = Double.Parse(_workspace.GetTextString("PortraitTopMargin"));
            }
            catch
            {

            }

            sp.UserObj = new Thickness(panLeft, panTop, 0, 0);
        }

        /// <summary>
        /// Starts a pan drag. It hooks move and button-up on the parent window and records the
        /// current margin, the window-relative start point, and the view and image sizes that
        /// PortraitTranslate clamps against. Unboxing UserObj throws when it is not a Thickness,
        /// and in that case the previous _oldMargin is kept.
        /// </summary>
        private void Portrait_MouseDown(object sender, MouseEventArgs e)
        {
            _curMouseGrid = sender as Grid;
            if (null == _curMouseGrid)
                return;
            CharSheetPanel.SubPanel sp = _curMouseGrid.Tag as CharSheetPanel.SubPanel;
            if (null == sp)
                return;

            _parent.MouseMove += new MouseEventHandler(Portrait_MouseMove);
            _parent.MouseLeftButtonUp += new MouseButtonEventHandler(Portrait_MouseUp);

            try
            {
                // Get the old Thickness if the cast fails leave it as-is
                _oldMargin = (Thickness)sp.UserObj;
            }
            catch
            {
                // Do nothing
            }
            _startDragPoint = e.GetPosition(this._parent);

            Border bord = _curMouseGrid.Children[1] as Border;
            if (null == bord)
                return;

            _curViewSize.X = bord.ActualWidth;
            _curViewSize.Y = bord.ActualHeight;

            Image img = bord.Child as Image;
            if (null == img)
                return;

            _curImageSize.X = img.ActualWidth;
            _curImageSize.Y = img.ActualHeight;
        }

        private void Portrait_MouseUp(object sender, MouseEventArgs e)
        {
            _parent.MouseMove -= new MouseEventHandler(Portrait_MouseMove);
            _parent.MouseLeftButtonUp -= new MouseButtonEventHandler(Portrait_MouseUp);

            // Save the values while _curMouseGrid still names the dragged portrait
            PortraitSaveValues(null);
            _curMouseGrid = null;
            e.MouseDevice.Capture(null);
        }
        /// <summary>
        /// Zooms the portrait one step per wheel event, within [Value1, Value2]. A positive Delta
        /// zooms out and a negative one zooms in. Example: at scale 1.0 with step 0.125 and minimum
        /// 0.5, rolling forward gives 0.875, and from 0.55 the scale stops at 0.5. A missing or
        /// non-positive bound or step leaves the scale unchanged.
        /// </summary>
        private void Portrait_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            Grid parent = sender as Grid;
            if (null == parent)
                return;
            CharSheetPanel.SubPanel sp = parent.Tag as CharSheetPanel.SubPanel;
            if (null == sp)
                return;

            double minScale = 0.0f;
            double maxScale = 0.0f;
            double incScale = 0.0f;

            try
            {
                minScale = Double.Parse(sp.Value1);
            }
            catch
            {
            }

            try
            {
                maxScale = Double.Parse(sp.Value2);
            }
            catch
            {
            }

            try
            {
                incScale = Double.Parse(sp.Value3);
            }
            catch
            {
            }

            if (minScale <= 0.0f || maxScale <= 0.0f || incScale <= 0.0f)
                return;

            double curScale = 0.0f;

            try
            {
                curScale = Double.Parse(sp.Value0);
            }
            catch
            {
            }
            if (e.Delta > 0)
            {
                if (curScale - incScale < minScale)
                {
                    curScale = minScale;
                }
                else
                {
                    curScale -= incScale;
                }
            }

            if (e.Delta < 0)
            {
                if (curScale + incScale > maxScale)
                {
                    curScale = maxScale;
                }
                else
                {
                    curScale += incScale;
                }
            }

            // Save our new scale
            sp.Value0 = curScale.ToString();

            // Marking the event handled stops it from routing on to ancestor elements.
            e.Handled = true;

            try
            {
                // Get the old Thickness if the cast fails leave it as-is
                _oldMargin = (Thickness)sp.UserObj;
            }
            catch
            {
                // Do nothing
            }
            // Translating by zero re-clamps the existing pan to the new scale before the values
            // are saved.
            PortraitTranslate(0, 0, sp);
            PortraitSaveValues(sp);
        }
        /// <summary>
        /// Offsets are measured from the drag start, not from the previous move, and applied to the
        /// margin recorded at mouse-down. If the button has been released, the drag ends first, and
        /// the translate then returns because _curMouseGrid is null.
        /// </summary>
        private void Portrait_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                Portrait_MouseUp(sender, e);
            }

            Point curPoint = e.GetPosition(this._parent);
            double deltaX = _startDragPoint.X - curPoint.X;
            double deltaY = _startDragPoint.Y - curPoint.Y;
            PortraitTranslate(deltaX, deltaY, null);
        }

        /// <summary>
        /// Sets the image margin so that the scaled image still covers the view. On each axis where
        /// the scaled image is larger than the view, the offset is the old margin minus the drag
        /// delta, clamped between view minus scaled size and 0. On an axis where the image fits,
        /// the margin is 0. Example: a 400-pixel image at scale 1.5 is 600 wide in a 300 view, so
        /// Left ranges from -300 to 0; from -100, dragging left 50 (deltaX 50) gives -150.
        /// </summary>
        private void PortraitTranslate(double deltaX, double deltaY, CharSheetPanel.SubPanel sp)
        {
            if (null == sp)
            {
                if (null == _curMouseGrid)
                    return;
                sp = _curMouseGrid.Tag as CharSheetPanel.SubPanel;
                if (null == sp)
                    return;
            }

            // A missing or unparsable scale is treated as 1.
            double curScale = 1.0f;
            try
            {
                curScale = Double.Parse(sp.Value0);
            }
            catch
            {
            }

            double scaledImageX = _curImageSize.X * curScale;
            double scaledImageY = _curImageSize.Y * curScale;

            double newLeft = 0.0f;
            if (scaledImageX > _curViewSize.X)
            {
                newLeft = _oldMargin.Left - deltaX;
                if (newLeft > 0.0f)
                {
                    newLeft = 0.0f;
                }
                else if (newLeft < (0.0f - scaledImageX + _curViewSize.X))
                {
                    newLeft = 0.0f - scaledImageX + _curViewSize.X;
                }
            }

            double newTop = 0.0f;
            if (scaledImageY > _curViewSize.Y)
            {
                newTop = _oldMargin.Top - deltaY;
                if (newTop > 0.0f)
                {
                    newTop = 0.0f;
                }
                else if (newTop < (0.0f - scaledImageY + _curViewSize.Y))
                {
                    newTop = 0.0f - scaledImageY + _curViewSize.Y;
                }                
            }

            sp.UserObj = new Thickness(newLeft, newTop, 0, 0);            
        }

        /// <summary>
        /// Copies the current margin into _oldMargin so the next pan starts from it. Scale and
        /// margins are stored as workspace strings that Portrait_Rescale reads back, followed by a
        /// quick update.
        /// </summary>
        private void PortraitSaveValues(CharSheetPanel.SubPanel sp)
        {
            if (null == sp)
            {
                if (null == _curMouseGrid)
                    return;
                sp = _curMouseGrid.Tag as CharSheetPanel.SubPanel;
                if (null == sp)
                    return;
            }

            try
            {
                _oldMargin = (Thickness)sp.UserObj;
            }
            catch
            {
            }

            //Save the workspace values
            _workspace.SetTextString("PortraitZoomScale", sp.Value0.ToString());
            _workspace.SetTextString("PortraitLeftMargin", _oldMargin.Left.ToString());
            _workspace.SetTextString("PortraitTopMargin", _oldMargin.Top.ToString());
            UpdateWorkspace(true);
        }
        #endregion
    }


}
