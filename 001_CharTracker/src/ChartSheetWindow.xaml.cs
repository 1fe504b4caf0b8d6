/*
 * Hosts a window that stacks several character sheet displays in one grid, shows one at a time,
 * and switches between them through the Window menu. Each loaded sheet is kept as a record that
 * ties the sheet, its display and its menu entry together, and the current display is the target
 * of most menu handlers. Sheets arrive from startup files, the open dialog, blank creation or a
 * builder workspace. AddNewCharSheet registers them and CharacterSheetClosed unregisters them,
 * turning the sheet menus on as the list fills and off once it is empty. Window placement is
 * restored from settings when the native window is created and stored again on close.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Printing;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Windows.Documents;

namespace CharTracker
{
    public partial class CharTrackerWindow : Window
    {
        #region T_CharSheetWindow
        /// <summary>
        /// Native placement calls used to restore the window's saved position and show state once
        /// its handle exists, and to read them back on close.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool SetWindowPlacement(IntPtr hWnd,
            [In] ref WINDOWPLACEMENT lpwndpl);
        [DllImport("user32.dll")]
        static extern bool GetWindowPlacement(IntPtr hWnd,
            out WINDOWPLACEMENT lpwndpl);
        /// <summary>
        /// Bundles one loaded sheet with the display that renders it and the Window menu item that
        /// selects it. Lookups go through the display reference, so each display should appear in
        /// only one record.
        /// </summary>
        public class CharSheetInformation
        {
            public CharacterSheet m_sheet;
            public MenuItem m_menu;
            public CharacterSheetDisplay m_display;
            /// <summary>
            /// Set for a sheet that came from a builder workspace. UpdateCharSheet refreshes only
            /// the first record with this flag.
            /// </summary>
            public bool isFromBuilder;
            public CharSheetInformation(CharacterSheet _sheet,
                MenuItem _menu, CharacterSheetDisplay _display)
            {
                m_sheet = _sheet;
                m_menu = _menu;
                m_display = _display;
            }
            /// <summary>
            /// Leaves all three references null, so callers must fill them in before the record is
            /// used for lookups or removal.
            /// </summary>
            public CharSheetInformation()
                : this(null, null, null)
            { }
        };

        #region T_XMLValues
        /// <summary>
        /// XML element and attribute names, held as public constants.
        /// </summary>
        public const string XE_PowerCards = "PowerCards";
        public const string XE_PowerCard = "PowerCard";
        public const string XE_WeaponSelections = "WeaponSelections";
        public const string XE_WeaponSelection = "WeaponSelection";

        public const string XA_Class = "Class";
        public const string XA_Blank = "Blank";
        public const string XA_Name = "Name";
        #endregion

        #region T_Constants
        /// <summary>
        /// The open and save dialogs set FilterIndex 1, so the character-file pattern is selected
        /// first and "All files" is the fallback.
        /// </summary>
        public const string file_ext = ".dnd4e";
        public const string file_filter = "D&D Character (*.dnd4e)|*.dnd4e|All files (*.*)|*.*";
        #endregion
        #endregion
        #region T_ResizeConstants
        /// <summary>
        /// Win32 show-state values. OnSourceInitialized uses them to turn a saved minimized state
        /// into a normal one.
        /// </summary>
        const int SW_SHOWNORMAL = 1;
        const int SW_SHOWMINIMIZED = 2;
        #endregion

        #region T_Variables
        /// <summary>
        /// Path of the last layout file loaded. The layout save dialog suggests it as the file
        /// name; it stays empty until a layout is loaded.
        /// </summary>
        private string _currentLayoutFile = string.Empty;
        /// <summary>
        /// Every sheet shown in this window, in the order it was added. When the current sheet
        /// closes and the previous one is gone, index 0 is used as the fallback.
        /// </summary>
        private List<CharSheetInformation> _loadedCharacterSheets;
        /// <summary>
        /// Stays -1 until a builder sheet gets a menu entry. UpdateCharSheet renames menu entries
        /// only once this is non-negative.
        /// </summary>
        int _windowMenuBuilderIndex = -1;

        #region T_View
        /// <summary>
        /// Display currently visible. Most handlers dereference it without a null check and rely on
        /// the sheet menus being disabled while no sheet is loaded.
        /// </summary>
        private CharacterSheetDisplay _currentDisplay;
        /// <summary>
        /// The display shown just before the current one, used as the first choice to return to
        /// when the current sheet closes.
        /// </summary>
        private CharacterSheetDisplay _lastViewedDisplay;
        /// <summary>
        /// Becomes true only after OnSourceInitialized, so SetWindowSizeBasedOnDisplay leaves
        /// sizing alone until the native window exists.
        /// </summary>
        private bool _isSourceInitialized;
        #endregion
        #region T_EasterEggs
        /// <summary>
        /// Counts Hide/Show Power Card Pages clicks in a row. Nearly every other handler resets it
        /// through ClearClicks.
        /// </summary>
        private uint _eeClickCount;
        #endregion
        #endregion

        #region T_Constructors
        public CharTrackerWindow()
        {
            InitializeComponent();

            _loadedCharacterSheets = new List<CharSheetInformation>();

            App app = Application.Current as App;
            if (app != null)
            {
                // Startup files are loaded into the first window only, so the list is emptied after.
                // Temporary ones are deleted after the attempt, whether or not it succeeded.
                foreach (string fileName in app.StartupFilenames)
                {
                    // LoadNewCharSheet returns an empty string on success, so any other text is
                    // shown as an error and the loop moves on to the next file.
                    string errorStr = this.LoadNewCharSheet(fileName, false);
                    if (errorStr != "")
                        MessageBox.Show(errorStr, "Error loading character");
                    if (app.StartupFilenamesAreTemp)
                        System.IO.File.Delete(fileName);
                }
                app.StartupFilenames.Clear();

                // A zero fade closes the splash screen at once, now that the startup sheets are in
                // place.
                app.splashScreen.Close(TimeSpan.FromSeconds(0));
            }
        }
        /// <summary>
        /// Opens the window on a builder workspace's sheet, marked as coming from the builder.
        /// Without workspace rights, the power-card and personalization menus are disabled for the
        /// window's lifetime.
        /// </summary>
        public CharTrackerWindow(D20RulesEngine.D20Workspace workspace, CharacterSheet newSheet)
            : this()
        {
            this.AddNewCharSheet(newSheet, workspace, false, true, false);

            if (!workspace.HasRights())
            {
                MenuHidePowerCards.IsEnabled = false;
                MenuPowerCardLayout.IsEnabled = false;
                MenuHidePersonalizedData.IsEnabled = false;
            }
        }
        #endregion

        #region T_PrivateMethods
        /// <summary>
        /// With newWindow set, the sheet opens its own window and nothing is registered here.
        /// Otherwise a display is created in the shared grid, made current, given a Window menu
        /// entry, and recorded in _loadedCharacterSheets. The sheet menus are then enabled and the
        /// window is resized to fit the display.
        /// </summary>
        private void AddNewCharSheet(CharacterSheet newSheet, D20RulesEngine.D20Workspace workspace, bool newWindow, bool fromBuilder, bool isBlank)
        {
            if (newWindow)
            {
                newSheet.OpenWindow();
            }
            else
            {
                // A null workspace falls back to the sheet's own, so callers can pass null when
                // they have no separate workspace.
                if (workspace == null) workspace = newSheet.Workspace;
                CharacterSheetDisplay newDisplay = new CharacterSheetDisplay(this, workspace, isBlank);
                // Blank sheets get a fixed label instead of the character name, both here and in
                // the menu entry below.
                newDisplay.DisplayName = isBlank ? "Blank Character Sheet" : newSheet.CharacterName;
                CharSheetGrid.Children.Add(newDisplay);
                ChangeView(newDisplay);

                MenuItem selectNewCharSheetItem = new MenuItem();
                selectNewCharSheetItem.Header = isBlank ? "Blank Character Sheet" : newSheet.CharacterName;
                // The handler captures this particular display, so each menu entry keeps switching
                // to its own sheet even after other sheets are added or removed.
                selectNewCharSheetItem.Click += new RoutedEventHandler(delegate(Object o, RoutedEventArgs e)
                {
                    ChangeView(newDisplay);
                });
                MenuHeaderWindow.Items.Add(selectNewCharSheetItem);
                if (fromBuilder)
                {
                    // Records that a builder sheet has a Window menu entry, which UpdateCharSheet
                    // renames later through the sheet's own m_menu.
                    _windowMenuBuilderIndex = MenuHeaderWindow.Items.Count - 1;
                }

                CharSheetInformation info = new CharSheetInformation();
                info.m_sheet = newSheet;
                info.m_menu = selectNewCharSheetItem;
                info.m_display = newDisplay;
                info.isFromBuilder = fromBuilder;

                _loadedCharacterSheets.Add(info);

                MenuFileClose.IsEnabled = true;
                MenuFileSaveAs.IsEnabled = true;
                MenuFilePrint.IsEnabled = true;
                MenuHeaderLayout.IsEnabled = true;
                MenuHeaderOptions.IsEnabled = true;
                MenuHeaderZoom.IsEnabled = true;
                MenuHeaderWindow.IsEnabled = true;

                // Has no effect until the native window is initialized or while the window is
                // maximized.
                SetWindowSizeBasedOnDisplay();
            }
        }
        private void ClearClicks()
        {
            _eeClickCount = 0;
        }
        /// <summary>
        /// Swaps visibility between the old and new display, then makes every per-sheet menu header
        /// and check mark match the new display's settings. Null or already-current displays are
        /// ignored, so _lastViewedDisplay is not overwritten by a repeated selection.
        /// </summary>
        private void ChangeView(CharacterSheetDisplay newDisplay)
        {
            if (newDisplay == null) return;

            if (newDisplay == _currentDisplay) 
                return;

            _lastViewedDisplay = _currentDisplay;
            _currentDisplay = newDisplay;

            if (_lastViewedDisplay != null)
                _lastViewedDisplay.Visibility = System.Windows.Visibility.Hidden;

            _currentDisplay.Visibility = System.Windows.Visibility.Visible;

            SetTitle();

            // Menu headers name the action the click would perform, so a locked display shows
            // "Unlock Panels".
            MenuLockPanels.Header = _currentDisplay.MobilePanelsLocked ? "Unlock Panels" : "Lock Panels";
            MenuHidePanelButtons.Header = _currentDisplay.GetButtonVisibility() ? "Hide Panel Buttons" : "Show Panel Buttons";

            if (_currentDisplay.CurrentOrientationStyle == CharacterSheet.OrientationStyle.Horizontal)
            {
                MenuHorPageFlow.IsChecked = true;
                MenuVerPageFlow.IsChecked = false;
            }
            else if (CharacterSheet.OrientationStyle.Vertical == _currentDisplay.CurrentOrientationStyle)
            {
                MenuHorPageFlow.IsChecked = false;
                MenuVerPageFlow.IsChecked = true;
            }

            MenuPowerCardLayout.Header = (CharacterSheet.LayoutStyle.Portrait == _currentDisplay.NewPowerLayoutAffinity) ? "Landscape Power Card Pages" : "Portrait Power Card Pages";
			MenuHidePowerCards.Header = _currentDisplay.ShowPowerCardPages ? "Hide Power Card Pages" : "Show Power Card Pages";
            MenuHideOptionalCards.Header = _currentDisplay.ShowOptionalCards ? "Hide Optional Cards" : "Show Optional Cards";
			MenuHidePersonalizedData.Header = _currentDisplay.PersonalizedData ? "Hide Personalized Power Card Info" : "Show Personalized Power Card Info";
            MenuShowBlankPowerCards.Header = _currentDisplay.ShowBlankPowerCardPage ? "Hide Blank Power Card Page" : "Show Blank Power Card Page";
            MenuShowAllWeaponsForCards.IsChecked = _currentDisplay.ShowAllWeaponsForCards;
            MenuShowPageNumbers.IsChecked = _currentDisplay.ShowPageNumbers;

            // OverrideFileLayout is an application-wide setting, not a per-display one, so it is
            // read from settings rather than from the display.
            MenuOverrideLayout.IsChecked = CharTracker.Properties.Settings.Default.OverrideFileLayout;

            // Update the zoom levels
            int curZoomLevel = _currentDisplay.GetZoomLevel();
            foreach (MenuItem item in MenuHeaderZoom.Items)
            {
                // Each zoom item's header is expected to hold a number, for example "150%" gives
                // 150. Only the item equal to the display's level stays checked.
                Match numMatch = Regex.Match(item.Header.ToString(), @"(\d+)");
                int levelCandidate = ToInt(numMatch.Captures[0].Value);
                if (levelCandidate == curZoomLevel)
                {
                    item.IsChecked = true;
                }
                else
                {
                    item.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// Returns an empty string on success or an error message otherwise. A missing workspace
        /// replaces any message from LoadCharacter, and the sheet is registered only when no error
        /// remains.
        /// </summary>
        private string LoadNewCharSheet(string filename, bool newWindow)
        {
            if (filename == "")
                return "No character file selected";

            CharacterSheet newSheet = new CharacterSheet();
            string errorStr = newSheet.LoadCharacter(filename);

            if(newSheet.Workspace == null)
                errorStr = "D20Workspace was missing or invalid";

            if (errorStr == "")
                this.AddNewCharSheet(newSheet, newSheet.Workspace, newWindow, false, false);

            return errorStr;
        }
        /// <summary>
        /// Unregisters the record for the given display and removes its menu entry and grid child.
        /// It then either disables the sheet menus, if none remain, or switches to another sheet. A
        /// display with no record only causes the settings to be saved.
        /// </summary>
        public void CharacterSheetClosed(CharacterSheetDisplay display)
        {
            CharSheetInformation sheet = GetSheetInfoByDisplay(display);
            if (sheet != null)
            {
                MenuHeaderWindow.Items.Remove(sheet.m_menu);
                CharSheetGrid.Children.Remove(sheet.m_display);
                _loadedCharacterSheets.Remove(sheet);

                if (_loadedCharacterSheets.Count < 1)
                {
                    MenuFileClose.IsEnabled = false;
                    MenuFileSaveAs.IsEnabled = false;
                    MenuFilePrint.IsEnabled = false;
                    MenuHeaderLayout.IsEnabled = false;
                    MenuHeaderOptions.IsEnabled = false;
                    MenuHeaderZoom.IsEnabled = false;
                    MenuHeaderWindow.IsEnabled = false;
                }
                else
                {
                    // Falls back to the display viewed before this one while it is still loaded,
                    // or else to the first loaded sheet.
                    ChangeView(GetSheetInfoByDisplay(_lastViewedDisplay) != null ? _lastViewedDisplay : _loadedCharacterSheets[0].m_display);
                }
            }
            else
            {
                CharTracker.Properties.Settings.Default.Save();
            }
        }
        /// <summary>
        /// Resets or refreshes the first builder sheet found, depending on whether a new character
        /// was started, then copies its display name into its Window menu entry. The loop stops at
        /// that first match.
        /// </summary>
        public void UpdateCharSheet(bool isNewChar)
        {
            foreach (CharSheetInformation sheet in this._loadedCharacterSheets)
            {
                if (sheet != null && sheet.isFromBuilder)
                {
                    if(isNewChar)
                    {
                        sheet.m_display.Reset();
                    }
                    else
                    {
                        sheet.m_display.Update();
                    }

                    if (_windowMenuBuilderIndex > -1)
                    {
                        MenuItem mi = sheet.m_menu;
                        if (mi != null)
                        {
                            mi.Header = sheet.m_display.DisplayName;
                        }
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Passes the quick-update flag to the current sheet's stored update callback. Returns true
        /// only when the current sheet exists and has that callback.
        /// </summary>
        public bool UpdateCharBuilder(bool quickUpdate)
        {
            CharTrackerWindow.CharSheetInformation sheet = this.GetCurrentSheetInfo();
            if (sheet != null &&
                sheet.m_sheet.stored_update != null)
            {
                sheet.m_sheet.stored_update(quickUpdate);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks about saving, and saves only on OK. Cancel simply skips the save; the caller goes
        /// on to close the sheet either way.
        /// </summary>
        private void PromptForSave(CharSheetInformation csi)
        {
            if (this.ShowQuery("Save Changes to " + csi.m_display.DisplayName, "You have unsaved changes, would you like to save them before closing this character?"))
            {
                SaveAggregater(csi);
            }
        }
        /// <summary>
        /// Picks how a sheet is saved. Whenever Application.Current is an App, the save dialog is
        /// used and the stored save callback is not reached. Otherwise the callback is used when
        /// present, and the dialog is the fallback.
        /// </summary>
        private void SaveAggregater(CharSheetInformation csi)
        {
            App app = Application.Current as App;

            if (app != null)
            {
                SaveDialog(csi.m_display);
                return;
            }
            
            if (csi != null &&
                csi.m_sheet.stored_save != null)
            {
                csi.m_sheet.stored_save();
            }
            else
                SaveDialog(csi.m_display);
        }
        #endregion
        #region T_PublicMethods
        /// <summary>
        /// Converts text to an int and returns 0 for anything int.Parse rejects, for example "abc"
        /// or an overflowing "99999999999".
        /// </summary>
        public int ToInt(string p)
        {
            try
            {
                return int.Parse(p);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Puts the current display's name in the title bar. Nothing changes while no display is
        /// current.
        /// </summary>
        public void SetTitle()
        {
            if (_currentDisplay == null) return;
            this.Title = "D&D4E Character Viewer - " + _currentDisplay.DisplayName;
        }
        /// <summary>
        /// Shows the open dialog and loads the chosen file into this window or a new one. The busy
        /// cursor is shown only during the load, and a cancelled dialog does nothing.
        /// </summary>
        private void LoadDialog(bool newWindow)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = file_filter;
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;
            dlg.Title = "Load Character File";

            string errorStr = "";
            if ((bool)dlg.ShowDialog())
            {
                Mouse.OverrideCursor = Cursors.AppStarting;
                errorStr = LoadNewCharSheet(dlg.FileName, newWindow);
                Mouse.OverrideCursor = null;

                if (errorStr != "")
                    MessageBox.Show(errorStr, "Error loading character");
            }
        }
        /// <summary>
        /// Saves the display's workspace through a save dialog that suggests the character's name
        /// plus the extension. On success the display is marked clean, so it no longer counts as
        /// dirty when closing.
        /// </summary>
        public void SaveDialog(CharacterSheetDisplay csd)
        {
            D20RulesEngine.D20Workspace my_ws = csd.Workspace;

            string characterName = my_ws.GetTextString("name");

            System.Windows.Forms.SaveFileDialog save_dialog = new System.Windows.Forms.SaveFileDialog();
            save_dialog.Filter = file_filter;
            save_dialog.FilterIndex = 1;
            save_dialog.RestoreDirectory = true;
            save_dialog.FileName = characterName + file_ext;
            System.Windows.Forms.DialogResult rval;

			{
				try
				{
					rval = save_dialog.ShowDialog();
				}
				catch
				{
					save_dialog.FileName = "";
					try
					{
						rval = save_dialog.ShowDialog();
					}
					catch (Exception except)
					{
						ShowNotify("Application Exception Error", except.ToString());
						return;
					}
				}
            }

            if (rval == System.Windows.Forms.DialogResult.OK &&
                save_dialog.FileName != "")
            {                
                // Only the file-name part is cleaned, so the chosen folder is kept as it is.
                string fileName = GetSafeFileName(save_dialog.FileName);

                bool result = my_ws.Save(fileName);

                if (result == false)
                {
                    ShowNotify("Character Save Failure", "An unknown error occurred while attempting to save your character. We apologize for any inconvenience.");
                    return;
                }

                csd.MakeClean();
            }

        }
        /// <summary>
        /// Replaces every character in the last backslash-separated segment that is not a letter,
        /// digit, space, hyphen or dot with an underscore. For example "C:\Chars\Bob's Hero.dnd4e"
        /// becomes "C:\Chars\Bob_s Hero.dnd4e". Any exception returns the input unchanged.
        /// </summary>
        public string GetSafeFileName(string str)
        {
            try
            {
                string[] pathSlices = str.Split('\\');
                pathSlices[pathSlices.Length - 1] = System.Text.RegularExpressions.Regex.Replace(pathSlices[pathSlices.Length - 1], @"[^a-z0-9 \-\.]", "_", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                return string.Join("\\", pathSlices);
            }
            catch
            {
                return str;
            }
        }
        /// <summary>
        /// Linear search by reference. Returns null for a display that is not loaded, and also for
        /// null while no record holds a null display.
        /// </summary>
        public CharSheetInformation GetSheetInfoByDisplay(CharacterSheetDisplay csd)
        {
            foreach(CharSheetInformation info in _loadedCharacterSheets)
            {
                if (info.m_display == csd) return info;
            }
            return null;
        }
        public CharSheetInformation GetCurrentSheetInfo()
        {
            return GetSheetInfoByDisplay(_currentDisplay);
        }
        public void ShowNotify(string caption, string message)
        {
            MessageBox.Show(message, caption);
        }
        /// <summary>
        /// Returns true only when the user presses OK. Cancel or closing the box gives false.
        /// </summary>
        public bool ShowQuery(string caption, string message)
        {
            return MessageBox.Show(message, caption, MessageBoxButton.OKCancel) == MessageBoxResult.OK;
        }
        /// <summary>
        /// Lets the window shrink or grow to its content's width, but not while maximized and not
        /// before the native window exists.
        /// </summary>
        public void SetWindowSizeBasedOnDisplay()
        {
            if (this.WindowState != System.Windows.WindowState.Maximized && this._isSourceInitialized) 
                this.SizeToContent = System.Windows.SizeToContent.Width;
        }
        #endregion
        #region T_EventHandlers
        #region T_MenuHelpers
        /// <summary>
        /// New blank characters built by the three handlers below differ only in the flags passed
        /// to AddNewCharSheet: a new window, or the fixed "Blank Character Sheet" label.
        /// </summary>
        private void New_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CharacterSheet newSheet = new CharacterSheet();
            newSheet.CreateBlankCharacter();
			AddNewCharSheet(newSheet, newSheet.Workspace, false, false, false);
			ClearClicks();
        }

        void HandleNewInNew_Click(object sender, RoutedEventArgs e)
        {
            CharacterSheet newSheet = new CharacterSheet();
            newSheet.CreateBlankCharacter();
			AddNewCharSheet(newSheet, newSheet.Workspace, true, false, false);
			ClearClicks();
        }
        void HandleNewBlank_Click(object sender, RoutedEventArgs e)
        {
            CharacterSheet newSheet = new CharacterSheet();
            newSheet.CreateBlankCharacter();
			AddNewCharSheet(newSheet, newSheet.Workspace, false, false, true);
			ClearClicks();
        }
        
        private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LoadDialog(false);
			ClearClicks();
        }

        void HandleOpenInNew_Click(object sender, RoutedEventArgs e)
        {
            LoadDialog(true);
			ClearClicks();
        }
        void HandleSave_Click(object sender, RoutedEventArgs e)
        {
            SaveAggregater(this.GetCurrentSheetInfo());
        }
        /// <summary>
        /// Offers to save a dirty current sheet and then closes it whatever the answer was.
        /// </summary>
        void HandleClose_Click(object sender, RoutedEventArgs e)
        {
            if (this._currentDisplay.IsDirty)
                PromptForSave(GetCurrentSheetInfo());

            this.CharacterSheetClosed(_currentDisplay);
			ClearClicks();
        }
        /// <summary>
        /// Prompts separately for each dirty sheet. Closing the window is not cancelled by any
        /// answer.
        /// </summary>
        void TaintCheckAll()
        {
            foreach (CharSheetInformation csi in _loadedCharacterSheets)
            {
                if (csi.m_display.IsDirty)
                    this.PromptForSave(csi);
            }
        }
        void HandleExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Runs the save prompts, then calls the Closed handler directly with null arguments so
        /// placement and settings are stored during Closing.
        /// </summary>
        private void CharTrackerWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.TaintCheckAll();
            this.CharTrackerWindow_Closed(sender, null);
        }
        private void CharTrackerWindow_Closed(object sender, ExecutedRoutedEventArgs e)
        {
            this.PersistPosition();
            CharTracker.Properties.Settings.Default.Save();
        }
        /// <summary>
        /// Reads the native placement, including the restored bounds of a maximized or minimized
        /// window, and keeps it in settings. The caller saves the settings afterwards.
        /// </summary>
        private void PersistPosition()
        {
            WINDOWPLACEMENT placement1 = new WINDOWPLACEMENT();
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            GetWindowPlacement(hWnd, out placement1);
            CharTracker.Properties.Settings.Default.WindowPlacement = placement1;
        }

        /// <summary>
        /// Prints the chosen page range of the current display as a fixed document with one fixed
        /// page per layout. Panel buttons are hidden and zoom is set to 100 for the print, and both
        /// are restored afterwards. Printer problems return before anything is changed, so those
        /// exits have nothing to undo.
        /// </summary>
        private void Print_Executed(object sender, ExecutedRoutedEventArgs e)
        {
          PrintDialog dialog = new PrintDialog();
          dialog.MinPage = 1;
          // Pages are numbered from 1 in PageLayouts order, which the range check below uses. For
          // 5 layouts, a range 2 to 3 prints the second and third.
          dialog.MaxPage = (uint)_currentDisplay.PageLayouts.Count;
          dialog.UserPageRangeEnabled = true;
          if ((bool)dialog.ShowDialog())
          {
            if (dialog.PrintQueue == null || dialog.PrintQueue.IsNotAvailable)
            {
              ShowCannotPrintMessage();
              return;
            }

            PrintCapabilities capabilities = dialog.PrintQueue.GetPrintCapabilities();
            if (capabilities == null)
            {
              ShowCannotPrintMessage();
              return;
            }

            PageImageableArea imageableArea = capabilities.PageImageableArea;
            if (imageableArea == null)
            {
              ShowCannotPrintMessage();
              return;
            }

            double pageHeight = imageableArea.ExtentHeight;
            double pageWidth = imageableArea.ExtentWidth;

            FixedDocument fdoc = new FixedDocument();

            // The printable area's origin is used as the margin on all four sides, so content
            // starts inside the region the printer can mark.
            Thickness pageWrapperThickness = new Thickness(imageableArea.OriginWidth, imageableArea.OriginHeight, imageableArea.OriginWidth, imageableArea.OriginHeight);

            Thickness pageCharacterThickness = new Thickness(0);

            bool displayButtonsStatus = _currentDisplay.GetButtonVisibility();
            if (displayButtonsStatus)
            {
              _currentDisplay.ToggleButtonVisibility();
            }

            int oldZoomLevel = _currentDisplay.GetZoomLevel();
            if (oldZoomLevel != 100)
            {
              _currentDisplay.SetZoomLevel(100);
            }

            int pageCount = 0;
            List<PageLayout> printedLayouts = new List<PageLayout>();
            // Pages outside the chosen range are skipped but still counted, so numbering matches
            // the on-screen order.
            foreach (PageLayout pageLayout in _currentDisplay.PageLayouts)
            {
              pageCount++;

              if (dialog.PageRangeSelection != PageRangeSelection.AllPages)
              {
                if (pageCount < dialog.PageRange.PageFrom)
                {
                  continue;
                }
                if (pageCount > dialog.PageRange.PageTo)
                {
                  continue;
                }
              }

              pageLayout.PrintWrapperGrid.SnapsToDevicePixels = false;

              if (CharacterSheet.LayoutStyle.Landscape == pageLayout.LayoutStyle)
              {
                // Landscape pages are turned -90 degrees about a point half the long side in from
                // the top-left. For a 1100 by 850 grid that point is (550, 550), which places the
                // rotated page's top-left back at the origin.
                double longSide = pageLayout.PrintWrapperGrid.ActualHeight > pageLayout.PrintWrapperGrid.ActualWidth ?
                    pageLayout.PrintWrapperGrid.ActualHeight : pageLayout.PrintWrapperGrid.ActualWidth;
                pageLayout.PrintWrapperGrid.RenderTransform = new RotateTransform(-90, longSide / 2, longSide / 2);
              }

              pageLayout.PrintWrapperGrid.Margin = pageWrapperThickness;

              PageContent pageHost = new PageContent();
              FixedPage fixedPage = new FixedPage();

              Border border = new Border();
              border.Margin = pageWrapperThickness;
              border.Width = pageWidth;
              border.Height = pageHeight;
              // The page shows the live grid through a visual brush, so the grid's margin and
              // rotation set above are what gets printed. They are undone only after
              // PrintDocument.
              border.Background = new VisualBrush(pageLayout.PrintWrapperGrid);
              border.BorderThickness = new Thickness(0);
              fixedPage.Children.Add(border);

              Size pageSize = new Size(pageWidth, pageHeight);
              // Measuring and arranging the fixed page lays it out at the printable size before it
              // is added to the document.
              fixedPage.Measure(pageSize);
              fixedPage.Arrange(new Rect(fixedPage.DesiredSize));

              ((IAddChild)pageHost).AddChild(fixedPage);
              fdoc.Pages.Add(pageHost);
              // Keeps only the pages actually changed, so the restore loop below resets just
              // those.
              printedLayouts.Add(pageLayout);
            }

            dialog.PrintDocument(fdoc.DocumentPaginator, "D&D 4E Character Sheet");

            // Put the on-screen margin and rotation back once the pages are printed, so the
            // displayed sheet is left as it was.
            foreach (PageLayout pageLayout in printedLayouts)
            {
              pageLayout.PrintWrapperGrid.Margin = pageCharacterThickness;
              if (CharacterSheet.LayoutStyle.Landscape == pageLayout.LayoutStyle)
              {
                pageLayout.PrintWrapperGrid.RenderTransform = null;
              }

              pageLayout.PrintWrapperGrid.SnapsToDevicePixels = true;
            }

            if (oldZoomLevel != 100)
            {
              _currentDisplay.SetZoomLevel(oldZoomLevel);
            }

            if (displayButtonsStatus)
            {
              _currentDisplay.ToggleButtonVisibility();
            }
          }
          
          ClearClicks();
        }
        private void ShowCannotPrintMessage()
        {
          MessageBox.Show("Your character sheet could not be printed as it appears you do not have a default printer or valid printer configuration.", "Failed to Print");
          ClearClicks();
        }
        /// <summary>
        /// Reads the whole chosen layout file as text and applies it to the current display. An
        /// empty file is ignored and its path is not remembered.
        /// </summary>
        private void LayoutLoad_Click(object sender, RoutedEventArgs e)
        {
			Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.Filter = "D20/D&D4E Character Sheet Layouts (*.csl)|*.csl|All files (*.*)|*.*";
			dlg.FilterIndex = 1;
			dlg.RestoreDirectory = true;
			dlg.Title = "Load Layout File";

			if ((bool)dlg.ShowDialog())
			{
				if (string.IsNullOrEmpty(dlg.FileName))
				{
					MessageBox.Show("No layout file selected", "Error loading layout");
				}
				else
				{
					StreamReader readStream = new StreamReader(dlg.FileName);
					string layout_text = readStream.ReadToEnd();
					readStream.Close();

                    if(!string.IsNullOrEmpty(layout_text))
                    {
                        this._currentDisplay.DeserializeLayout(layout_text);
                        this._currentLayoutFile = dlg.FileName;
                    }
				}
            }
			ClearClicks();
        }
        /// <summary>
        /// Writes the current display's serialized layout to the chosen file, suggesting the last
        /// loaded layout path when there is one.
        /// </summary>
        private void LayoutSave_Click(object sender, RoutedEventArgs e)
        {
			Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
			dlg.AddExtension = true;
			dlg.DefaultExt = "*.csl";
            if (!string.IsNullOrEmpty(this._currentLayoutFile))
            {
                dlg.FileName = this._currentLayoutFile;
            }
			dlg.Filter = "D20/D&D4E Character Sheet Layouts (*.csl)|*.csl|All files (*.*)|*.*";
			dlg.FilterIndex = 1;
			dlg.Title = "Save Current Layout";

			if ((bool)dlg.ShowDialog())
			{
				if (string.IsNullOrEmpty(dlg.FileName))
				{
					MessageBox.Show("No layout file selected for saving", "Error saving layout");
				}
				else
				{
					StreamWriter writeStream = new StreamWriter(dlg.FileName);
					writeStream.Write(this._currentDisplay.SerializeLayout());
					writeStream.Close();
				}
            }
			ClearClicks();
        }
        /// <summary>
        /// Stores the current layout as the default in settings and saves the settings at once.
        /// OverrideLayout_Click applies this default when the override is turned on.
        /// </summary>
        private void SetDefaultLayout_Click(object sender, RoutedEventArgs e)
        {
            CharTracker.Properties.Settings.Default.DefaultLayout = this._currentDisplay.SerializeLayout();
            CharTracker.Properties.Settings.Default.Save();
            ClearClicks();
        }
        /// <summary>
        /// An empty default means OverrideLayout_Click has nothing to apply.
        /// </summary>
        private void ClearDefaultLayout_Click(object sender, RoutedEventArgs e)
        {
            CharTracker.Properties.Settings.Default.DefaultLayout = String.Empty;
            CharTracker.Properties.Settings.Default.Save();
            ClearClicks();
        }
        /// <summary>
        /// The clicked item's header decides the orientation. A header with neither word leaves the
        /// layout untouched.
        /// </summary>
        private void HandleResetLayout_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi == null) return;

            if (mi.Header.ToString().Contains("Portrait"))
            {
                _currentDisplay.ResetLayout(CharacterSheet.LayoutStyle.Portrait);
            }
            else if (mi.Header.ToString().Contains("Landscape"))
            {
                _currentDisplay.ResetLayout(CharacterSheet.LayoutStyle.Landscape);
            }

            ClearClicks();
        }
        /// <summary>
        /// Adds a custom page whose style and orientation follow the clicked header's wording, and
        /// does nothing for other headers.
        /// </summary>
        private void AddPage_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi == null) return;

            if (mi.Header.ToString().Contains("Portrait"))
            {
                _currentDisplay.AddPage(CharacterSheet.PageStyle.CustomPortrait, CharacterSheet.LayoutStyle.Portrait, true);
            }
            else if (mi.Header.ToString().Contains("Landscape"))
            {
                _currentDisplay.AddPage(CharacterSheet.PageStyle.CustomLandscape, CharacterSheet.LayoutStyle.Landscape, true);
            }

            ClearClicks();
        }
        private void RemovePages_Click(object sender, RoutedEventArgs e)
        {
            _currentDisplay.RemoveEmptyPages();
            ClearClicks();
        }        
        /// <summary>
        /// Toggles the current display's panel buttons. The header text is flipped only when the
        /// toggle returns true.
        /// </summary>
        private void HandleHidePanelButtons_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi == null) return;

            bool showButtons = _currentDisplay.ToggleButtonVisibility();

            if (showButtons)
            {
                mi.Header = (mi.Header.ToString().IndexOf("Hide") == 0) ? "Show Panel Buttons" : "Hide Panel Buttons";
            }

            ClearClicks();
        }
        private void HandleLockPanels_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi == null) return;

            // Is is "Lock"able.
            if (mi.Header.ToString().Contains("Lock"))
            {
                _currentDisplay.MobilePanelsLocked = true;
                mi.Header = "Unlock Panels";
            }
            // It must be "Unlock"able.
            else
            {
                _currentDisplay.MobilePanelsLocked = false;
                mi.Header = "Lock Panels";
            }

            ClearClicks();
        }
		private void About_Click(object sender, RoutedEventArgs e)
		{
			ClearClicks();
		}
		/// <summary>
		/// Maps the clicked item's exact header text to a panel type. A header matching no case
		/// adds nothing.
		/// </summary>
		private void AddPanel_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi == null) return;

            switch(mi.Header.ToString())
            {
                case "Initiative":
                    _currentDisplay.AddNewPanel(CharSheetPanel.PanelType.INITIATIVE);
                    break;
                case "Ability Scores":
                    _currentDisplay.AddNewPanel(CharSheetPanel.PanelType.ABILITY_SCORES);
                    break;
                case "Hit Points":
                    _currentDisplay.AddNewPanel(CharSheetPanel.PanelType.HIT_POINTS);
                    break;
				case "Skills":
					_currentDisplay.AddNewPanel(CharSheetPanel.PanelType.SKILLS);
					break;
                case "Defenses":
                    _currentDisplay.AddNewPanel(CharSheetPanel.PanelType.DEFENSES);
                    break;
                case "Race/Class Features":
                    _currentDisplay.AddNewPanel(CharSheetPanel.PanelType.RACE_FEATURES);
                    break;
                case "Languages":
                    _currentDisplay.AddNewPanel(CharSheetPanel.PanelType.LANGUAGES);
                    break;
	            case "Movement":
					_currentDisplay.AddNewPanel(CharSheetPanel.PanelType.MOVEMENT);
					break;
				case "Attack Workspace":
					_currentDisplay.AddNewPanel(CharSheetPanel.PanelType.ATTACK_WORKSPACE);
					break;
				case "Damage Workspace":
					_currentDisplay.AddNewPanel(CharSheetPanel.PanelType.DAMAGE_WORKSPACE);
					break;
				case "Basic Attacks":
					_currentDisplay.AddNewPanel(CharSheetPanel.PanelType.BASIC_ATTACKS);
					break;
                case "Feats":
                    _currentDisplay.AddNewPanel(CharSheetPanel.PanelType.FEATS);
                    break;
                case "Powers":
                    _currentDisplay.AddNewPanel(CharSheetPanel.PanelType.POWERS_PANEL);
                    break;
                case "Magic Items":
                    _currentDisplay.AddNewPanel(CharSheetPanel.PanelType.MAGIC_ITEMS_PANEL);
                    break;
                case "Other Equipment":
                    _currentDisplay.AddNewPanel(CharSheetPanel.PanelType.OTHER_EQUIPMENT);
                    break;
                case "Coins and Wealth":
                    _currentDisplay.AddNewPanel(CharSheetPanel.PanelType.COINS_AND_WEALTH);
                    break;
                case "Character Portrait":
                    _currentDisplay.AddNewPanel(CharSheetPanel.PanelType.PORTRAIT);
                    break;
                case "Companion":
                    _currentDisplay.AddNewPanel(CharSheetPanel.PanelType.COMPANION);
                    break;
            }

            ClearClicks();
        }
        /// <summary>
        /// Only an exact MenuItem sender is accepted. The header's first number is the zoom
        /// percent, and values outside 10 to 500 are ignored without changing the display or the
        /// check marks.
        /// </summary>
        private void ZoomLevel_Click(object sender, RoutedEventArgs e)
        {
            if (sender.GetType() != typeof(MenuItem))
                return;

            MenuItem srcMi = sender as MenuItem;

            Match numMatch = Regex.Match(srcMi.Header.ToString(), @"(\d+)");
            int level = ToInt(numMatch.Captures[0].Value);
            if (level < 10 || level > 500)
                return;

            _currentDisplay.SetZoomLevel(level);

            // Clears every zoom check before marking the clicked one, so exactly one level appears
            // selected.
            foreach (MenuItem item in MenuHeaderZoom.Items)
            {
                item.IsChecked = false;
            }
            srcMi.IsChecked = true;
            ClearClicks();
        }
        /// <summary>
        /// Header wording picks the page flow direction. Both check marks are set explicitly so the
        /// two items act as a pair.
        /// </summary>
        private void HandlePageFlow_Click(object sender, RoutedEventArgs e)
        {
            MenuItem srcMi = sender as MenuItem;
            if (srcMi == null) return;

            if (srcMi.Header.ToString().Contains("Horizontal"))
            {
                _currentDisplay.ChangeOrientation(CharacterSheet.OrientationStyle.Horizontal);
                MenuHorPageFlow.IsChecked = true;
                MenuVerPageFlow.IsChecked = false;
            }
            else if (srcMi.Header.ToString().Contains("Vertical"))
            {
                _currentDisplay.ChangeOrientation(CharacterSheet.OrientationStyle.Vertical);
                MenuHorPageFlow.IsChecked = false;
                MenuVerPageFlow.IsChecked = true;
            }

            ClearClicks();
        }
		/// <summary>
		/// Toggles power card pages and counts the click. Once the count passes 2 and the pages end
		/// up shown, the card list and pages are rebuilt and the count starts again. Any other
		/// handler in between resets it.
		/// </summary>
		private void HandleHidePowerCardPages_Click(object sender, RoutedEventArgs e)
		{
            _currentDisplay.TogglePowerCardPages();
            MenuHidePowerCards.Header = _currentDisplay.ShowPowerCardPages ? "Hide Power Card Pages" : "Show Power Card Pages";

            ++_eeClickCount;

            if (_currentDisplay.ShowPowerCardPages && _eeClickCount > 2)
            {
                _currentDisplay.UpdatePowerCardList(true);
                _currentDisplay.UpdatePowerCardPages();
                ClearClicks();
            }
		}
        private void PowerCardLayout_Click(object sender, RoutedEventArgs e)
        {
            _currentDisplay.TogglePowerCardLayout();
            MenuPowerCardLayout.Header = (CharacterSheet.LayoutStyle.Portrait == _currentDisplay.NewPowerLayoutAffinity) ? "Landscape Power Card Pages" : "Portrait Power Card Pages";
            ClearClicks();
        }
        private void HandleHideOptionalCards_Click(object sender, RoutedEventArgs e)
        {
            _currentDisplay.ToggleOptionalCards();
            MenuHideOptionalCards.Header = _currentDisplay.ShowOptionalCards ? "Hide Optional Cards" : "Show Optional Cards";
            ClearClicks();
        }
        private void HandleShowBlankPowerCardPage_Click(object sender, RoutedEventArgs e)
        {
            _currentDisplay.ToggleBlankPowerCardPage();
            MenuShowBlankPowerCards.Header = _currentDisplay.ShowBlankPowerCardPage ? "Hide Blank Power Card Page" : "Show Blank Power Card Page";
            ClearClicks();
        }
        private void HandleHidePersonalizedData_Click(object sender, RoutedEventArgs e)
        {
            _currentDisplay.TogglePowerCardPersonalization();
			MenuHidePersonalizedData.Header = _currentDisplay.PersonalizedData ? "Hide Personalized Power Card Info" : "Show Personalized Power Card Info";
            ClearClicks();
        }
        private void HandleShowAllWeaponsForCards_Click(object sender, RoutedEventArgs e)
        {
            _currentDisplay.ToggleAllWeaponsForCards();
            MenuShowAllWeaponsForCards.IsChecked = _currentDisplay.ShowAllWeaponsForCards;
            ClearClicks();
        }
        private void HandleShowPageNumbers_Click(object sender, RoutedEventArgs e)
        {
            _currentDisplay.ToggleShowPageNumbers();
            MenuShowPageNumbers.IsChecked = _currentDisplay.ShowPageNumbers;
            ClearClicks();
        }
        /// <summary>
        /// Strips house-rule changes from the current workspace and then refreshes the sheet.
        /// Ability scores are zeroed when the workspace reports them as not legal. Choices are then
        /// swept, and per-level user edits are deleted.
        /// </summary>
        private unsafe void HandleEraseHouserules_Click(object sender, RoutedEventArgs e)
        {
            D20RulesEngine.D20Workspace ws = _currentDisplay.Workspace;

            if (ws == null) return;

            uint idx;
            if (!ws.legal_scores())
            {
                for (idx = 0; idx < ws.num_scores(); idx++)
                {
                    ws.set_score(idx, 0);
                }
            }

            D20RulesEngine.M_D20Choice pChoice;
            bool should_iterate_again = true;
            // Each pass walks every character choice from the start. User edits are removed, and
            // illegal choices are cleared with Choose(-1). Another pass runs while the flag is
            // still set when the walk ends, since one change can alter what the other choices
            // allow.
            while (should_iterate_again)
            {
                should_iterate_again = false;
                pChoice = null;
                while ((pChoice = ws.IterateCharChoices(pChoice)) != null)
                {
                    if (pChoice.IsUserEdit())
                    {
                        should_iterate_again = pChoice.Remove(ws);
                    }
                    else if (!pChoice.IsLegalChoice())
                    {
                        pChoice.Choose(-1);
                        should_iterate_again = true;
                    }
                }
            }

            D20RulesEngine.CharLevel* pLevel;
            uint level_num = 1;
            // Levels are visited from 1 upward until GetLevel returns null. Each level's edits are
            // removed one at a time from index 0 until none remain.
            while ((pLevel = ws.GetLevel(level_num++)) != null)
            {
                while (ws.UserEditCount(pLevel) > 0)
                {
                    ws.DeleteUserEdit(pLevel, 0);
                }
            }

            // A builder-backed sheet refreshes through its stored callback. Otherwise the
            // workspace and display are updated directly.
            if (this.GetCurrentSheetInfo().m_sheet.stored_update != null)
            {
                this.GetCurrentSheetInfo().m_sheet.stored_update(false);
            }
            else
            {
                ws.Update();
                _currentDisplay.Update();
            }

            ClearClicks();
        }
        private void HandleShortRest_Click(object sender, RoutedEventArgs e)
        {
            _currentDisplay.ApplyShortRest();
            ClearClicks();
        }
        private void HandleExtendedRest_Click(object sender, RoutedEventArgs e)
        {
            _currentDisplay.ApplyExtendedRest();
            ClearClicks();
        }
        /// <summary>
        /// Flips the override-file-layout setting, which is not saved here. When the override is
        /// turned on and a default layout exists, that layout is applied to the current display
        /// right away and its pages are re-placed.
        /// </summary>
        private void OverrideLayout_Click(object sender, RoutedEventArgs e)
        {
            bool newVal = CharTracker.Properties.Settings.Default.OverrideFileLayout;
            newVal = !newVal;
            CharTracker.Properties.Settings.Default.OverrideFileLayout = newVal;

            MenuOverrideLayout.IsChecked = newVal;

            if (newVal && CharTracker.Properties.Settings.Default.DefaultLayout != string.Empty)
            {
                this._currentDisplay.DeserializeLayout(CharTracker.Properties.Settings.Default.DefaultLayout);
                this._currentDisplay.Update(false);
                this._currentDisplay.PlacePages();
            }
        }
        #endregion

        /// <summary>
        /// Restores the saved window placement once the native handle exists. The structure's
        /// length is reset to its marshalled size, and a saved minimized state becomes a normal one
        /// so the window does not open minimized. Any failure, such as no usable saved placement,
        /// leaves the default position.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            try
            {
                WINDOWPLACEMENT placement = CharTracker.Properties.Settings.Default.WindowPlacement;
                placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                placement.flags = 0;
                placement.showCmd = (placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd);
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                SetWindowPlacement(hwnd, ref placement);
            }
            catch
            {
                ;
            }

            // Set after the restore attempt, whether or not it worked, so content-based sizing can
            // run from now on.
            this._isSourceInitialized = true;
        }
        #endregion
    }
}
