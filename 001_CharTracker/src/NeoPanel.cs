/*
 * Builds one collapsible, removable panel for the character sheet display and provides static
 * formatting and rules-lookup helpers for the panels' contents. The constructor reads a
 * colon-separated Key=Value custom string into _custHash, borrows styles from the parent display,
 * and builds a header whose context menu is shared with the content area. _isExpanded is the
 * shared state: the constructor sets it from the "Expanded" entry, the Show/Hide handler toggles
 * it with a height animation, and Serialize writes it back as "Expanded=False". Serialize produces
 * "TYPE" or "TYPE;args", where args use the same colon-separated Key=Value form that
 * ParseCustomString reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using D20RulesEngine;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace CharTracker
{
    /// <summary>
    /// The panel raises PropertyChanged through OnPropertyChanged, and its visible state lives in
    /// m_innerStackPanel's height and the _isExpanded flag, which must change together.
    /// </summary>
    public class NeoPanel : MobilePanel, INotifyPropertyChanged
    {
        // static members

        public static string em = String.Empty;

        /// <summary>
        /// Each landscape variant gets the same display name as its portrait counterpart in
        /// GetPanelName, so only the enum value tells them apart when serialized.
        /// </summary>
        public enum PanelType
        {
            UNKNOWN,
            HEADER,
            HEADER_LANDSCAPE,
            INITIATIVE,
            ABILITY_SCORES,
            HIT_POINTS,
            SKILLS,
            DEFENSES,
            ACTION_POINTS,
            RACE_FEATURES,
            RACE_FEATURES_LANDSCAPE,
            CLASS_FEATURES,
            CLASS_FEATURES_LANDSCAPE,
            LANGUAGES,
            LANGUAGES_LANDSCAPE,
            MOVEMENT,
            SENSES,
            ATTACK_WORKSPACE,
            DAMAGE_WORKSPACE,
            BASIC_ATTACKS,
            FEATS,
            FEATS_LANDSCAPE,
            OTHER_EQUIPMENT,
            OTHER_EQUIPMENT_LANDSCAPE,
            COINS_AND_WEALTH,
            RITUALS,
            RITUALS_LANDSCAPE,
            POWERS_PANEL,
            MAGIC_ITEMS_PANEL,
            NOTES_PERSONALITY,
            NOTES_APPEARANCE,
            NOTES_BACKGROUND,
            NOTES_ALLIES,
            NOTES_SESSION,
            NOTES_SESSION_LANDSCAPE,
            PORTRAIT,
        }
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Constructor
        /// <summary>
        /// Steps run in order: _type first because PanelName depends on it, the custom string
        /// before the "Expanded" lookup, and Resources before any style lookup.
        /// </summary>
        public NeoPanel(PanelType type, PageLayout parent, string custom)
        {
            _type = type;
            this.m_parent = parent;
            _ws = parent.Workspace;
            // parse the custom string

            _customString = custom;
            // This fills _custHash, or leaves it null when custom is null or empty, which the
            // check at the end of the constructor relies on.
            ParseCustomString();

            // pluck the parent GUI's panel resources
            this.Resources = this.m_parent.ParentDisplay.Resources;

            //add the header
            Grid header = new Grid();
            // The style lookups resolve only because Resources was copied from the parent display
            // just above; a missing key yields a null Style through the 'as' cast.
            header.Style = this.Resources["panelHeaderStyle"] as Style;
            // The same menu instance is attached to the header here and to the content area below,
            // so right-clicking either part of a named panel opens identical items.
            header.ContextMenu = m_cm;

            // With StaysOpen false the menu closes when focus leaves it, which fires Closed and
            // restores the panel's opacity.
            m_cm.StaysOpen = false;
            m_cm.Opened += new RoutedEventHandler(HandleContextMenuOpened);
            m_cm.Closed += new RoutedEventHandler(HandleContextMenuClosed);

            // Only types with a display name get a title, a fixed header height and menu items;
            // HEADER, HEADER_LANDSCAPE and UNKNOWN map to null and get none.
            if ((null != PanelName))
            {
                header.Height = 17;

                //add the panel title
                Label t = new Label();
                t.Style = this.Resources["panelHeaderTextStyle"] as Style;
                t.Content = PanelName.ToUpper();
                header.Children.Add(t);

                // Workspace and basic-attack panels add a "Customize" entry to the menu.
                List<PanelType> special = new List<PanelType>() {
                    PanelType.ATTACK_WORKSPACE,
                    PanelType.DAMAGE_WORKSPACE,
                    PanelType.BASIC_ATTACKS
                };

                // Feature and feat panels, in both orientations, add an "Edit Notes" entry to the
                // menu.
                List<PanelType> notes = new List<PanelType>() {
                PanelType.CLASS_FEATURES,
                PanelType.CLASS_FEATURES_LANDSCAPE,
                PanelType.FEATS,
                PanelType.FEATS_LANDSCAPE,
                PanelType.RACE_FEATURES,
                PanelType.RACE_FEATURES_LANDSCAPE
                };

                //add each item and a separator
                MenuItem mHideShow = new MenuItem();
                mHideShow.Header = "Show/Hide";
                // Toggles only the inner stack panel's height, so the header stays visible when
                // collapsed.
                mHideShow.Click += new RoutedEventHandler(HandleCollapseExpandClick);
                m_cm.Items.Add(mHideShow);

                MenuItem mDel = new MenuItem();
                mDel.Header = "Delete";
                // Delete animates the whole panel's height to zero and then removes it from its
                // parent.
                mDel.Click += (object b, RoutedEventArgs e) =>
                {
                    HandleHideClick();
                };
                m_cm.Items.Add(mDel);

                if (special.Contains(_type))
                {
                    MenuItem mSpec = new MenuItem();
                    mSpec.Header = "Customize";
                    m_cm.Items.Add(mSpec);
                }

                if (notes.Contains(_type))
                {
                    MenuItem mEditNotes = new MenuItem();
                    mEditNotes.Header = "Edit Notes";
                    m_cm.Items.Add(mEditNotes);
                }

                MenuItem mCancel = new MenuItem();
                mCancel.Header = "Cancel";
                m_cm.Items.Add(mCancel);

            } // if ( PanelName <> NULL )

            // create the content area, actual contents must be added elsewhere

            m_innerStackPanel = new StackPanel();
            // The ItemsControl starts with no items source and is the first child of
            // m_innerStackPanel, whose children are summed for height when re-expanding.
            ItemsControl content = new ItemsControl();
            content.ItemsSource = null;
            content.Style = this.Resources["panelContent"] as Style;
            m_innerStackPanel.Children.Add(content);
            if (null != PanelName)
            {
                content.ContextMenu = m_cm;
            }

            Header = header;
            Content = m_innerStackPanel;

            // Assign defaults
            Background = Brushes.Transparent;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Top;

            // A saved "Expanded=False" makes the panel start collapsed without animation by fixing
            // the inner height at zero.
            if (null != _custHash)
            {
                var sExpanded = _custHash.Lookup("Expanded");

                // The comparison is exact and case-sensitive, so only "False" collapses; "false",
                // a missing key or any other value leaves the panel expanded.
                if ((null != sExpanded) && ("False" == sExpanded))
                {
                    // Then hide the panel
                    m_innerStackPanel.Height = 0;
                    _isExpanded = false;
                }
            }

        } // NeoPanel()

        #endregion

        // ------------------------------------------------------------------
        #region Private Member variables
        private StackPanel m_innerStackPanel;
        /// <summary>
        /// Changing Type after construction changes PanelName and Serialize output but does not
        /// rebuild the header or menu already created.
        /// </summary>
        private PanelType _type = PanelType.UNKNOWN;
        /// <summary>
        /// Read by Serialize; it must change together with m_innerStackPanel's height so the saved
        /// state matches what is shown.
        /// </summary>
        private bool _isExpanded = true;
        private string _customString = String.Empty;
        private D20Workspace _ws;
        /// <summary>
        /// Null when the custom string was empty; otherwise holds one entry per colon-separated
        /// statement that has zero or one '='.
        /// </summary>
        private HashTable _custHash;
        #endregion

        // ------------------------------------------------------------------
        #region Properties
        public string PanelName { get { return GetPanelName( _type ); } }

        public PanelType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        #endregion

        #region Helpers

        // helper functions to help the game panels along

        static public string StrCommaFormat(
                                    string sVal)
        {
            // Any parse failure, such as null, non-numeric text or a value beyond Int32, falls
            // through to zero, so "abc" formats as "0".
            int iVal = 0;

            try
            {
                // "1" -> "1"
                // "110" -> "110"
                // "1100" -> "1,100"
                // "6553500" -> "6,553,500"
                iVal = Int32.Parse(sVal);
            }
            catch (Exception e)
            {
                // leave it at zero
                iVal = 0;
                sVal = e.Message;
            }

            // The "#,0" pattern groups thousands and prints at least one digit, so 6553500 becomes
            // "6,553,500" and 0 becomes "0".
            return string.Format("{0:#,0}", iVal);
        } // StrCommaFormat()

        static public string StrBonusFormat(
                                int iVal)
        {
            // 3 -> "+3"
            // 0 -> "+0"
            // -1 -> "-1"
            if (iVal <= -1) return iVal.ToString();
            return "+" + iVal.ToString();
        } // StrBonusFormat()

        static public string StrResistFormat(
                                  int statVal,
                                  string charStat,
                                  bool prepComma)
        {
            // charStat is something like "resist:acid",
            //      so we need to extract the "acid"
            int iStart = charStat.IndexOf(':') + 1;

            string sReturn = (prepComma ? ", " : em);
            // Positive values read as resistance and zero or negative as vulnerability, with the
            // sign dropped: statVal -5, charStat "resist:acid" and prepComma true give ",
            // Vulnerable 5 Acid".
            sReturn += (statVal > 0 ? "Resist " : "Vulnerable ") +
                                        Math.Abs(statVal).ToString() + " ";
            // Capitalizes the first character after the colon; with no colon IndexOf returns -1 so
            // iStart is 0 and the whole string is used, and at least one character must follow the
            // colon.
            sReturn += charStat.Substring(iStart, 1).ToUpper() + charStat.Substring(iStart + 1);

            return sReturn;
        } // StrResistFormat()

        /// <summary>
        /// Returns zero for null, non-numeric or out-of-range text instead of throwing, so callers
        /// cannot tell a real 0 from bad input.
        /// </summary>
        static public int ToInt(string p)
        {
            try
            {
                return Int32.Parse(p);
            }
            catch
            {
                return 0;
            }
        }

        static public unsafe string GetFirstOfStockType(D20Type* type, D20Workspace ws)
        {
            CharElement* elem = null;
            // The loop body returns on its first pass, so this yields the name of the first
            // character element of the given type the iterator finds, or null when there is none.
            while ((elem = ws.IterateCharElements(elem, type)) != null)
            {
                return ws.RulesElementName(elem);
            }
            return null;
        }

        unsafe private string GetFirstOfStockType(D20Type* type)
        {
            return GetFirstOfStockType(type, _ws);
        }

        static unsafe private bool IsMagicImplement(D20Workspace ws, RulesElement* elem)
        {
            var sMagicImplType = ws.RulesElementField(elem, RULE.MAGIC_ITEM_TYPE);
            // Matching is exact and case-sensitive against four implement types; a null field or
            // any other value counts as not a magic implement.
            if ((null == sMagicImplType) ||
                (false == ((sMagicImplType == "Orb") ||
                        (sMagicImplType == "Staff") ||
                        (sMagicImplType == "Rod") ||
                        (sMagicImplType == "Wand"))))
            {
                return false;
            }

            return true;
        } // IsMagicImplement()

        static unsafe private bool IsNonMagicImplement(D20Workspace ws, RulesElement* elem)
        {
            // Both conditions must hold: the element must be of the stock gear type and its name
            // must begin with "Arcane Implement".
            if ((ws.RulesElement_type(elem) != ws.StockTypeGear()) ||
                (!ws.RulesElementName(elem).StartsWith("Arcane Implement")))
            {
                return false;
            }

            return true;
        } // IsNonMagicImplement()

        static string AbbrAbilScoreName(string score)
        {
            switch (score)
            {
                case "Strength": return "Str";
                case "Constitution": return "Con";
                case "Dexterity": return "Dex";
                case "Intelligence": return "Int";
                case "Wisdom": return "Wis";
                case "Charisma": return "Cha";
            }
            // Names that are not one of the six full ability names pass through unchanged, so
            // "Str" stays "Str".
            return score;
        }


        private HashTable ParseCustomString()
        {
            if (String.IsNullOrEmpty(_customString)) return null;

            // In- and output example:
            //  in: "Expanded=False:Weapon1=asdf:Weapon2=sdf"
            //  out: HashTable{ "Expanded"="False",
            //      "Weapon1"="asdf", "Weapon2"="sdf" }
            //
            // Break it into a list of "Key[=Value]" statements:
            //  {"Expanded=False", "Weapon1=asdf", "Weapon2=sdf" }
            // Then split them into a hash table

            _custHash = new HashTable();

            // Example: "Expanded=False::A" splits into "Expanded=False", "" and "A"; the empty
            // segment adds an empty key with an empty value.
            String[] statements = _customString.Split(':');

            foreach (String rawstr in statements)
            {
                // A statement with two or more '=' signs, such as "a=b=c", splits into three or
                // more parts and matches neither branch, so it is dropped.
                string[] pair = rawstr.Split('=');

                if (pair.Length == 2)
                {
                    _custHash.Add(pair[0], pair[1]);
                }

                if (pair.Length == 1)
                {
                    _custHash.Add(pair[0], em);
                }
            }

            return _custHash;
        } // ParseCustomString()

        #endregion
               
        // ------------------------------------------------------
        // new character web client panels
        static public string GetPanelName(PanelType type)
        {
            // Panel types without a case, such as UNKNOWN, fall through to the null return below.
            switch (type)
            {
                // panels designated as NULL get no context menu items
                case PanelType.HEADER: return null;
                case PanelType.HEADER_LANDSCAPE: return null;
                case PanelType.INITIATIVE: return "Initiative";
                case PanelType.ABILITY_SCORES: return "Ability Scores";
                case PanelType.HIT_POINTS: return "Hit Points";
                case PanelType.SKILLS: return "Skills";
                case PanelType.DEFENSES: return "Defenses";
                case PanelType.ACTION_POINTS: return "Action Points";
                case PanelType.RACE_FEATURES: return "Race Features";
                case PanelType.RACE_FEATURES_LANDSCAPE: return "Race Features";
                case PanelType.CLASS_FEATURES: return "Class / Path / Destiny Features";
                case PanelType.CLASS_FEATURES_LANDSCAPE: return "Class / Path / Destiny Features";
                case PanelType.LANGUAGES: return "Languages Known";
                case PanelType.LANGUAGES_LANDSCAPE: return "Languages Known";
                case PanelType.MOVEMENT: return "Movement";
                case PanelType.SENSES: return "Senses";
                case PanelType.ATTACK_WORKSPACE: return "Attack Workspace";
                case PanelType.DAMAGE_WORKSPACE: return "Damage Workspace";
                case PanelType.BASIC_ATTACKS: return "Basic Attacks";
                case PanelType.FEATS: return "Feats";
                case PanelType.FEATS_LANDSCAPE: return "Feats";
                case PanelType.OTHER_EQUIPMENT: return "Other Equipment";
                case PanelType.OTHER_EQUIPMENT_LANDSCAPE: return "Other Equipment";
                case PanelType.COINS_AND_WEALTH: return "Coins and Other Wealth";
                case PanelType.RITUALS: return "Rituals";
                case PanelType.RITUALS_LANDSCAPE: return "Rituals";
                case PanelType.POWERS_PANEL: return "POWER INDEX";
                case PanelType.MAGIC_ITEMS_PANEL: return "MAGIC ITEM INDEX";
                case PanelType.PORTRAIT: return "Character Portrait";
                case PanelType.NOTES_PERSONALITY: return "Personality Traits";
                case PanelType.NOTES_APPEARANCE: return "Mannerisms and Appearance";
                case PanelType.NOTES_BACKGROUND: return "Character Background";
                case PanelType.NOTES_ALLIES: return "Companions And Allies";
                case PanelType.NOTES_SESSION: return "Session and Campaign Notes";
                case PanelType.NOTES_SESSION_LANDSCAPE: return "Session and Campaign Notes";
            }

            return null;
        } // GetPanelName()

        // ------------------------------------------------------

        // called to animate the expansion of a panel
        public void ExpandPanelFromNothing()
        {
            // Forcing layout first gives ActualHeight the panel's full size, which is the
            // animation's end value.
            this.UpdateLayout();
            DoubleAnimation anim = new DoubleAnimation(0, this.ActualHeight,
                                    TimeSpan.FromMilliseconds(400));
            // Stop removes the animation's hold when it ends, so Height returns to its local value
            // and normal layout resumes instead of staying pinned.
            anim.FillBehavior = FillBehavior.Stop;
            this.BeginAnimation(FrameworkElement.HeightProperty, anim);
        } // ExpandPanelFromNothing()

        public void HandleHideClick()
        {
            DoubleAnimation anim = new DoubleAnimation(this.ActualHeight, 0,
                                    TimeSpan.FromMilliseconds(400));
            // The parent is removed from only when it is a Panel; otherwise the panel stays in the
            // tree, held at zero height by the finished animation.
            anim.Completed += (object b, EventArgs e) =>
            {
                 var panel = this.Parent as Panel;
                 if (null != panel)
                 {
                     panel.Children.Remove(this);
                 }
            };
            this.BeginAnimation(FrameworkElement.HeightProperty, anim);
        } // HandleHideClick()


        public string Serialize()
        {
            // The enum name is written as-is, e.g. "FEATS", and a collapsed panel becomes
            // "FEATS;Expanded=False".
            string str = Type.ToString();
            string strCharArg = em;

            switch (Type)
            {
                case PanelType.ATTACK_WORKSPACE:
                case PanelType.DAMAGE_WORKSPACE:
                    {
                        WeaponWorkspaceHolder weaponWorkspaceHolder = null;

                        if (null != weaponWorkspaceHolder && weaponWorkspaceHolder.GetSelectedCount() > 0)
                        {
                            strCharArg += weaponWorkspaceHolder.GetSelectedCombos();
                        }
                    }
                    break;
                case PanelType.BASIC_ATTACKS:
                    {
                        BasicAttackHolder basicAtkHolder = null;

                        if (null != basicAtkHolder && (basicAtkHolder.GetSelectedCount() > 0))
                        {
                            strCharArg += basicAtkHolder.GetSelectedWeaponsString();
                        }
                    }
                    break;
                case PanelType.NOTES_PERSONALITY:
                    break;
                case PanelType.NOTES_APPEARANCE:
                    break;
                case PanelType.NOTES_BACKGROUND:
                    break;
                case PanelType.NOTES_ALLIES:
                    break;
                case PanelType.NOTES_SESSION:
                    break;
                case PanelType.NOTES_SESSION_LANDSCAPE:
                    break;
                default:
                    break;
            }

            // serialize the custom settings
            if (!_isExpanded)
            {
                // The colon goes in only when something precedes it, so the argument string never
                // starts with a delimiter.
                if (em != strCharArg)
                {
                    strCharArg += ":"; // delimiter
                }

                strCharArg += "Expanded=False";
            }

            // Expanded panels with no arguments serialize to the bare type name with no ';'.
            if (em != strCharArg)
            {
                str += ";" + strCharArg;
            }

            return str;
        } // Serialize()

        // ----------------------------------------------------------------------
        // Handlers and internal helper functions

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot make the invocation see null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        } // OnPropertyChanged()

        void HandleContextMenuOpened(object sender, RoutedEventArgs e)
        {
            // Dims the panel while its menu is open, and HandleContextMenuClosed restores full
            // opacity.
            Opacity = 0.3;
        }

        void HandleContextMenuClosed(object sender, RoutedEventArgs e)
        {
            Opacity = 1.0;
        }

        void HandleCollapseExpandClick(object sender, RoutedEventArgs e)
        {
            if (_isExpanded)
            {
                _isExpanded = false;

                // The collapse animation keeps its default fill, so the height stays held at zero
                // after 200 ms until another animation replaces it.
                DoubleAnimation anim = new DoubleAnimation(m_innerStackPanel.ActualHeight, 0,
                            TimeSpan.FromMilliseconds(200));
                m_innerStackPanel.BeginAnimation(FrameworkElement.HeightProperty, anim);
                // A 2-unit bottom margin keeps a gap below the header while the content is
                // collapsed.
                m_innerStackPanel.Margin = new Thickness(0, 0, 0, 2);
            }
            else
            {
                _isExpanded = true;
                double target = 0;
                // Each child is measured at the current width with unlimited height, so target is
                // the full natural content height; children 40 and 60 tall give a target of 100.
                foreach (UIElement child in m_innerStackPanel.Children)
                {
                    child.Measure(new Size(m_innerStackPanel.ActualWidth, double.PositiveInfinity));
                    target += child.DesiredSize.Height;
                }
                // The start value is read before Height is reset below, so it is the current
                // (zero) height, whether it comes from the held collapse animation or the
                // constructor's fixed zero.
                DoubleAnimation anim1 = new DoubleAnimation(m_innerStackPanel.Height,
                                                            target,
                                                            TimeSpan.FromMilliseconds(200));
                // After the animation ends, the local Height of NaN set below takes over, so the
                // content auto-sizes instead of staying fixed at the measured target.
                anim1.FillBehavior = FillBehavior.Stop;
                m_innerStackPanel.Height = double.NaN;
                // Starting this animation replaces the held collapse animation on the same
                // property, so the height can grow again.
                m_innerStackPanel.BeginAnimation(FrameworkElement.HeightProperty, anim1);
                m_innerStackPanel.Margin = new Thickness(0);
            }
        } // HandleCollapseExpandClick()

    } // class NeoPanel

} // namespace CharTracker
