/*
 * Hosts several character sheet displays in one grid, shows one of them at a time, and sends every
 * menu command to the visible one. Each sheet loaded into this window is kept as a record that
 * links the engine-side sheet, its Window menu entry and its display. Adding a sheet creates all
 * three, and closing it removes all three. Menu check marks and the zoom selection are copied from
 * the current display each time the view changes. Saving goes through a file dialog on the
 * workspace or through a delegate stored on the sheet. Closing the window prompts for unsaved
 * sheets, then stores the window placement and the settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;

using Microsoft.Win32;

using D20RulesEngine;

namespace CharTracker
{
    public partial class CharTrackerWindow : Window
    {
        /// <summary>
        /// Groups one loaded sheet with its Window menu item and the display that shows it, so that
        /// a lookup by display reaches the other two. isFromBuilder is set only for the sheet
        /// passed to the builder constructor. Such sheets are never prompted to save on close, and
        /// UpdateCharSheet refreshes only them.
        /// </summary>
        public class CharSheetInformation
        {
            public CharacterSheet m_sheet;
            public MenuItem m_menu;
            public CharacterSheetDisplay m_display;
            public bool isFromBuilder = false;

            public CharSheetInformation(CharacterSheet _sheet, MenuItem _menu, CharacterSheetDisplay _display) {
                m_sheet = _sheet;
                m_menu = _menu;
                m_display = _display;
            }
            /// <summary>
            /// Leaves all three references null; AddNewCharSheet builds the record this way and
            /// fills the fields afterwards.
            /// </summary>
            public CharSheetInformation() : this(null, null, null) { }
        }

        #region XmlTags
        public const string XE_PowerCards = "PowerCards";
        public const string XE_PowerCard = "PowerCard";
        public const string XE_WeaponSelections = "WeaponSelections";
        public const string XE_WeaponSelection = "WeaponSelection";

        public const string XE_RuleID = "RuleID";
        public const string XE_LootID = "LootID";
        public const string XE_LootName = "LootName";

        public const string XA_Class = "Class";
        public const string XA_Vis = "Visibility";
        public const string XA_Spellbook = "IsInSpellbook";
        public const string XA_Blank = "Blank";
        public const string XA_Name = "Name";
        public const string XA_ID = "RulesID";
        #endregion

        /// <summary>
        /// SaveDialog appends the extension to the character name to suggest a file name. The open
        /// and save dialogs share the filter, and FilterIndex 1 picks its first entry.
        /// </summary>
        public const string file_ext = ".dnd4e";
        public const string file_filter = "D&D Character (*.dnd4e)|*.dnd4e|All files (*.*)|*.*";
        #region WindowsPositioning
        /// <summary>
        /// Read and write the Win32 placement of this window. PersistPosition stores it at close
        /// and OnSourceInitialized applies it once the window handle exists.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetWindowPlacement(IntPtr hWnd,
           [In] ref WINDOWPLACEMENT lpwndpl);
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);
        /// <summary>
        /// Only these two showCmd values are used: a stored minimized state is mapped to normal so
        /// the window never reopens minimized.
        /// </summary>
        private const Int32 SW_SHOWNORMAL = 1;
        private const Int32 SW_SHOWMINIMIZED = 2;
        #endregion
        /// <summary>
        /// Holds one entry per sheet shown inside this window; sheets opened in their own window
        /// are not added.
        /// </summary>
        private List<CharSheetInformation> _loadedCharacterSheets;
        /// <summary>
        /// Holds the display that was current before the latest view change; CharacterSheetClosed
        /// prefers it when picking the next sheet to show.
        /// </summary>
        private CharacterSheetDisplay _lastViewedDisplay;
        /// <summary>
        /// Holds the path of the layout last loaded successfully; LayoutSave_Click suggests it as
        /// the file name.
        /// </summary>
        private string _currentLayoutFile = String.Empty;
        /// <summary>
        /// Stays false until OnSourceInitialized finishes, so SetWindowSizeBasedOnDisplay does
        /// nothing while the constructor is still loading sheets.
        /// </summary>
        private bool _isSourceInitialized;
        /// <summary>
        /// UpdateCharSheet only tests whether this is above -1 before renaming the builder sheet's
        /// menu entry; the entry itself is reached through m_menu.
        /// </summary>
        private int _windowMenuBuilderIndex = -1;    // index in "window" menu of the thing built form the builder
        /// <summary>
        /// Counts consecutive power card toggle clicks. Every other menu action calls ClearClicks,
        /// so any other action breaks the run.
        /// </summary>
        private UInt32 _eeClickCount = 0;

        #region DependencyProperties
        // Using a DependencyProperty as the backing store for CurrentDisplay.
        public static readonly DependencyProperty CurrentDisplayProperty =
            DependencyProperty.Register("CurrentDisplay", typeof(CharacterSheetDisplay), typeof(CharTrackerWindow), new UIPropertyMetadata(null));
        /// <summary>
        /// Holds the display that is visible now, and nearly every menu handler acts on it
        /// directly. It is null until the first sheet is added to this window.
        /// </summary>
        public CharacterSheetDisplay CurrentDisplay
        {
            get { return (CharacterSheetDisplay)GetValue(CurrentDisplayProperty); }
            set { SetValue(CurrentDisplayProperty, value); }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Loads each file in app.StartupFilenames into this window and shows one message box per
        /// file that fails. When the names are marked temporary, each file is deleted after its
        /// load attempt, whether or not it loaded. Finally the splash screen is closed with no
        /// fade.
        /// </summary>
        public CharTrackerWindow() {
            InitializeComponent();
            _loadedCharacterSheets = new List<CharSheetInformation>();
            App app = Application.Current as App;
            if (app != null) {
                foreach (string file in app.StartupFilenames) {
                    String err = this.LoadNewCharSheet(file, false);
                    // LoadNewCharSheet returns an empty string on success and error text
                    // otherwise.
                    if (err != "")
                        MessageBox.Show(err, "Error loading character");
                    // cleans up temp files
                    if (app.StartupFilenamesAreTemp)
                        File.Delete(file);
                }
                // close the splashscreen
                app = Application.Current as App;
                if (app != null)
                    app.splashScreen.Close(TimeSpan.FromSeconds(0));
            }
        }

        /// <summary>
        /// Runs the default constructor first, so startup files are loaded before the given sheet.
        /// The given sheet is then added into this window as the builder-linked sheet, and not as a
        /// blank display.
        /// </summary>
        public CharTrackerWindow(CharacterSheet newSheet)
            : this() {
            this.AddNewCharSheet(newSheet, false, true, false);
			
			// disable the things that don't make sense to add for character builder self-made sheets
			// this case should always be when we come into the CharTracker from character builder
			if (newSheet.Workspace.HasRights() == false) {
				// When the workspace reports no rights, the power card and personalization options
				// are disabled for the whole window, not just for this sheet.
				this.MenuShowPowerCards.IsEnabled = false;
				this.MenuPowerCardLayoutPortrait.IsEnabled = false;
				this.MenuPowerCardLayoutLandscape.IsEnabled = false;
				this.MenuShowPersonalizedData.IsEnabled = false;
				this.MenuShowBasicAttackCards.IsEnabled = false;
				this.MenuShowAllWeaponsForCards.IsEnabled = false;
				this.MenuShowNormalItemCards.IsEnabled = false;
			}
        }
        #endregion

        #region CharactherSheetLoading
        /// <summary>
        /// With newWindow set, the sheet opens its own window and nothing is recorded here: no grid
        /// child, no menu entry and no list entry. Otherwise the display is created, added to the
        /// grid and made current. A Window menu item is added, the record is stored, the menus that
        /// need a sheet are enabled, and the width is refit.
        /// </summary>
        private void AddNewCharSheet(CharacterSheet newSheet, bool newWindow, bool fromBuilder, bool isBlank) {
            if (newWindow) {
                newSheet.OpenWindow();
            } else {
                CharacterSheetDisplay csd = new CharacterSheetDisplay(this, newSheet.CharacterData, isBlank);
                this.CharSheetGrid.Children.Add(csd);
                // The new display becomes current before its menu item exists, so the option check
                // marks already match it.
                this.ChangeView(csd);

                MenuItem mnu = new MenuItem();
                // The header is bound to the display's DataContext.CharacterInfo.Name, so the menu
                // text follows renames. The fallback text shows whenever that path does not
                // resolve, such as for a blank sheet.
                mnu.SetBinding(MenuItem.HeaderProperty, new System.Windows.Data.Binding("DataContext.CharacterInfo.Name") { Source = csd, FallbackValue = "Blank Character Sheet" });
                // The lambda captures this csd, so each Window menu item switches to its own
                // display.
                mnu.Click += (object sender, RoutedEventArgs e) => { this.ChangeView(csd); };
                this.MenuHeaderWindow.Items.Add(mnu);
                if (fromBuilder) {
                    // Records that a builder sheet has a Window menu entry, which UpdateCharSheet
                    // renames later through the sheet's own m_menu.
                    _windowMenuBuilderIndex = MenuHeaderWindow.Items.Count - 1;
                }

                CharSheetInformation csi = new CharSheetInformation();
                csi.isFromBuilder = fromBuilder;
                csi.m_sheet = newSheet;
                csi.m_menu = mnu;
                csi.m_display = csd;
                _loadedCharacterSheets.Add(csi);

                // These are enabled on every add; only CharacterSheetClosed disables them, and
                // only when the last sheet is gone.
                this.MenuFileClose.IsEnabled = true;
                this.MenuFileSaveAs.IsEnabled = true;
                this.MenuFilePrint.IsEnabled = true;
                this.MenuHeaderLayout.IsEnabled = true;
                this.MenuHeaderOptions.IsEnabled = true;
                this.MenuHeaderZoom.IsEnabled = true;
                this.MenuHeaderWindow.IsEnabled = true;

                // Fits the window width to the new content, unless the window is maximized or its
                // handle is not yet initialized.
                this.SetWindowSizeBasedOnDisplay();
            }       // end else new window
        }

        /// <summary>
        /// Resets the run of power card clicks counted by HandleShowPowerCardPages_Click.
        /// </summary>
        void ClearClicks() {
            _eeClickCount = 0;
        }

        /// <summary>
        /// Does nothing for null or for the display that is already current. Otherwise it remembers
        /// the old display, hides it, shows the new one and copies the new display's options into
        /// the menu check marks.
        /// </summary>
        private void ChangeView(CharacterSheetDisplay newDisplay) {
            if (newDisplay == null) return;
            if (newDisplay == this.CurrentDisplay) return;

            _lastViewedDisplay = this.CurrentDisplay;
            this.CurrentDisplay = newDisplay;

            // Change visibility around
            if (_lastViewedDisplay != null) {
                _lastViewedDisplay.Visibility = Visibility.Hidden;
            }
            this.CurrentDisplay.Visibility = Visibility.Visible;

            // Set options menu to character's preferences
            this.MenuLockPanels.IsChecked = !this.CurrentDisplay.MobilePanelsLocked;
            this.MenuHorPageFlow.IsChecked = CharacterSheet.OrientationStyle.Horizontal == this.CurrentDisplay.CurrentOrientationStyle;
            this.MenuVerPageFlow.IsChecked = CharacterSheet.OrientationStyle.Vertical == this.CurrentDisplay.CurrentOrientationStyle;
            this.MenuPowerCardLayoutPortrait.IsChecked = CharacterSheet.LayoutStyle.Portrait == this.CurrentDisplay.NewPowerLayoutAffinity;
            this.MenuPowerCardLayoutLandscape.IsChecked = CharacterSheet.LayoutStyle.Landscape == this.CurrentDisplay.NewPowerLayoutAffinity;
            this.MenuShowPowerCards.IsChecked = this.CurrentDisplay.ShowPowerCardPages;
            this.MenuShowOptionalCards.IsChecked = this.CurrentDisplay.ShowOptionalCards;
            this.MenuShowBasicAttackCards.IsChecked = this.CurrentDisplay.ShowBasicAttackPowerCards;
            this.MenuShowNormalItemCards.IsChecked = this.CurrentDisplay.ShowNormalItemCards;
            this.MenuShowPersonalizedData.IsChecked = this.CurrentDisplay.PersonalizedData;
            this.MenuShowBlankPowerCards.IsChecked = this.CurrentDisplay.ShowBlankPowerCardPage;
            this.MenuShowAllWeaponsForCards.IsChecked = this.CurrentDisplay.ShowAllWeaponsForCards;
            this.MenuShowPageNumbers.IsChecked = this.CurrentDisplay.ShowPageNumbers;
            this.MenuShowJournalPages.IsChecked = this.CurrentDisplay.ShowJournalPages;
            // Unlike the options above, this check comes from a global setting and not from the
            // display.
            this.MenuOverrideLayout.IsChecked = Properties.Settings.Default.OverrideFileLayout;

            // Each zoom menu header is expected to contain a number, and its first run of digits
            // is compared with the display's zoom. For example, a header "150%" gives 150, which
            // is checked only when the display zoom is 150, and all other zoom items are
            // unchecked.
            int zl = this.CurrentDisplay.GetZoomLevel();
            foreach (MenuItem mnu in MenuHeaderZoom.Items) {
                Match m = Regex.Match(mnu.Header.ToString(), @"(\d+)");
                int curZl = ToInt(m.Captures[0].Value);
                if (curZl == zl) {
                    mnu.IsChecked = true;
                } else {
                    mnu.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Returns error text, or an empty string on success; an empty file name returns a fixed
        /// message without touching disk. When the workspace is null after loading, that message
        /// replaces whatever LoadCharacter returned. The sheet is added only when the final message
        /// is empty.
        /// </summary>
        private String LoadNewCharSheet(String filename, bool newWindow) {
            if (filename == "") {
                return "No character file selected";
            } else {
                CharacterSheet newSheet = new CharacterSheet();
                String ret = newSheet.LoadCharacter(filename);
                // we could test for errors other ways, but this is more general
                if (newSheet.Workspace == null) {
                    ret = "D20Workspace was missing or invalid";
                }
                if (ret == "")
                    this.AddNewCharSheet(newSheet, newWindow, false, false);
                return ret;
            }
        }

        /// <summary>
        /// Removes the sheet's menu item, its grid child and its record. With none left, the menus
        /// that need a sheet are disabled; otherwise another sheet is shown. A display with no
        /// record only triggers a settings save.
        /// </summary>
        public void CharacterSheetClosed(CharacterSheetDisplay display) {
            CharSheetInformation csi = GetSheetInfoByDisplay(display);
            if (csi != null) {
                this.MenuHeaderWindow.Items.Remove(csi.m_menu);
                this.CharSheetGrid.Children.Remove(csi.m_display);
                _loadedCharacterSheets.Remove(csi);
                if (_loadedCharacterSheets.Count < 1) {
                    this.MenuFileClose.IsEnabled = false;
                    this.MenuFileSaveAs.IsEnabled = false;
                    this.MenuFilePrint.IsEnabled = false;
                    this.MenuHeaderLayout.IsEnabled = false;
                    this.MenuHeaderOptions.IsEnabled = false;
                    this.MenuHeaderZoom.IsEnabled = false;
                    this.MenuHeaderWindow.IsEnabled = false;
                } else {
                    // Shows the previously viewed display if it is still loaded. For example, with
                    // A, B and C loaded, viewing A then B and closing B returns to A. If A had
                    // already been closed, the first remaining record is shown instead.
                    CharacterSheetDisplay next = GetSheetInfoByDisplay(_lastViewedDisplay) != null ? _lastViewedDisplay : _loadedCharacterSheets[0].m_display;
                    ChangeView(next);
                }
            } else {
                Properties.Settings.Default.Save();
                return;
            }
        }

        /// <summary>
        /// Acts on the first builder-linked record only: Reset for a new character, Update
        /// otherwise. The loop stops after that record even if others are marked.
        /// </summary>
        public void UpdateCharSheet(bool isNewChar) {
            foreach (CharSheetInformation csi in _loadedCharacterSheets) {
                if (csi != null && csi.isFromBuilder) {
                    if (isNewChar) {
                        csi.m_display.Reset();
                    } else {
                        csi.m_display.Update();
                    }
                    if (_windowMenuBuilderIndex > -1) {
                        MenuItem temp = csi.m_menu;
                        if (temp != null) {
                            // Assigns the display's DisplayName directly to the header, replacing
                            // the text set up in AddNewCharSheet.
                            temp.Header = csi.m_display.DisplayName;
                        }
                    }
                    break;
                }   // end if from builder and not null
            }   // end foreach
        }

        /// <summary>
        /// Calls the current sheet's stored_update delegate with quickUpdate and false. Returns
        /// true only when that delegate was there to call; with no current sheet or no delegate it
        /// returns false.
        /// </summary>
        public bool UpdateCharBuilder(bool quickUpdate) {
            CharSheetInformation csi = GetCurrentSheetInfo();
            if (csi != null && csi.m_sheet.stored_update != null) {
                csi.m_sheet.stored_update(quickUpdate, false);
                return true;
            } else {
                return false;
            }
        }

        #endregion

        #region Save Methods
        /// <summary>
        /// Shows an OK/Cancel query: OK saves through SaveAggregater, and Cancel skips saving. The
        /// callers close the sheet or the window either way.
        /// </summary>
        private void PromptForSave(CharSheetInformation csi) {
            if (ShowQuery("Save Changes to " + csi.m_display.DisplayName, "You have unsaved changes, would you like to save them before closing this character?")) {
                SaveAggregater(csi);
            }
        }

        // handles the call to save the character appropriately for the context
        private void SaveAggregater(CharSheetInformation csi) {
            // is the original window equipped WITHOUT a builder-side sheet?
            App app = Application.Current as App;
            // When the running application is App, this window always saves through the file
            // dialog. Otherwise the sheet's stored_save delegate is used if set, with the file
            // dialog as the fallback.
            if (app != null) {
                //this window cannot save through the character builder
                this.SaveDialog(csi.m_display);
            } else {
                if (csi != null && csi.m_sheet.stored_save != null) {
                    csi.m_sheet.stored_save();
                } else {
                    this.SaveDialog(csi.m_display);
                }
            }
        }   // end save agreggator

        /// <summary>
        /// Returns 0 for any text int.Parse rejects: "abc", an empty string or a value beyond the
        /// int range. ZoomLevel_Click's 10 to 500 check then ignores that 0.
        /// </summary>
        public int ToInt(string p) {
            try {
                return int.Parse(p);
            } catch { return 0; }
        }
        #endregion

        #region FilesAndCharacterSheets
        /// <summary>
        /// A cancelled dialog does nothing. After a chosen file, the busy cursor shows during the
        /// load and is reset before any error message appears.
        /// </summary>
        private void LoadDialog(bool newWindow) {
            OpenFileDialog op = new OpenFileDialog();
            op.Filter = file_filter;
            op.FilterIndex = 1;
            op.RestoreDirectory = true;
            op.Title = "Load Character File";

            String errorMessages = "";
            if (op.ShowDialog() == true) {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.AppStarting;
                errorMessages = LoadNewCharSheet(op.FileName, newWindow);
                System.Windows.Input.Mouse.OverrideCursor = null;
                if (errorMessages != "") {
                    MessageBox.Show(errorMessages, "Error loading character");
                }
            }
        }

        /// <summary>
        /// Suggests a file name from the workspace "name" text. The dialog is shown, and if that
        /// throws it is retried once with the name cleared; a second failure shows the exception
        /// text and returns.
        /// </summary>
        public void SaveDialog(CharacterSheetDisplay csd) {
            D20Workspace cw = csd.Workspace;
            string charName = cw.GetTextString("name");

            // application exceptions can be thrown when you first open this dialogue
            // this usually means you need to open it a second time
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.Filter = file_filter;
            dialog.FilterIndex = 1;
            dialog.RestoreDirectory = true;
            // For a character named Aria, the suggested file name is "Aria.dnd4e".
            dialog.FileName = charName + file_ext;
            System.Windows.Forms.DialogResult results;
            try {
                results = dialog.ShowDialog();
            } catch {
                dialog.FileName = string.Empty;
                try {
                    results = dialog.ShowDialog();
                } catch (System.Exception exc) {
                    this.ShowNotify("Application Exception Error", exc.ToString());
                    return;
                }
            }
            // Saves only on OK with a non-empty name. The file name part of the path is sanitized
            // first.
            if (results == System.Windows.Forms.DialogResult.OK && dialog.FileName != "") {
                string saveFileName = GetSafeFileName(dialog.FileName);
                // A failed save reports an error and returns before MakeClean, so the sheet stays
                // dirty and the close prompts can offer saving again.
                if (cw.Save(saveFileName) == false) {
                    this.ShowNotify("Character Save Failure", "An unknown error occurred while attempting to save your character. We apologize for any inconvenience.");
                    return;
                }
                csd.MakeClean();
            }
        }

        /// <summary>
        /// Splits on backslashes and changes only the last segment: each character that is not a
        /// letter, digit, space, hyphen or dot becomes an underscore. For example, "C:\Chars\Old
        /// Hero's #2.dnd4e" becomes "C:\Chars\Old Hero_s _2.dnd4e"; the folders are left as they
        /// are. Any exception returns the input unchanged.
        /// </summary>
        public string GetSafeFileName(string str) {
            try {
                string[] splitStr = str.Split(new char[] { '\\' });
                splitStr[splitStr.Length - 1] = Regex.Replace(splitStr[splitStr.Length - 1], @"[^a-z0-9 \-\.]", "_", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                return string.Join("\\", splitStr);
            } catch {
                return str;
            }
        }

        /// <summary>
        /// Finds the record by comparing display references in a linear scan. Returns null when no
        /// record holds that display, including for null input.
        /// </summary>
        public CharSheetInformation GetSheetInfoByDisplay(CharacterSheetDisplay csd) {
            foreach (CharSheetInformation csi in _loadedCharacterSheets) {
                if (csi.m_display == csd)
                    return csi;
            }
            return null;    //if we get here something's wrong
        }

        /// <summary>
        /// Returns null when there is no current display or it has no record.
        /// </summary>
        public CharSheetInformation GetCurrentSheetInfo() {
            return GetSheetInfoByDisplay(this.CurrentDisplay);
        }
        #endregion

        #region ViewDependentStuff
        public void ShowNotify(string caption, string message) {
            MessageBox.Show(message, caption);
        }

        /// <summary>
        /// Returns true only when the user presses OK; Cancel or closing the box gives false.
        /// </summary>
        public bool ShowQuery(string caption, string message) {
            return MessageBox.Show(message, caption, MessageBoxButton.OKCancel) == MessageBoxResult.OK;
        }

        /// <summary>
        /// Setting SizeToContent to Width makes the window width follow its content, while the
        /// height stays under the user's control.
        /// </summary>
        public void SetWindowSizeBasedOnDisplay() {
            if (this.WindowState != WindowState.Maximized && _isSourceInitialized)
                this.SizeToContent = SizeToContent.Width;
        }
        #endregion

        #region Events
        /// <summary>
        /// Creates a blank character and shows it in a normal display in this window; the isBlank
        /// display flag is left false here.
        /// </summary>
        private void New_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            CharacterSheet newSheet = new CharacterSheet();
            newSheet.CreateBlankCharacter();
            this.AddNewCharSheet(newSheet, false, false, false);
            ClearClicks();
        }
        /// <summary>
        /// Same as New, but the sheet opens its own window and is not tracked by this one.
        /// </summary>
        private void HandleNewInNew_Click(object sender, RoutedEventArgs e) {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            CharacterSheet newSheet = new CharacterSheet();
            newSheet.CreateBlankCharacter();
            this.AddNewCharSheet(newSheet, true, false, false);
            System.Windows.Input.Mouse.OverrideCursor = null;
            ClearClicks();
        }
        /// <summary>
        /// Shows the new character in a display created with isBlank set.
        /// </summary>
        private void HandleNewBlank_Click(object sender, RoutedEventArgs e) {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            CharacterSheet newSheet = new CharacterSheet();
            newSheet.CreateBlankCharacter();
            this.AddNewCharSheet(newSheet, false, false, true);
            System.Windows.Input.Mouse.OverrideCursor = null;
            ClearClicks();
        }

        private void Open_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.LoadDialog(false);
            ClearClicks();
        }
        private void HandleOpenInNew_Click(object sender, RoutedEventArgs e) {
            this.LoadDialog(true);
            ClearClicks();
        }

        /// <summary>
        /// Saves the current sheet through the same routing as the close prompts.
        /// </summary>
        private void HandleSave_Click(object sender, RoutedEventArgs e) {
            this.SaveAggregater(this.GetCurrentSheetInfo());
        }

        /// <summary>
        /// Prompts only for a dirty sheet that is not builder-linked, and the sheet closes whatever
        /// the answer.
        /// </summary>
        private void HandleClose_Click(object sender, RoutedEventArgs e) {
            CharSheetInformation csi = this.GetCurrentSheetInfo();
            if (csi.m_display.IsDirty && csi.isFromBuilder == false) {
                PromptForSave(csi);
            }
            this.CharacterSheetClosed(this.CurrentDisplay);
            ClearClicks();
        }
        /// <summary>
        /// Prompts once per dirty sheet that is not builder-linked, in load order, and cannot stop
        /// the window from closing.
        /// </summary>
        private void TaintCheckAll() {
            foreach (CharSheetInformation csi in _loadedCharacterSheets) {
                if (csi.m_display.IsDirty && csi.isFromBuilder == false) {
                    this.PromptForSave(csi);
                }
            }
        }
        private void HandleExit_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
        #endregion

        #region WindowEvents
        /// <summary>
        /// Prompts for unsaved sheets, records the placement and saves the settings. It never sets
        /// e.Cancel, so the window always closes.
        /// </summary>
        private void CharTrackerWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            this.TaintCheckAll();
            this.PersistPosition();
            Properties.Settings.Default.Save();
        }
        /// <summary>
        /// Reads this window's placement into the settings; CharTrackerWindow_Closing saves the
        /// settings right after.
        /// </summary>
        private void PersistPosition() {
            WINDOWPLACEMENT lastPlacement = new WINDOWPLACEMENT();
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            GetWindowPlacement(hwnd, out lastPlacement);
            Properties.Settings.Default.WindowPlacement = lastPlacement;
        }
        #endregion

        #region Print
        /// <summary>
        /// Prints only the displayed page layouts. The dialog's page numbers count displayed pages
        /// only: with five layouts of which three are displayed, the range runs from 1 to 3.
        /// </summary>
        private void Print_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            List<PageLayout> printPages = CurrentDisplay.PageLayouts.Where(pl => pl.IsDisplayed).ToList();
            PrintDialog printDlg = new PrintDialog();
            printDlg.MinPage = 1;
            printDlg.MaxPage = (uint)printPages.Count;
            printDlg.UserPageRangeEnabled = true;
            if (printDlg.ShowDialog() == true) {
                // Missing printer, capabilities or imageable area all end with the same message,
                // before the zoom or any page is changed.
                if (printDlg.PrintQueue == null || printDlg.PrintQueue.IsNotAvailable) {
                    ShowCannotPrintMessage();
                    return;
                }
                // The ticket stays portrait; landscape layouts are rotated onto portrait paper
                // further on.
                printDlg.PrintTicket.PageOrientation = PageOrientation.Portrait;
                PrintCapabilities capabilities = printDlg.PrintQueue.GetPrintCapabilities();
                if (capabilities == null) {
                    ShowCannotPrintMessage();
                    return;
                }
                PageImageableArea area = capabilities.PageImageableArea;
                if (area == null) {
                    ShowCannotPrintMessage();
                    return;
                }
                // Each page area is the printable extent, offset by the printable origin. The same
                // origin values are used as the margins on both opposite sides, so an origin of 48
                // by 48 gives a margin of 48 on every edge.
                double titleSpace = area.ExtentHeight;
                double pageHeight = titleSpace;
                double pageWidth = area.ExtentWidth;
                FixedDocument document = new FixedDocument();
                Thickness pageMargins = new Thickness(area.OriginWidth, area.OriginHeight, area.OriginWidth, area.OriginHeight);
                // this next bit is fudging, but we want to ensure that the page widths will be right
                int origZL = CurrentDisplay.GetZoomLevel();
                // The display is printed at 100% zoom so the page widths match the paper, and the
                // original zoom is put back after printing.
                if (origZL != 100)
                    CurrentDisplay.SetZoomLevel(100);
                // Counts every displayed page, skipped or not, so a range of 2 to 3 prints the
                // second and third displayed pages.
                int actualPageNum = 0;
                foreach (PageLayout pl in printPages) {
                    actualPageNum++;
                    // skip it if we don't want to print this page
                    if (printDlg.PageRangeSelection != PageRangeSelection.AllPages) {
                        // we don't want to print this page
                        if (actualPageNum < printDlg.PageRange.PageFrom) continue;
                        if (actualPageNum > printDlg.PageRange.PageTo) continue;
                    }
                    // Pixel snapping is off while the grid is rendered for print, and is set back
                    // to true on every layout afterwards.
                    pl.PrintWrapperGrid.SnapsToDevicePixels = false;
                    if (CharacterSheet.LayoutStyle.Landscape == pl.LayoutStyle) {
                        // Rotates by -90 degrees about the centre of a square whose side is the
                        // larger dimension. For example, a grid of 1100 by 850 turns about the
                        // point (550, 550).
                        double dim = pl.PrintWrapperGrid.ActualHeight > pl.PrintWrapperGrid.ActualWidth ? pl.PrintWrapperGrid.ActualHeight : pl.PrintWrapperGrid.ActualWidth;
                        pl.PrintWrapperGrid.LayoutTransform = new RotateTransform(-90, dim / 2, dim / 2);
                    }
                    PageContent pageContent = new PageContent();
                    FixedPage fixedPage = new FixedPage();
                    Border pageArea = new Border();
                    pageArea.Margin = pageMargins;
                    pageArea.Width = pageWidth;
                    pageArea.Height = pageHeight;
                    // A VisualBrush paints the live grid into the page-sized border. The grid and
                    // the page are measured and arranged at the page size so the brush has a
                    // laid-out visual to draw.
                    pageArea.Background = new VisualBrush(pl.PrintWrapperGrid);
                    pageArea.BorderThickness = new Thickness(0);
                    fixedPage.Children.Add(pageArea);
                    Size s = new Size(pageWidth, pageHeight);
                    pl.PrintWrapperGrid.Measure(s);
                    pl.PrintWrapperGrid.Arrange(new Rect(pl.PrintWrapperGrid.DesiredSize));
                    fixedPage.Measure(s);
                    fixedPage.Arrange(new Rect(fixedPage.DesiredSize));
                    ((System.Windows.Markup.IAddChild)pageContent).AddChild(fixedPage);
                    document.Pages.Add(pageContent);
                }
                // A print failure shows the message, and the rotation and zoom are still restored
                // afterwards.
                try {
                    printDlg.PrintDocument(document.DocumentPaginator, "D&D 4E Character Sheet");
                } catch {
                    ShowCannotPrintMessage();
                }
                // rotate the character sheet pages back
                foreach (PageLayout pl in CurrentDisplay.PageLayouts) {
                    // Clears the rotation on every layout of the display, including ones that were
                    // not printed.
                    if (CharacterSheet.LayoutStyle.Landscape == pl.LayoutStyle) {
                        pl.PrintWrapperGrid.LayoutTransform = null;
                    }
                    pl.PrintWrapperGrid.SnapsToDevicePixels = true;
                }
                // more messing with zoom stuff
                if (origZL != 100)
                    CurrentDisplay.SetZoomLevel(origZL);
            }
            // Also runs when the print dialog is cancelled.
            ClearClicks();
        }

        /// <summary>
        /// Also resets the power card click run, like the other menu actions.
        /// </summary>
        private void ShowCannotPrintMessage() {
            MessageBox.Show("Your character sheet could not be printed. This may be because you do not have a default printer or\nvalid printer configuration, or because your printer could not be reached.", "Failed to Print");
            ClearClicks();
        }
        #endregion

        #region LayoutMenu
        /// <summary>
        /// Reads the whole chosen file and applies it to the current display. An empty file is
        /// ignored, and only a layout that was applied becomes the remembered path.
        /// </summary>
        private void LayoutLoad_Click(object sender, RoutedEventArgs e) {
            OpenFileDialog op = new OpenFileDialog();
            op.Filter = "D20/D&D4E Character Sheet Layouts (*.csl)|*.csl|All files (*.*)|*.*";
            op.FilterIndex = 1;
            op.RestoreDirectory = true;
            op.Title = "Load Layout File";
            if (op.ShowDialog() == true) {
                if (String.IsNullOrEmpty(op.FileName)) {
                    MessageBox.Show("No layout file selected", "Error loading layout");
                } else {
                    StreamReader reader = new StreamReader(op.FileName);
                    string layoutContent = reader.ReadToEnd();
                    reader.Close();
                    if (!String.IsNullOrEmpty(layoutContent)) {
                        this.CurrentDisplay.DeserializeLayout(layoutContent);
                        // save it so we can save to it later w/o asking
                        this._currentLayoutFile = op.FileName;
                    }
                }
            }
            ClearClicks();
        }

        /// <summary>
        /// Suggests the last loaded layout path and writes the current display's serialized layout
        /// to the chosen file. Saving does not change the remembered path.
        /// </summary>
        private void LayoutSave_Click(object sender, RoutedEventArgs e) {
            SaveFileDialog sa = new SaveFileDialog();
            sa.AddExtension = true;
            sa.DefaultExt = "*.csl";
            if (!String.IsNullOrEmpty(_currentLayoutFile)) {
                sa.FileName = _currentLayoutFile;
            }
            sa.Filter = "D20/D&D4E Character Sheet Layouts (*.csl)|*.csl|All files (*.*)|*.*";
            sa.FilterIndex = 1;
            sa.Title = "Save Current Layout";
            if (sa.ShowDialog() == true) {
                if (String.IsNullOrEmpty(sa.FileName)) {
                    MessageBox.Show("No layout file selected for saving", "Error saving layout");
                } else {
                    StreamWriter writer = new StreamWriter(sa.FileName);
                    writer.Write(this.CurrentDisplay.SerializeLayout());
                    writer.Close();
                }
            }
            ClearClicks();
        }

        /// <summary>
        /// Stores the current layout as the default and saves the settings at once.
        /// OverrideLayout_Click applies it when override is turned on.
        /// </summary>
        private void SetDefaultLayout_Click(object sender, RoutedEventArgs e) {
            Properties.Settings.Default.DefaultLayout = this.CurrentDisplay.SerializeLayout();
            Properties.Settings.Default.Save();
            ClearClicks();
        }
        /// <summary>
        /// Sets the default to String.Empty, which is the value OverrideLayout_Click checks before
        /// applying a layout.
        /// </summary>
        private void ClearDefaultLayout_Click(object sender, RoutedEventArgs e) {
            Properties.Settings.Default.DefaultLayout = String.Empty;
            Properties.Settings.Default.Save();
            ClearClicks();
        }

        /// <summary>
        /// The layout style comes from whether the header contains "Portrait" or "Landscape"; any
        /// other header does nothing.
        /// </summary>
        private void HandleResetLayout_Click(object sender, RoutedEventArgs e) {
            MenuItem o = sender as MenuItem;
            if (o == null) return;
            if (o.Header.ToString().Contains("Portrait")) {
                CurrentDisplay.ResetLayout(CharacterSheet.LayoutStyle.Portrait);
            } else if (o.Header.ToString().Contains("Landscape")) {
                CurrentDisplay.ResetLayout(CharacterSheet.LayoutStyle.Landscape);
            }
            ClearClicks();
        }

        /// <summary>
        /// Adds a custom page whose style matches the header word, passing true as the third
        /// argument; other headers add nothing.
        /// </summary>
        private void AddPage_Click(object sender, RoutedEventArgs e) {
            MenuItem o = sender as MenuItem;
            if (o == null) return;
            if (o.Header.ToString().Contains("Portrait")) {
                CurrentDisplay.AddPage(CharacterSheet.PageStyle.CustomPortrait, CharacterSheet.LayoutStyle.Portrait, true);
            } else if (o.Header.ToString().Contains("Landscape")) {
                CurrentDisplay.AddPage(CharacterSheet.PageStyle.CustomLandscape, CharacterSheet.LayoutStyle.Landscape, true);
            }
            ClearClicks();
        }

        private void RemovePages_Click(object sender, RoutedEventArgs e) {
            CurrentDisplay.RemoveEmptyPages();
            ClearClicks();
        }

        /// <summary>
        /// Flips the header text only when ToggleButtonVisibility returns true: a header starting
        /// with "Hide" becomes "Show Panel Buttons", and any other becomes "Hide Panel Buttons".
        /// </summary>
        private void HandleHidePanelButtons_Click(object sender, RoutedEventArgs e) {
            MenuItem mnu = sender as MenuItem;
            if (mnu == null) return;
            bool retval = CurrentDisplay.ToggleButtonVisibility();
            if (retval) {
                mnu.Header = mnu.Header.ToString().IndexOf("Hide") == 0 ? "Show Panel Buttons" : "Hide Panel Buttons";
            }
            ClearClicks();
        }
        /// <summary>
        /// The check mark is the inverse of the locked flag, matching ChangeView, so a checked item
        /// means the panels are unlocked.
        /// </summary>
        private void HandleLockPanels_Click(object sender, RoutedEventArgs e) {
            CurrentDisplay.MobilePanelsLocked = !CurrentDisplay.MobilePanelsLocked;
            MenuLockPanels.IsChecked = !CurrentDisplay.MobilePanelsLocked;
            ClearClicks();
        }

        private void About_Click(object sender, RoutedEventArgs e) {
            ClearClicks();
        }

        /// <summary>
        /// Maps the exact header text to a panel type. A header that matches no case adds nothing
        /// but still resets the click run.
        /// </summary>
        private void AddPanel_Click(object sender, RoutedEventArgs e) {
            MenuItem mnu = sender as MenuItem;
            if (mnu == null) { return; }
            switch (mnu.Header.ToString()) {
                case "Initiative": CurrentDisplay.AddNewPanel(PanelTypes.INITIATIVE); break;
                case "Ability Scores": CurrentDisplay.AddNewPanel(PanelTypes.ABILITY_SCORES); break;
                case "Hit Points": CurrentDisplay.AddNewPanel(PanelTypes.HIT_POINTS); break;
                case "Skills": CurrentDisplay.AddNewPanel(PanelTypes.SKILLS); break;
                case "Defenses": CurrentDisplay.AddNewPanel(PanelTypes.DEFENSES); break;
                case "Race Features": CurrentDisplay.AddNewPanel(PanelTypes.RACE_FEATURES); break;
                case "Class/Path/Destiny Features": CurrentDisplay.AddNewPanel(PanelTypes.CLASS_FEATURES); break;
                case "Languages": CurrentDisplay.AddNewPanel(PanelTypes.LANGUAGES); break;
                case "Movement": CurrentDisplay.AddNewPanel(PanelTypes.MOVEMENT); break;
                case "Attack Workspace": CurrentDisplay.AddNewPanel(PanelTypes.ATTACK_WORKSPACE); break;
                case "Damage Workspace": CurrentDisplay.AddNewPanel(PanelTypes.DAMAGE_WORKSPACE); break;
                case "Basic Attacks": CurrentDisplay.AddNewPanel(PanelTypes.BASIC_ATTACKS); break;
                case "Feats": CurrentDisplay.AddNewPanel(PanelTypes.FEATS); break;
                case "Powers": CurrentDisplay.AddNewPanel(PanelTypes.POWERS_PANEL); break;
                case "Magic Items": CurrentDisplay.AddNewPanel(PanelTypes.MAGIC_ITEMS_PANEL); break;
                case "Other Equipment": CurrentDisplay.AddNewPanel(PanelTypes.OTHER_EQUIPMENT); break;
                case "Coins and Wealth": CurrentDisplay.AddNewPanel(PanelTypes.COINS_AND_WEALTH); break;
                case "Character Portrait": CurrentDisplay.AddNewPanel(PanelTypes.PORTRAIT); break;
                case "Companion": CurrentDisplay.AddNewPanel(PanelTypes.COMPANION); break;
                case "Familiar": CurrentDisplay.AddNewPanel(PanelTypes.FAMILIAR); break;
                default: break;
            }
            ClearClicks();
        }
        #endregion

        #region ZoomMenu
        /// <summary>
        /// Ignores any sender whose exact type is not MenuItem. It parses the first number in the
        /// header and accepts only 10 to 500, so a failed parse of 0 is dropped. It applies the
        /// zoom, unchecks every zoom item, then checks the clicked one.
        /// </summary>
        private void ZoomLevel_Click(object sender, RoutedEventArgs e) {
            if (sender.GetType() != typeof(System.Windows.Controls.MenuItem))
                return;

            MenuItem mnu = sender as MenuItem;
            Match m = Regex.Match(mnu.Header.ToString(), @"(\d+)");
            int zl = ToInt(m.Captures[0].Value);

            if (zl < 10 || zl > 500)
                return;

            CurrentDisplay.SetZoomLevel(zl);
            foreach (MenuItem iter in MenuHeaderZoom.Items) {
                iter.IsChecked = false;
            }
            mnu.IsChecked = true;
            ClearClicks();
        }
        #endregion

        #region WindowMenu
        /// <summary>
        /// The flow direction comes from the header word, and the two flow items are kept mutually
        /// exclusive.
        /// </summary>
        private void HandlePageFlow_Click(object sender, RoutedEventArgs e) {
            MenuItem o = sender as MenuItem;
            if (o == null) return;
            if (o.Header.ToString().Contains("Horizontal") ) {
                CurrentDisplay.ChangeOrientation(CharacterSheet.OrientationStyle.Horizontal);
                this.MenuHorPageFlow.IsChecked = true;
                this.MenuVerPageFlow.IsChecked = false;
            } else if (o.Header.ToString().Contains("Vertical") ) {
                CurrentDisplay.ChangeOrientation(CharacterSheet.OrientationStyle.Vertical);
                this.MenuHorPageFlow.IsChecked = false;
                this.MenuVerPageFlow.IsChecked = true;
            }
            ClearClicks();
        }

        /// <summary>
        /// Every click adds to the run, whether it turns the pages on or off. Once the count is
        /// above 5 and the pages are shown, ShowEasterEggCard runs, the cards are rebuilt and the
        /// run resets. Starting with pages off, click 6 turns them off and does nothing, and click
        /// 7 turns them on and triggers it.
        /// </summary>
        private void HandleShowPowerCardPages_Click(object sender, RoutedEventArgs e) {
            CurrentDisplay.TogglePowerCardPages();
            MenuShowPowerCards.IsChecked = CurrentDisplay.ShowPowerCardPages;
            _eeClickCount++;
            if (CurrentDisplay.ShowPowerCardPages && _eeClickCount > 5) {
                CurrentDisplay.ShowEasterEggCard();
                CurrentDisplay.UpdatePowerCardPages();
                ClearClicks();
            }
        }
        /// <summary>
        /// Rereads the display's layout after the toggle so exactly one layout item matches it.
        /// </summary>
        private void PowerCardLayout_Click(object sender, RoutedEventArgs e) {
            CurrentDisplay.TogglePowerCardLayout();
            this.MenuPowerCardLayoutPortrait.IsChecked = CharacterSheet.LayoutStyle.Portrait == CurrentDisplay.NewPowerLayoutAffinity;
            this.MenuPowerCardLayoutLandscape.IsChecked = CharacterSheet.LayoutStyle.Landscape == CurrentDisplay.NewPowerLayoutAffinity;
            ClearClicks();
        }

        /// <summary>
        /// Like each toggle handler below, this one flips a display option and then copies the
        /// display's resulting value into the check mark. The menu follows the display's state and
        /// not just the click.
        /// </summary>
        private void HandleShowOptionalCards_Click(object sender, RoutedEventArgs e) {
            CurrentDisplay.ToggleOptionalCards();
            MenuShowOptionalCards.IsChecked = CurrentDisplay.ShowOptionalCards;
            ClearClicks();
        }
        private void HandleShowBasicAttackCards_Click(object sender, RoutedEventArgs e) {
            CurrentDisplay.ToggleBasicAttackPowerCards();
            MenuShowBasicAttackCards.IsChecked = CurrentDisplay.ShowBasicAttackPowerCards;
            ClearClicks();
        }
        private void HandleShowNormalItemCards_Click(object sender, RoutedEventArgs e) {
            CurrentDisplay.ToggleNormalItemCards();
            MenuShowNormalItemCards.IsChecked = CurrentDisplay.ShowNormalItemCards;
            ClearClicks();
        }
        private void HandleShowBlankPowerCardPage_Click(object sender, RoutedEventArgs e) {
            CurrentDisplay.ToggleBlankPowerCardPage();
            MenuShowBlankPowerCards.IsChecked = CurrentDisplay.ShowBlankPowerCardPage;
            ClearClicks();
        }
        private void HandleHidePersonalizedData_Click(object sender, RoutedEventArgs e) {
            CurrentDisplay.TogglePowerCardPersonalization();
            MenuShowPersonalizedData.IsChecked = CurrentDisplay.PersonalizedData;
            ClearClicks();
        }
        private void HandleShowAllWeaponsForCards_Click(object sender, RoutedEventArgs e) {
            CurrentDisplay.ToggleAllWeaponsForCards();
            MenuShowAllWeaponsForCards.IsChecked = CurrentDisplay.ShowAllWeaponsForCards;
            ClearClicks();
        }
        private void HandleShowPageNumbers_Click(object sender, RoutedEventArgs e) {
            CurrentDisplay.ToggleShowPageNumbers();
            MenuShowPageNumbers.IsChecked = CurrentDisplay.ShowPageNumbers;
            ClearClicks();
        }
        private void HandleShowJournalPages_Click(object sender, RoutedEventArgs e) {
            CurrentDisplay.ToggleJournalPages();
            MenuShowJournalPages.IsChecked = CurrentDisplay.ShowJournalPages;
            ClearClicks();
        }
        
        /// <summary>
        /// Clears edits and illegal choices from the current workspace. If the ability scores are
        /// not legal, every score is first set to 0.
        /// </summary>
        private void HandleEraseHouserules_Click(object sender, RoutedEventArgs e) {
            D20Workspace ws = CurrentDisplay.Workspace;
            if( ws == null ) return;
            
            if( ! ws.legal_scores() ) {
                for( uint i = 0; i < ws.num_scores(); ++i ) {
                    ws.set_score(i,0);
                }
            }

	        bool finished = true;
            // Repeats passes over all character choices. A user-edit choice is removed, and an
            // illegal one is reset with Choose(-1). Because each action overwrites finished,
            // another pass runs when the last action in a pass was a reset or a Remove that
            // returned true.
            while( finished ) {
                finished = false;
                M_D20Choice choice = null;
                // IterateCharChoices takes the previous choice, starting from null, and returns
                // null after the last one.
                while( (choice = ws.IterateCharChoices(choice,null )) != null ) {
                    if( choice.IsUserEdit() ) {
                        finished = choice.Remove(ws);
                    } else if( !choice.IsLegalChoice() ) {
                        choice.Choose(-1);
                        finished = true;
                    }
                }
            }
	        unsafe {
                // for each level in the character
                for (uint i = 1; null != ws.GetLevel(i); i++) {
                    // delete all user edits at the level
                    while (0 < ws.UserEditCount(ws.GetLevel(i))) {
                        // Always deletes index 0, so the remaining edits at the level shift down
                        // until UserEditCount reaches 0. Levels are visited from 1 until GetLevel
                        // returns null.
                        ws.DeleteUserEdit(ws.GetLevel(i),0);
                    }
                }
	        }
            // A sheet with a stored_update delegate is refreshed through it. Otherwise the
            // workspace is recomputed and the display redrawn here.
            if (GetCurrentSheetInfo().m_sheet.stored_update != null) {
                GetCurrentSheetInfo().m_sheet.stored_update(false, false);
            } else {
                ws.Update();
                CurrentDisplay.Update();
            }
            ClearClicks();
        }
        #endregion

        #region ExtensionsMenu
        /// <summary>
        /// Each rest handler passes the action to the current display and resets the click run.
        /// </summary>
        private void HandleShortRest_Click(object sender, RoutedEventArgs e) {
            CurrentDisplay.ApplyShortRest();
            ClearClicks();
        }
        private void HandleMilestone_Click(object sender, RoutedEventArgs e) {
            CurrentDisplay.ApplyMilestone();
            ClearClicks();
        }
        private void HandleExtendedRest_Click(object sender, RoutedEventArgs e) {
            CurrentDisplay.ApplyExtendedRest();
            ClearClicks();
        }
        #endregion
        private void OverrideLayout_Click(object sender, RoutedEventArgs e) {
            // this turns on and off the behavior of loading a layout that is in
            // the file, but switching that behavior off if you want
            bool foundVal = Properties.Settings.Default.OverrideFileLayout;
            // Inverts the stored flag; the settings are written at window close or by other save
            // calls, not here.
            foundVal = foundVal == true ? false : true;
            Properties.Settings.Default.OverrideFileLayout = foundVal;
            MenuOverrideLayout.IsChecked = foundVal;
            // Turning override on applies the stored default layout to the current display, then
            // updates it and places its pages again. Turning it off leaves the current layout as
            // it is.
            if (foundVal == true && Properties.Settings.Default.DefaultLayout != String.Empty) {
                CurrentDisplay.DeserializeLayout(Properties.Settings.Default.DefaultLayout);
                CurrentDisplay.Update(false);
                CurrentDisplay.PlacePages();
            }
        }

        /// <summary>
        /// The window handle first exists here, so the stored placement is applied here. The length
        /// field is set to the structure size before the call, flags are cleared, and a stored
        /// minimized state becomes normal. Any exception, such as unusable stored settings, is
        /// ignored, and the sizing flag is set either way.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e) {
            base.OnSourceInitialized(e);
            try {
                WINDOWPLACEMENT lastPlacement = Properties.Settings.Default.WindowPlacement;
                lastPlacement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                lastPlacement.flags = 0;
                lastPlacement.showCmd = (lastPlacement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : lastPlacement.showCmd);
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                SetWindowPlacement(hwnd, ref lastPlacement);
            } catch { }
            _isSourceInitialized = true;
        }
    }
}
