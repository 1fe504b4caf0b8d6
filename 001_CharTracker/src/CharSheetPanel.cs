/*
 * Builds one titled, collapsible panel of a character sheet and fills it with rows read from a
 * D20Workspace. The panel keeps an ObservableCollection of SubPanel row objects. Each row carries
 * its own DataTemplate and is shown through an ItemsControl whose template selector hands that
 * template back, so all look comes from XAML resources. The constructor parses a saved custom
 * string and builds the header and context menu; UpdatePanel must run afterwards and dispatches on
 * the panel type to a Create method, which adds rows on its first call and rewrites the same rows
 * on later calls. Serialize writes the type plus the custom settings back in the form
 * ParseCustomString reads. Tracker checkboxes and counters are stored as workspace text strings,
 * and each row's Tag fields hold the key it uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.IO;
using System.Collections.ObjectModel;

using D20RulesEngine;



namespace CharTracker
{
    /// <summary>
    /// A MobilePanel whose header is a grid with the upper-cased title and a context menu, and
    /// whose content is a StackPanel wrapping the ItemsControl bound to the row list.
    /// </summary>
    public class CharSheetPanel
        : MobilePanel, INotifyPropertyChanged
    {

        /// <summary>
        /// Workspace text-string key that CreateCompanionPanel reads for a user-given companion
        /// name; when it is empty the companion element's own name is used instead.
        /// </summary>
        private const string COMPANION_NAME_TS = "_COMPANION_NAME";
        /// <summary>
        /// Workspace text-string key for free appearance text that CreateCompanionPanel appends to
        /// the companion title line when it is present.
        /// </summary>
        private const string COMPANION_APPEARANCE_TS = "_COMPANION_APPEARANCE";

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Computed from the current type on every read. HEADER, HEADER_LANDSCAPE and UNKNOWN give
        /// null, and the constructor uses that null to skip the title label and every context menu
        /// item.
        /// </summary>
        public string PanelName
        {
            get
            {
                return GetPanelName(_type);
            }
        }



        /// <summary>
        /// Panel kinds. Serialize writes a member's name as text, so renaming a member changes what
        /// saved layouts contain. The _LANDSCAPE members share a title with their base member and
        /// differ in the row counts or layout style that UpdatePanel passes.
        /// </summary>
        public enum PanelType
        {
            /// <summary>
            /// Default value. It has no title, so the panel gets no menu, and UpdatePanel's default
            /// branch leaves it without rows.
            /// </summary>
            UNKNOWN                  = 0,
            // column 1
            HEADER                   = 1,
            HEADER_LANDSCAPE         = 2,
            INITIATIVE               = 3,
            ABILITY_SCORES           = 4,
            HIT_POINTS               = 5,
            SKILLS                   = 6,
            DEFENSES                 = 7,
            ACTION_POINTS            = 8,
            RACE_FEATURES            = 9,
            RACE_FEATURES_LANDSCAPE  = 10,
            CLASS_FEATURES           = 11,
            CLASS_FEATURES_LANDSCAPE = 12,
            LANGUAGES                = 13,
            LANGUAGES_LANDSCAPE      = 14,

            // column 2
            MOVEMENT                 = 15,
            SENSES                   = 16,
            ATTACK_WORKSPACE         = 17,
            DAMAGE_WORKSPACE         = 18,
            BASIC_ATTACKS            = 19,
            FEATS                    = 20,
            FEATS_LANDSCAPE          = 21,
            OTHER_EQUIPMENT          = 22,
            OTHER_EQUIPMENT_LANDSCAPE= 23,
            COINS_AND_WEALTH         = 24,
            RITUALS                  = 25,
            RITUALS_LANDSCAPE        = 26,

            // column 3
            POWERS_PANEL             = 27,
            MAGIC_ITEMS_PANEL        = 28,

            // column 4
            NOTES_PERSONALITY        = 29,
            NOTES_APPEARANCE         = 30,
            NOTES_BACKGROUND         = 31,
            NOTES_ALLIES             = 32,
            NOTES_SESSION            = 33,
            NOTES_SESSION_LANDSCAPE  = 34,
            PORTRAIT                 = 35,
            COMPANION                = 36,
        }


        /// <summary>
        /// Body container holding the ItemsControl. Show/Hide and a saved Expanded=False set or
        /// animate this element's Height rather than the panel's, so the header strip stays visible
        /// while the body collapses.
        /// </summary>
        private StackPanel m_innerStackPanel;

        /// <summary>
        /// Chosen in the constructor, which also uses it to pick the header title and the menu
        /// items; later changes do not rebuild those.
        /// </summary>
        private PanelType _type;
        /// <summary>
        /// The setter only stores the value. Rows, the header label and the menu stay as they were
        /// built, although UpdatePanel and Serialize act on the new type from then on.
        /// </summary>
        public PanelType Type
        {
            get { return _type; }
            set { _type = value; }
        }


        /// <summary>
        /// Shared empty string used to blank fields and as the "nothing collected yet" value that
        /// Serialize and the string builders compare against.
        /// </summary>
        public static string em = string.Empty;


        /// <summary>
        /// One bindable row of a panel. It holds a fixed template plus fixed slots for two labels,
        /// eight values, eight checkboxes, eight tags, a background colour and a free object. Each
        /// Create method decides what the slots mean for its template, so a slot such as Value0 may
        /// be a number in one row and a height in another.
        /// </summary>
        public class SubPanel:
            INotifyPropertyChanged
        {

            public event PropertyChangedEventHandler PropertyChanged;


            /// <summary>
            /// Lets one ItemsControl show rows of mixed kinds: each row supplies its own
            /// DataTemplate, and an item that is not a SubPanel gets no template from this
            /// selector.
            /// </summary>
            internal class SubPanelTemplateSelector
                : DataTemplateSelector
            {
                public override DataTemplate SelectTemplate(object item, DependencyObject container)
                {
                    SubPanel sp = item as SubPanel;
                    if (sp == null)
                        return null;

                    return sp.Template;
                }
            }

            /// <summary>
            /// Raises PropertyChanged on every set, even inside a StartClear/EndClear batch.
            /// </summary>
            private Visibility _visibility;
            public Visibility Visibility
            {
                get { return _visibility; }
                set 
                {
                    _visibility = value;
                    OnPropertyChanged("Visibility");
                }
            }

            /// <summary>
            /// Fixed at construction and returned by the template selector, so a row never changes
            /// its look. Code that needs a different look inserts a new row, which
            /// MakePowersSubpanels does.
            /// </summary>
            private DataTemplate _template;
            public DataTemplate Template
            {
                get { return _template; }
            }

            /// <summary>
            /// Resource key the template came from. MakePowersSubpanels compares it to tell whether
            /// a row at a given index belongs to the current power section or to whatever follows
            /// it.
            /// </summary>
            public string TemplateName { get; set; }


            /// <summary>
            /// Label and Value setters raise PropertyChanged only while _updateMode is true.
            /// Between StartClear and EndClear they change silently, and EndClear then announces
            /// all of them at once.
            /// </summary>
            private string _label0;
            public string Label0
            {
                get { return _label0; }
                set 
                { 
                    _label0 = value;
                    if (_updateMode)
                        OnPropertyChanged("Label0");
                }
            }

            private string _label1;
            public string Label1
            {
                get { return _label1; }
                set
                {
                    _label1 = value;
                    if (_updateMode)
                        OnPropertyChanged("Label1");
                }
            }


            private string _value0;
            public string Value0
            {
                get { return _value0; }
                set
                {
                    _value0 = value;
                    if (_updateMode)
                        OnPropertyChanged("Value0");
                }
            }


            private string _value1;
            public string Value1
            {
                get { return _value1; }
                set
                {
                    _value1 = value;
                    if (_updateMode)
                        OnPropertyChanged("Value1");
                }
            }


            private string _value2;
            public string Value2
            {
                get { return _value2; }
                set
                {
                    _value2 = value;
                    if (_updateMode)
                        OnPropertyChanged("Value2");
                }
            }


            private string _value3;
            public string Value3
            {
                get { return _value3; }
                set
                {
                    _value3 = value;
                    if (_updateMode)
                        OnPropertyChanged("Value3");
                }
            }


            private string _value4;
            public string Value4
            {
                get { return _value4; }
                set
                {
                    _value4 = value;
                    if (_updateMode)
                        OnPropertyChanged("Value4");
                }
            }


            private string _value5;
            public string Value5
            {
                get { return _value5; }
                set
                {
                    _value5 = value;
                    if (_updateMode)
                        OnPropertyChanged("Value5");
                }
            }


            private string _value6;
            public string Value6
            {
                get { return _value6; }
                set
                {
                    _value6 = value;
                    if (_updateMode)
                        OnPropertyChanged("Value6");
                }
            }


            private string _value7;
            public string Value7
            {
                get { return _value7; }
                set
                {
                    _value7 = value;
                    if (_updateMode)
                        OnPropertyChanged("Value7");
                }
            }


            /// <summary>
            /// Unlike labels and values, the Check setters, BGColor and UserObj always raise
            /// PropertyChanged. Batching with StartClear does not quiet them, and StartClear does
            /// not reset them either, so a refreshed row keeps its old checks unless they are set
            /// again.
            /// </summary>
            private bool _check0;
            public bool Check0
            {
                get { return _check0; }
                set
                {
                    _check0 = value;
                    OnPropertyChanged("Check0");
                }
            }


            private bool _check1;
            public bool Check1
            {
                get { return _check1; }
                set
                {
                    _check1 = value;
                    OnPropertyChanged("Check1");
                }
            }


            private bool _check2;
            public bool Check2
            {
                get { return _check2; }
                set
                {
                    _check2 = value;
                    OnPropertyChanged("Check2");
                }
            }


            private bool _check3;
            public bool Check3
            {
                get { return _check3; }
                set
                {
                    _check3 = value;
                    OnPropertyChanged("Check3");
                }
            }


            private bool _check4;
            public bool Check4
            {
                get { return _check4; }
                set
                {
                    _check4 = value;
                    OnPropertyChanged("Check4");
                }
            }


            private bool _check5;
            public bool Check5
            {
                get { return _check5; }
                set
                {
                    _check5 = value;
                    OnPropertyChanged("Check5");
                }
            }


            private bool _check6;
            public bool Check6
            {
                get { return _check6; }
                set
                {
                    _check6 = value;
                    OnPropertyChanged("Check6");
                }
            }


            private bool _check7;
            public bool Check7
            {
                get { return _check7; }
                set
                {
                    _check7 = value;
                    OnPropertyChanged("Check7");
                }
            }

            /// <summary>
            /// Plain auto-properties with no change notice. The Create methods store the workspace
            /// key or stat name a row stands for here, such as a usage key beside its checkbox or a
            /// RULE tracker key beside an editable value.
            /// </summary>
            public string Tag0 { get; set; }
            public string Tag1 { get; set; }
            public string Tag2 { get; set; }
            public string Tag3 { get; set; }
            public string Tag4 { get; set; }
            public string Tag5 { get; set; }
            public string Tag6 { get; set; }
            public string Tag7 { get; set; }


            /// <summary>
            /// Colour name as text. CreateSkillsSubPanel alternates LightGray and White through it,
            /// and the constructor starts it as em.
            /// </summary>
            private string _bgcolor;
            public string BGColor
            {
                get { return _bgcolor; }
                set
                {
                    _bgcolor = value;
                    OnPropertyChanged("BGColor");
                }
            }


            /// <summary>
            /// Free object for templates that bind to a richer model, such as HeaderLine1 or
            /// HeaderLine2, a CompanionDataBinder, or the text block a NoteHolder builds.
            /// </summary>
            private Object _userobj;
            public Object UserObj
            {
                get { return _userobj; }
                set
                {
                    _userobj = value;
                    OnPropertyChanged("UserObj");
                }
            }


            // used when initilizing. this eliminates unnecessary calls.
            private bool _updateMode = true;


            /// <summary>
            /// Starts visible, with empty fields and no user object. StartClear turns notification
            /// off to blank the fields, and the constructor switches it back on directly instead of
            /// through EndClear, because no handler can be attached before construction ends. The
            /// object initializer in CreateSubPanel then sets TemplateName and Label0 with
            /// notification already live.
            /// </summary>
            public SubPanel(DataTemplate template)
            {
                _template = template;
                _bgcolor = em;
                _userobj = null;
                _visibility = Visibility.Visible;
                StartClear();
                _updateMode = true;
            }


            /// <summary>
            /// Copies the handler to a local before the null check so that a subscriber removed
            /// between the check and the call cannot cause a null dereference.
            /// </summary>
            protected void OnPropertyChanged(string name)
            {
                PropertyChangedEventHandler handler = PropertyChanged; 
                if(handler != null) 
                { 
                    handler(this, new PropertyChangedEventArgs(name)); 
                } 
            }


            /// <summary>
            /// Begins a batch. It blanks labels, values and tags through the fields without notice
            /// and leaves _updateMode false, so later Label and Value setters stay silent until
            /// EndClear. Checks, BGColor, UserObj and Visibility are not touched. Every caller that
            /// refills a row must finish with EndClear, or the row's labels and values stop
            /// updating on screen.
            /// </summary>
            public void StartClear()
            {
                _updateMode = false;
                _label0 = em;
                _label1 = em;
                _value0 = em;
                _value1 = em;
                _value2 = em;
                _value3 = em;
                _value4 = em;
                _value5 = em;
                _value6 = em;
                _value7 = em;
                Tag0 = Tag1 = Tag2 = Tag3 = Tag4 = Tag5 = Tag6 = Tag7 = em;
            }


            /// <summary>
            /// Announces all ten label and value slots whether or not they changed, then restores
            /// live notification. Tags are not announced because they have no change events.
            /// </summary>
            public void EndClear()
            {
                OnPropertyChanged("Label0");
                OnPropertyChanged("Label1");
                OnPropertyChanged("Value0");
                OnPropertyChanged("Value1");
                OnPropertyChanged("Value2");
                OnPropertyChanged("Value3");
                OnPropertyChanged("Value4");
                OnPropertyChanged("Value5");
                OnPropertyChanged("Value6");
                OnPropertyChanged("Value7");
                _updateMode = true;
            }


            /// <summary>
            /// Index-based read of Value0 to Value7. Any other index, negative ones included,
            /// returns em instead of throwing.
            /// </summary>
            public string GetValue(int idx)
            {
                switch (idx)
                {
                    case 0: return _value0;
                    case 1: return _value1;
                    case 2: return _value2;
                    case 3: return _value3;
                    case 4: return _value4;
                    case 5: return _value5;
                    case 6: return _value6;
                    case 7: return _value7;
                    default: break;
                }
                return em;

            }


            /// <summary>
            /// Index-based write used where a bonus's position in a source list picks the column;
            /// for example MakeDefenseSubpanels writes the k-th listed source to slot k + 3.
            /// Indexes outside 0 to 7 are ignored. It goes through the properties, so it respects
            /// _updateMode.
            /// </summary>
            public void SetValue(int idx, string val)
            {
                switch (idx)
                {
                    case 0: Value0 = val; break;
                    case 1: Value1 = val; break;
                    case 2: Value2 = val; break;
                    case 3: Value3 = val; break;
                    case 4: Value4 = val; break;
                    case 5: Value5 = val; break;
                    case 6: Value6 = val; break;
                    case 7: Value7 = val; break;
                    default: break;
                }

            }

        }


        /// <summary>
        /// this holds the list of data bound objects. Think of it like its a flow document.
        /// all stylying should happen inside of the panel templates within the xaml.
        /// </summary>
        public ObservableCollection<SubPanel> _sp;
        /// <summary>
        /// The constructor binds the ItemsControl to the collection object held at that moment, so
        /// rows must be changed in place. A different collection assigned here later is not the one
        /// the panel displays.
        /// </summary>
        public ObservableCollection<SubPanel> SubPanels
        {
            get { return _sp; }
            set { _sp = value; }
        }

        
        /// <summary>
        /// provides data binding and linkage back to the data
        /// </summary>
        private D20Workspace _ws;

        /// <summary>
        /// panel customizations per instance in an xml hash blob
        /// </summary>
        private HashTable _custHash;

        /// <summary>
        /// Set by the show/hide menu and by a saved "Expanded=False"; Serialize reads it to write "Expanded=False".
        /// </summary>
        private bool _isExpanded = true;


        /// <summary>
        /// initializes a character sheet panel, this constructor should always be followed by the
        /// UpdatePanel method, which populates the PCAF bound object list, this constructor only
        /// handles command buttons. you have been warned.. :)
        /// </summary>
        /// <param name="type">type of the panel in the enum</param>
        /// <param name="parent">parent infrastructure class CharacterSheet</param>
        /// <param name="custom">custom string, when subpanels are duplicated this holds local settings</param>
        public CharSheetPanel(PanelType type,
                              PageLayout parent,
                              string custom)
        {

            _type = type;
            _sp = new ObservableCollection<SubPanel>();
            m_parent = parent;
            _ws = parent.Workspace;
            // The custom string must be stored before ParseCustomString runs, because that method
            // reads _customString and fills _custHash. Both the Expanded check at the end of this
            // constructor and the filters and heights in the Create methods read that hash.
            _customString = custom;

            ParseCustomString();

            // Shares the page display's resource dictionary so the Resources[...] style lookups
            // below resolve. It must be assigned before those lookups, which would otherwise find
            // nothing.
            Resources = m_parent.ParentDisplay.Resources;

            // build header, common to all panels
            // ----------------------------------
            Grid g = new Grid();
            // The as cast yields null for a key that is not a Style, leaving the grid unstyled
            // rather than throwing.
            g.Style = Resources["panelHeaderStyle"] as Style;
            // The same context menu is attached to the header and, further down, to the row list,
            // so a right-click on either part opens it.
            g.ContextMenu = m_cm;

            // create the context menu
            m_cm.StaysOpen = false;
            // Opening the menu dims the whole panel to 0.3 opacity, and closing it restores full
            // opacity.
            m_cm.Opened += HandleContextMenuOpened;
            m_cm.Closed += HandleContextMenuClosed;

            // Untitled panels (HEADER and HEADER_LANDSCAPE) get no label, no fixed header height
            // and no menu items.
            if (PanelName != null)
            {

                // Titled panels get a fixed 17-unit header strip holding the upper-cased title.
                g.Height = 17;

                Label l = new Label();
                l.Style = Resources["panelHeaderTextStyle"] as Style;
                l.Content = PanelName.ToUpper();
                g.Children.Add(l);

                // Only these three types have a selection holder, a weapon workspace or a
                // basic-attack list, that the Customize item can open through the display.
                List<PanelType> customizables = new List<PanelType>() 
                {
                    CharSheetPanel.PanelType.ATTACK_WORKSPACE,
                    CharSheetPanel.PanelType.DAMAGE_WORKSPACE,
                    CharSheetPanel.PanelType.BASIC_ATTACKS
                };

                // These types are backed by a NoteHolder in their Create methods; the Edit Notes
                // item passes this panel to the display's OpenNoteEditor.
                List<PanelType> editnoteable = new List<PanelType>()
                {
                    CharSheetPanel.PanelType.CLASS_FEATURES,
                    CharSheetPanel.PanelType.CLASS_FEATURES_LANDSCAPE,
                    CharSheetPanel.PanelType.FEATS,
                    CharSheetPanel.PanelType.FEATS_LANDSCAPE,
                    CharSheetPanel.PanelType.RACE_FEATURES,
                    CharSheetPanel.PanelType.RACE_FEATURES_LANDSCAPE
                };


                // Menu order is Show/Hide, Delete, Customize when the type is customizable, Edit
                // Notes when it is editnoteable, then Cancel.
                MenuItem mi1 = new MenuItem();
                mi1.Header = "Show/Hide";
                mi1.Click += HandleCollapseExpandClick;
                m_cm.Items.Add(mi1);

                MenuItem mi2 = new MenuItem();
                mi2.Header = "Delete";
                // Delete runs HandleHideClick, which shrinks the panel to nothing, removes it from
                // its parent and saves the layout.
                mi2.Click += ((b, e) =>
                {
                    HandleHideClick();
                });
                m_cm.Items.Add(mi2);

                // The Contains tests compare against the type fixed at construction; changing Type
                // later does not add or remove menu items.
                if (customizables.Contains(_type))
                {
                    MenuItem mi4 = new MenuItem();
                    mi4.Header = "Customize";
                    mi4.Click += HandleCustomizeClick;
                    m_cm.Items.Add(mi4);
                }


                if (editnoteable.Contains(_type))
                {
                    MenuItem mie = new MenuItem();
                    mie.Header = "Edit Notes";
                    mie.Click += HandleEditNoteClick;
                    m_cm.Items.Add(mie);
                }


                // Cancel has no handler. Because StaysOpen is false, clicking it only closes the
                // menu.
                MenuItem mi3 = new MenuItem();
                mi3.Header = "Cancel";
                m_cm.Items.Add(mi3);
            }

            // build the body
            // --------------
            m_innerStackPanel = new StackPanel();

            // init scroll viewer
            ItemsControl ic = new ItemsControl();
            // ItemsSource is the live collection, so the Add, Insert and RemoveAt calls made later
            // by the Create methods appear without any rebinding.
            ic.ItemsSource = _sp;
            // Each row supplies its own template through this selector, so header rows, stat rows
            // and spacers can share one ItemsControl.
            ic.ItemTemplateSelector = new SubPanel.SubPanelTemplateSelector();
            ic.Style = Resources["panelContent"] as Style;
            m_innerStackPanel.Children.Add(ic);
            // Right-clicking inside the body opens the same menu as the header, but only for
            // titled panels.
            if (PanelName != null)
                ic.ContextMenu = m_cm;

            // assign everything to the main: control display canvas
            Header = g;
            Content = m_innerStackPanel;

            Background = Brushes.Transparent;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Top;

            // check for expanded/not expanded state
            if (_custHash != null)
            {
                // Only the exact text "False" collapses the body. Any other value, or no Expanded
                // key, leaves it open. A panel built from an empty custom string has no hash and
                // always starts expanded.
                string val = _custHash.Lookup("Expanded");
                if (val != null && val == "False")
                {
                    // The body is set to zero height directly, without the animation Show/Hide
                    // uses. HandleCollapseExpandClick later clears this height to NaN when
                    // expanding.
                    m_innerStackPanel.Height = 0;
                    _isExpanded = false;
                }
            }

        
        }



        /// <summary>
        /// Formats an integer string with group separators for the current culture; under a comma
        /// culture "12500" becomes "12,500". Text that does not parse, including null and empty, is
        /// displayed as "0".
        /// </summary>
        public static string StrCommaFormat(string sVal)
        {
            Int32 i = 0;
            try
            {
                i = int.Parse(sVal);
            }
            catch (System.Exception e)
            {
                i = 0;
                sVal = e.Message;
            }

            // The "#,0" pattern always prints at least one digit, so zero appears as "0" rather
            // than as an empty string.
            return string.Format("{0:#,0}", i);
        }



        /// <summary>
        /// Signs a bonus for display. Zero and positive values get "+", so 3 gives "+3" and 0 gives
        /// "+0"; negative values keep their own minus sign, so -2 gives "-2".
        /// </summary>
        public static string StrBonusFormat(int iVal)
        {
            if (iVal > -1)
                return "+" + iVal.ToString();
            return iVal.ToString();
        }



        /// <summary>
        /// Builds one resistance phrase from a stat name that carries the damage kind after a
        /// colon. The text after the first colon has its first letter upper-cased, so 5 with
        /// "Resist:fire" gives "Resist 5 Fire" and -3 gives "Vulnerable 3 Fire". Any value of 0 or
        /// below reads as Vulnerable, so callers skip zero. With no colon IndexOf returns -1, the
        /// start becomes 0 and the whole name is used. At least one character must follow the
        /// colon.
        /// </summary>
        public static string StrResistFormat(int statVal, string charStat, bool prepComma)
        {
            // cut off the resist/vulnerable
            int idx = charStat.IndexOf(':') + 1;

            // prep a comma
            string com = prepComma ? ", " : em;

            // set the string
            return com + (statVal > 0 ? "Resist " : "Vulnerable ") +
                   Math.Abs(statVal).ToString() + " " +
                   charStat.Substring(idx, 1).ToUpper() + charStat.Substring(idx + 1);
        }



        /// <summary>
        /// Lenient parse: null, empty or non-numeric text and numbers outside the int range all
        /// give 0, so callers cannot tell a zero from a missing value.
        /// </summary>
        public static int ToInt(string p)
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
        /// Returns the rules-element name of the first character element of the given type, or null
        /// when the character has none. The loop body returns on its first pass, so later elements
        /// are never read. A null starting iterator is how every iteration in this class begins.
        /// </summary>
        public static unsafe string GetFirstOfStockType(D20Type* type, D20Workspace ws)
        {
            CharElement* iter = null;
            while ((iter = ws.IterateCharElements(iter, type)) != null)
            {
                return ws.RulesElementName(iter);
            }
            return null;
        }



        /// <summary>
        /// Instance shorthand that supplies the panel's own workspace.
        /// </summary>
        private unsafe string GetFirstOfStockType(D20Type* type)
        {
            return GetFirstOfStockType(type, _ws);
        }



        /// <summary>
        /// True only when the item's magic-item-type field is exactly Orb, Staff, Rod or Wand. The
        /// comparison is case-sensitive, and a missing field gives false.
        /// </summary>
        static private unsafe bool IsMagicImplement(D20Workspace ws, 
                                                    RulesElement* elem)
        {
            string sVal = ws.RulesElementField(elem, RULE.MAGIC_ITEM_TYPE);
            if (sVal != null && 
               (sVal == "Orb" || sVal == "Staff" || sVal == "Rod" || sVal == "Wand"))
                return true;
            return false;
        }



        /// <summary>
        /// True for gear whose name starts with "Arcane Implement". Any element that is not of the
        /// gear type returns false before its name is read.
        /// </summary>
        static private unsafe bool IsNonMagicImplement(D20Workspace ws, 
                                                       RulesElement* elem)
        {
            if (ws.RulesElement_type(elem) != ws.StockTypeGear() ||
                ! ws.RulesElementName(elem).StartsWith("Arcane Implement"))
                return false;
            return true;
        }



        /// <summary>
        /// kind of a hack to go from a full ability score to the abbreviation for the 
        /// skill panel lookup, alternatively i could cut the last characters instead
        /// but this is probably more clear
        /// </summary>
        /// <param name="score"></param>
        /// <returns></returns>
        private static string AbbrAbilScoreName(string score)
        {
            // Exact, case-sensitive match on the six full names. Anything else, including
            // lower-case forms or internal stat names, comes back unchanged, and
            // BuildConditionalString then adds " mod" to whatever is returned.
            switch (score)
            {
                case "Strength"    : return "Str";
                case "Constitution": return "Con";
                case "Dexterity"   : return "Dex";
                case "Intelligence": return "Int";
                case "Wisdom"      : return "Wis";
                case "Charisma"    : return "Cha";
                default            : break;
            }
            return score;
        }



        /// <summary>
        /// Splits the custom string into settings. ':' separates entries and '=' separates key from
        /// value, so "Height=240:Expanded=False" gives Height 240 and Expanded False, and a bare
        /// entry such as a selection name maps to em. Entries with more than one '=' are dropped,
        /// so no key or value can contain ':' or '=' and still survive a save and reload.
        /// </summary>
        private HashTable ParseCustomString()
        {
            // A null or empty string leaves _custHash null, and every reader checks for that null
            // before looking anything up.
            if (string.IsNullOrEmpty(_customString))
                return null;

            _custHash = new HashTable();

            // build custom hash from custom string. careful modifying next lines, 
            // there are string delimiters hidden all over the file.
            // -----------------------------------------------------------------
            string[] kvs = _customString.Split(':');
            string[] pairs;
            foreach (string pair in kvs)
            {
                // A trailing or doubled ':' produces an empty entry, which splits to one empty
                // part and is stored as an empty key mapped to em.
                pairs = pair.Split('=');
                if(pairs.Length == 2)
                    _custHash.Add(pairs[0], pairs[1]);
                if (pairs.Length == 1)
                    _custHash.Add(pairs[0], em);
            }

            return _custHash;
        }



        /// <summary>
        /// Display title for each type; landscape members share their portrait title. Note panels
        /// also build their workspace key as "NOTE_" plus this title, so renaming a note panel's
        /// title detaches the notes already saved under the old key.
        /// </summary>
        public static string GetPanelName(PanelType type)
        {
            switch (type)
            {
                // no names for these panels (used for rendering user info spanning multiple columns)
                case CharSheetPanel.PanelType.HEADER:
                case CharSheetPanel.PanelType.HEADER_LANDSCAPE:
                    return null;
                case CharSheetPanel.PanelType.INITIATIVE:
                    return "Initiative";
                case CharSheetPanel.PanelType.ABILITY_SCORES:
                    return "Ability Scores";
                case CharSheetPanel.PanelType.HIT_POINTS:
                    return "Hit Points";
                case CharSheetPanel.PanelType.SKILLS:
                    return "Skills";
                case CharSheetPanel.PanelType.DEFENSES:
                    return "Defenses";
                case CharSheetPanel.PanelType.ACTION_POINTS:
                    return "Action Points";
                case CharSheetPanel.PanelType.RACE_FEATURES:
                case CharSheetPanel.PanelType.RACE_FEATURES_LANDSCAPE:
                    return "Race Features";
                case CharSheetPanel.PanelType.CLASS_FEATURES:
                case CharSheetPanel.PanelType.CLASS_FEATURES_LANDSCAPE:
                    return "Class / Path / Destiny Features";
                case CharSheetPanel.PanelType.LANGUAGES:
                case CharSheetPanel.PanelType.LANGUAGES_LANDSCAPE:
                    return "Languages Known";
                case CharSheetPanel.PanelType.MOVEMENT:
                    return "Movement";
                case CharSheetPanel.PanelType.SENSES:
                    return "Senses";
                case CharSheetPanel.PanelType.ATTACK_WORKSPACE:
                    return "Attack Workspace";
                case CharSheetPanel.PanelType.DAMAGE_WORKSPACE:
                    return "Damage Workspace";
                case CharSheetPanel.PanelType.BASIC_ATTACKS:
                    return "Basic Attacks";
                case CharSheetPanel.PanelType.FEATS:
                case CharSheetPanel.PanelType.FEATS_LANDSCAPE:
                    return "Feats";
                case CharSheetPanel.PanelType.OTHER_EQUIPMENT:
                case CharSheetPanel.PanelType.OTHER_EQUIPMENT_LANDSCAPE:
                    return "Other Equipment";
                case CharSheetPanel.PanelType.COINS_AND_WEALTH:
                    return "Coins and Other Wealth";
                case CharSheetPanel.PanelType.RITUALS:
                case CharSheetPanel.PanelType.RITUALS_LANDSCAPE:
                    return "Rituals / Alchemy";
                case CharSheetPanel.PanelType.POWERS_PANEL:
                    return "POWER INDEX";
                case CharSheetPanel.PanelType.MAGIC_ITEMS_PANEL:
                    return "MAGIC ITEM INDEX";
                case CharSheetPanel.PanelType.PORTRAIT:
                    return "Character Portrait";
                case CharSheetPanel.PanelType.NOTES_PERSONALITY:
                    return "Personality Traits";
                case CharSheetPanel.PanelType.NOTES_APPEARANCE:
                    return "Mannerisms and Appearance";
                case CharSheetPanel.PanelType.NOTES_BACKGROUND:
                    return "Character Background";
                case CharSheetPanel.PanelType.NOTES_ALLIES:
                    return "Companions And Allies";
                case CharSheetPanel.PanelType.NOTES_SESSION:
                case CharSheetPanel.PanelType.NOTES_SESSION_LANDSCAPE:
                    return "Session and Campaign Notes";
                case CharSheetPanel.PanelType.COMPANION:
                    return "Companion";
                
                default: break;
            }
            // UNKNOWN and any value outside the enum reach this point and give null, which the
            // constructor treats like a header panel.
            return null;
        }



        /// <summary>
        /// Grows the panel from 0 to its laid-out height over 400 ms. UpdateLayout runs first so
        /// that ActualHeight reflects the current content.
        /// </summary>
        public void ExpandPanelFromNothing()
        {
            // lets do kind of an animated shrink down effect
            this.UpdateLayout();
            DoubleAnimation da = new DoubleAnimation(
                0, this.ActualHeight, TimeSpan.FromMilliseconds(400));
            // With Stop, the animation is removed when it ends and Height returns to its own value
            // instead of staying pinned at the last animated height.
            da.FillBehavior = FillBehavior.Stop;
            this.BeginAnimation(HeightProperty, da);
        }



        /// <summary>
        /// provide a graceful animated delete capability
        /// </summary>
        public void HandleHideClick()
        {

            // lets do kind of an animated shrink down effect
            DoubleAnimation da = new DoubleAnimation(
                this.ActualHeight, 0, TimeSpan.FromMilliseconds(400));
            // The default fill behavior holds the height at zero until Completed takes the panel
            // out of its parent and writes the layout back. A parent that is not a Panel keeps a
            // zero-height panel.
            da.Completed += ((o, e) =>
            {
                // remove the panel on the parent page layout object
                Panel p = this.Parent as Panel;
                if (p != null)
                    p.Children.Remove(this);
                // Runs only after the animation ends, so the layout is saved once the panel has
                // left a Panel parent.
                m_parent.ParentDisplay.SaveLayoutData();
            });
            this.BeginAnimation(HeightProperty, da);

        }



        /// <summary>
        /// Produces either TYPE or TYPE;settings, where the settings use the ':' and '=' form
        /// ParseCustomString reads. Note panels write their Height; attack, damage and basic-attack
        /// panels append what their holders report for the current selection; a collapsed panel
        /// adds Expanded=False. For example, a collapsed session note 240 high gives
        /// "NOTES_SESSION;Height=240:Expanded=False".
        /// </summary>
        public string Serialize()
        {

            // begin serializing just the panel saved type..
            // ---------------------------------------------
            string sVal = Type.ToString();

            // we now have to serialize the custom properties of certain distinct panel types..
            // --------------------------------------------------------------------------------
            string sCustom = CharSheetPanel.em;
            switch (Type)
            {

                // case class features never has anything, so we skip it
                case CharSheetPanel.PanelType.NOTES_PERSONALITY:
                // Note panels require row 0 to exist, which CreateNoteSubPanel adds on the first
                // UpdatePanel. Its Value0 is the text height: 110, 233 or a previously saved
                // Height.
                case CharSheetPanel.PanelType.NOTES_APPEARANCE:
                case CharSheetPanel.PanelType.NOTES_BACKGROUND:
                case CharSheetPanel.PanelType.NOTES_ALLIES:
                case CharSheetPanel.PanelType.NOTES_SESSION:
                case CharSheetPanel.PanelType.NOTES_SESSION_LANDSCAPE:
                    // note panels may have custom height attributes
                    sCustom += "Height=" + _sp[0].Value0;                    
                    break;


                case CharSheetPanel.PanelType.ATTACK_WORKSPACE:
                case CharSheetPanel.PanelType.DAMAGE_WORKSPACE:
                    // attack and damage panels use weapon workspaces
                    WeaponWorkspaceHolder wh = m_parent.ParentDisplay.GetWeaponWorkspaceByPanel(this);
                    // Without a registered holder for this panel, or with nothing selected, no
                    // selection text is written, and the panel reloads with no saved selection.
                    if (wh != null)
                    {
                        if (wh.GetSelectedCount() > 0)
                        {
                            // The holder's text is appended unchanged, so it must already be in
                            // the ':' and '=' form that ParseCustomString splits. Its keys come
                            // back as the filter list in CreateAttackPanel and CreateDamagePanel.
                            sCustom += wh.GetSelectedCombos();
                        }
                    }
                    break;

                case CharSheetPanel.PanelType.BASIC_ATTACKS:
                    // basic attacks uses the basic attacks workspace
                    BasicAttackHolder bh = m_parent.ParentDisplay.GetBasicAttackByPanel(this);
                    if (bh != null)
                    {
                        if (bh.GetSelectedCount() > 0)
                        {
                            sCustom += bh.GetSelectedWeaponsString();
                        }
                    }
                    break;
                default: break;
            }



            // write out expanded/not-expanded state for built in panels
            if (!_isExpanded)
            {
                // Adds a colon only when something precedes it, so the settings never start with a
                // separator.
                if (sCustom != em) sCustom += ":";
                sCustom += "Expanded=False";
            }



            // check for combined custom
            if (em != sCustom)
            {
                // A semicolon separates the type from the settings; with no settings only the type
                // name is returned.
                sVal += (";" + sCustom);
            }

            return sVal;
        }


        /// <summary>
        /// Same copy-then-invoke pattern as SubPanel.OnPropertyChanged, raising the panel's own
        /// PropertyChanged.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }


        /// <summary>
        /// Raw settings text given to the constructor and read by ParseCustomString. It defaults to
        /// empty, which yields no hash.
        /// </summary>
        private string _customString = string.Empty;

        #region infrastructure

        /// <summary>
        /// Bundles one carried loot entry with its base rules element, its enchantment (null when
        /// none) and a flag saying it may fill a weapon row. CreateMagicItemPanels builds a list of
        /// these and moves each one out as it is placed, so no item fills two rows.
        /// </summary>
        public class CharLootHolder
        {
            public unsafe CharLootHolder(CharLoot* _loot, 
                                         RulesElement* _elem, 
                                         RulesElement* _ench)
            {
                loot = _loot;
                elem = _elem;
                ench = _ench;
            }

            /// <summary>
            /// The weapon flag is set only through this overload; the three-argument form leaves it
            /// false.
            /// </summary>
            public unsafe CharLootHolder(CharLoot* _loot,
                                         RulesElement* _elem,
                                         RulesElement* _ench,
                                         bool _weapon)
                : this(_loot, _elem, _ench)
            {
                isWeapon = _weapon;
            }

            public unsafe CharLoot* loot;
            public unsafe RulesElement* elem;
            public unsafe RulesElement* ench;
            public bool isWeapon;

            /// <summary>
            /// Returns a quantity suffix only for totals above one. A base element with Count 20
            /// and 2 loot units gives " (40)". A missing, zero or non-numeric Count is treated as a
            /// bundle of one, so 3 units give " (3)". A total of 0 or 1 gives em.
            /// </summary>
            public unsafe string GetCountStr(D20Workspace workspace)
            {
                int bundleSize = ToInt(workspace.RulesElementField(elem, "Count"));
                int totalCount = bundleSize > 0 ? workspace.CharLootCount(loot) * bundleSize : workspace.CharLootCount(loot);
                if (totalCount < 1)
                    return em;
                else if (1 == totalCount)
                    return em;
                return " (" + totalCount.ToString() + ")";
            }

            /// <summary>
            /// Same lenient parse as CharSheetPanel.ToInt: non-numeric or out-of-range text gives
            /// 0.
            /// </summary>
            public static int ToInt(string p)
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

        }


        #endregion


        /// <summary>
        /// Dimming marks the panel the open menu belongs to; HandleContextMenuClosed undoes it.
        /// </summary>
        void HandleContextMenuOpened(object sender, RoutedEventArgs e)
        {
            Opacity = 0.3;
        }

        void HandleContextMenuClosed(object sender, RoutedEventArgs e)
        {
            Opacity = 1;
        }


        /// <summary>
        /// if the panel is visible then kill it and animate otherwise bring it back.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void HandleCollapseExpandClick(object sender, RoutedEventArgs e)
        {
            // Collapsing animates the body from its current height to 0 over 200 ms. The default
            // fill behaviour holds it at 0 afterwards, and the 2-unit bottom margin leaves a small
            // gap under the header. The flag change is what Serialize reads to write
            // Expanded=False.
            DoubleAnimation da;
            if (_isExpanded)
            {
                da = new DoubleAnimation(m_innerStackPanel.ActualHeight, 0,
                    TimeSpan.FromMilliseconds(200));
                m_innerStackPanel.BeginAnimation(HeightProperty, da);
                // The margin is cleared again on expand, so a collapsed body occupies exactly 2
                // units.
                m_innerStackPanel.Margin = new Thickness(0, 0, 0, 2);
                _isExpanded = false;
            }
            else
            {
                // Expanding first removes the held collapse animation (BeginAnimation with null)
                // so Height can be set again. It then restores automatic height with NaN and
                // measures the natural size with UpdateLayout. Only after that does it animate
                // from 0 up to that size; skipping any of these steps leaves the body stuck at 0
                // or animating to 0.
                m_innerStackPanel.BeginAnimation(HeightProperty, null);
                m_innerStackPanel.Height = double.NaN;
                m_innerStackPanel.Margin = new Thickness(0);
                m_innerStackPanel.UpdateLayout();
                da = new DoubleAnimation(0, m_innerStackPanel.ActualHeight,
                    TimeSpan.FromMilliseconds(200));
                // Stop hands Height back to the NaN auto value once the animation ends, so the
                // body can resize later when its rows change.
                da.FillBehavior = FillBehavior.Stop;
                m_innerStackPanel.BeginAnimation(HeightProperty, da);
                _isExpanded = true;
            }

        }


        
        /// <summary>
        /// Only the three customizable types have this item, but the switch still ignores any other
        /// type. The display opens the selection interface for this panel; the choice made there is
        /// read back through the holder in Serialize.
        /// </summary>
        void HandleCustomizeClick(object sender, RoutedEventArgs e)
        {

            // handle attacks and damage separately, for now..
            // send this formlet to the parent display handler..
            // ------------------------------------------------
            switch (_type)
            {
                case PanelType.ATTACK_WORKSPACE:
                case PanelType.DAMAGE_WORKSPACE:
                    m_parent.ParentDisplay.OpenWorkspaceSelection(this);
                    break;
                case PanelType.BASIC_ATTACKS:
                    m_parent.ParentDisplay.OpenBasicAttackSelection(this);
                    break;
                default: break;
            }
        }


        /// <summary>
        /// Passes this panel to the display's note editor. The item exists only for feature and
        /// feat panels.
        /// </summary>
        void HandleEditNoteClick(object sender, RoutedEventArgs e)
        {
            m_parent.ParentDisplay.OpenNoteEditor(this);
        }


        /// <summary>
        /// Looks the template up by key through the display's FindResource, which throws when the
        /// key is missing, and records the key in TemplateName. Label0 is set in the initializer
        /// after construction, while notification is live but nobody is subscribed yet.
        /// </summary>
        private SubPanel CreateSubPanel(String templateName, String label)
        {
            return new SubPanel(m_parent.ParentDisplay.FindResource(templateName) as DataTemplate)
                {
                    TemplateName = templateName,
                    Label0 = label
                };
        }


        /// <summary>
        /// this is the main object that draws these panels. I examine the type of the panel
        /// then pipe the panel to an appropriate method that generates sub panels based upon
        /// that type. In general, refreshing a panel is expensive. Since they randomly access
        /// the workspace and probably can get it badly out of shape, I'm sticking within
        /// the recommended examples of .net methodology for binding here to ensure the least 
        /// amount of flickering. 
        /// 
        /// This can be improved later but it requires a serialization to jump to a workspace
        /// position, then a deserialization to jump back to exactly where we left off with
        /// no visual disruption. This is generally what happens during a sheet resizing
        /// event and it works okay, but its not very efficient especially on the smaller
        /// mobile devices.
        /// 
        /// Another pitfall is that its highly dependant on the size of the element when refreshed
        /// which really shouldn't matter.
        /// </summary>
        public void UpdatePanel()
        {

            // Each Create method builds its rows only when the list is empty and otherwise
            // rewrites the existing ones, so UpdatePanel can be called repeatedly to refresh the
            // panel from the workspace. The integer arguments are row counts; the landscape
            // members pass their own counts, for example 20 for FEATS and 26 for FEATS_LANDSCAPE.
            switch (Type)
            {
                // Every named member except UNKNOWN has a case below, so only UNKNOWN or an
                // undefined value ends up here and keeps no rows.
                default: 
                    break;

                case PanelType.HEADER:
                    CreateHeaderSubPanel(this, CharacterSheet.LayoutStyle.Portrait);
                    break;

                case PanelType.HEADER_LANDSCAPE:
                    CreateHeaderSubPanel(this, CharacterSheet.LayoutStyle.Landscape);
                    break;

                case PanelType.SKILLS:
                    CreateSkillsSubPanel(this);
                    break;

                case PanelType.ABILITY_SCORES:
                    CreateAbilityScoresSubPanel(this);
                    break;

                case PanelType.BASIC_ATTACKS:
                    CreateBasicAttackSubPanel(this);
                    break;

                case PanelType.ATTACK_WORKSPACE:
                    CreateAttackPanel(this);
                    break;

                case PanelType.DAMAGE_WORKSPACE:
                    CreateDamagePanel(this);
                    break;

                case PanelType.HIT_POINTS:
                    CreateHitPointsSubPanel(this);
                    break;

                case PanelType.NOTES_PERSONALITY:
                case PanelType.NOTES_APPEARANCE:
                case PanelType.NOTES_BACKGROUND:
                case PanelType.NOTES_ALLIES:
                case PanelType.NOTES_SESSION:
                    CreateNoteSubPanel(this, CharacterSheet.LayoutStyle.Portrait);
                    break;
                case PanelType.NOTES_SESSION_LANDSCAPE:
                    CreateNoteSubPanel(this, CharacterSheet.LayoutStyle.Landscape);
                    break;

                case PanelType.PORTRAIT:
                    CreatePortraitSubPanel(this);
                    break;

                case PanelType.COINS_AND_WEALTH:
                    CreateCoinAndWealthSubPanel();
                    break;

                case PanelType.DEFENSES:
                    CreateDefenseSubPanel(this);
                    break;

                case PanelType.INITIATIVE:
                    CreateInitiativeSubPanel(this);
                    break;

                case CharSheetPanel.PanelType.MOVEMENT:
                    CreateSpeedSubPanel(this);
                    break;

                case CharSheetPanel.PanelType.SENSES:
                    CreateSensesSubPanel(this);
                    break;

                case CharSheetPanel.PanelType.ACTION_POINTS:
                    CreateActionSubPanel(this);
                    break;

                // The number is the row count handed on to the NoteHolder's text block: 16 lines
                // for portrait and 15 for landscape.
                case CharSheetPanel.PanelType.CLASS_FEATURES:
                    CreateClassFeaturesSubPanel(16);
                    break;
                case CharSheetPanel.PanelType.CLASS_FEATURES_LANDSCAPE:
                    CreateClassFeaturesSubPanel(15);
                    break;

                case CharSheetPanel.PanelType.FEATS:
                    CreateFeatsSubPanel(20);
                    break;
                case CharSheetPanel.PanelType.FEATS_LANDSCAPE:
                    CreateFeatsSubPanel(26);
                    break;

                case CharSheetPanel.PanelType.LANGUAGES:
                    CreateLanguagesSubPanel(4);
                    break;
                case CharSheetPanel.PanelType.LANGUAGES_LANDSCAPE:
                    CreateLanguagesSubPanel(3);
                    break;

                case CharSheetPanel.PanelType.RACE_FEATURES:
                    CreateRaceFeaturesSubPanel(9);
                    break;
                case CharSheetPanel.PanelType.RACE_FEATURES_LANDSCAPE:
                    CreateRaceFeaturesSubPanel(8);
                    break;

                // Rituals and other equipment both go through CreateLootPanel, which keeps only
                // loot whose computed kind equals the type passed. The 13 and 11 are the minimum
                // number of lines drawn.
                case CharSheetPanel.PanelType.RITUALS:
                    CreateLootPanel(this, this.Type, 13);
                    break;
                case CharSheetPanel.PanelType.RITUALS_LANDSCAPE:
                    CreateLootPanel(this, this.Type, 11);
                    break;

                case CharSheetPanel.PanelType.OTHER_EQUIPMENT:
                    CreateLootPanel(this, this.Type, 13);
                    break;
                case CharSheetPanel.PanelType.OTHER_EQUIPMENT_LANDSCAPE:
                    CreateLootPanel(this, this.Type, 11);
                    break;

                case CharSheetPanel.PanelType.POWERS_PANEL:
                    CreatePowersSubPanel(this);
                    break;

                case CharSheetPanel.PanelType.MAGIC_ITEMS_PANEL:
                    CreateMagicItemsSubPanel(this);
                    break;

                case CharSheetPanel.PanelType.COMPANION:
                    CreateCompanionPanel();
                    break;
                
            }
        }


        /// <summary>
        /// Portrait builds three rows, a Player box and then two header lines; landscape builds
        /// only the two lines, so indent shifts the line indexes by one in portrait. Each line's
        /// content goes into UserObj as a HeaderLine1 or HeaderLine2 object rather than into the
        /// label and value slots.
        /// </summary>
        private unsafe void CreateHeaderSubPanel(CharSheetPanel panel, CharacterSheet.LayoutStyle style)
        {
            if (panel.SubPanels.Count < 1)
            {
                if (CharacterSheet.LayoutStyle.Portrait == style)
                {
                    panel.SubPanels.Add(CreateSubPanel("subpanelHeaderBox", null));
                }
                panel.SubPanels.Add(CreateSubPanel("subpanelCharSheetHeader", null));
                panel.SubPanels.Add(CreateSubPanel("subpanelCharSheetHeader", null));
            }

            int indent = 0;

            // this should only used for portrait.
            if (CharacterSheet.LayoutStyle.Portrait == style)
            {
                // The Player text is filled even on a blank sheet, unlike the two header lines
                // below.
                panel.SubPanels[0].Label0 = _ws.GetTextString("Player");
                indent = 1;
            }

            // Blank-sheet mode keeps every row but writes em into the character values.
            if (m_parent.ParentDisplay.IsBlankSheet)
            {
                panel.SubPanels[indent].UserObj = new HeaderLine1
                (
                    em,
                    em,
                    em,
                    em,
                    em,
                    em
                );
            }
            else
            {
                // Class, paragon path, epic destiny, race, gender, alignment and deity each come
                // from the first element of their stock type and are null when the character has
                // none. Experience is comma-grouped, and unparseable text shows as "0".
                panel.SubPanels[indent].UserObj = new HeaderLine1
                (
                    _ws.GetTextString("Name"),
                    _ws.Level().ToString(),
                    GetFirstOfStockType(_ws.StockTypeClass()),
                    GetFirstOfStockType(_ws.StockTypeParagonPath()),
                    GetFirstOfStockType(_ws.StockTypeEpicDestiny()),
                    StrCommaFormat(_ws.GetTextString("Experience Points"))
                );
            }

            // Line Two

            if (m_parent.ParentDisplay.IsBlankSheet)
            {
                panel.SubPanels[indent + 1].UserObj = new HeaderLine2
                (
                    em,
                    em,
                    em,
                    em,
                    em,
                    em,
                    em,
                    em,
                    em,
                    em
                );
            }
            else
            {
                panel.SubPanels[indent + 1].UserObj = new HeaderLine2
                (
                    GetFirstOfStockType(_ws.StockTypeRace()),
                    _ws.GetTextString("Size"),
                    _ws.GetTextString("Age"),
                    GetFirstOfStockType(_ws.StockTypeGender()),
                    _ws.GetTextString("Height"),
                    _ws.GetTextString("Weight"),
                    GetFirstOfStockType(_ws.StockTypeAlignment()),
                    GetFirstOfStockType(_ws.StockTypeDeity()),
                    _ws.GetTextString("Company"),
                    _ws.GetTextString("RPGA")
                );
            }

        }


        /// <summary>
        /// initiative is calculated from instinct, half-level and initative rules. 
        /// it is a very basic calculation, but i separated the pieces out a little bit
        /// so as to provide some text under each one to make it clear where the orginal
        /// number came from.
        /// </summary>
        /// <param name="panel"></param>
        private SubPanel CreateInitiativeSubPanel(CharSheetPanel panel)
        {
            // Splits the initiative total into columns: Value0 the total, Value1 the Dexterity
            // modifier, Value2 half level and Value3 whatever remains. For example, initiative 7
            // at half level 2 with a Dexterity modifier of 3 gives 7, 3, 2 and a remainder of 2.
            // Zero parts become null, so they show blank rather than "0". The conditional heading
            // and box then follow from row 1.
            if (panel.SubPanels.Count < 1)
            {
                panel.SubPanels.Add(CreateSubPanel("subpanelInitiativeStats", null));
            }

            // get the initiative stats
            SubPanel sp0 = panel.SubPanels[0];
            sp0.Tag0 = "Initiative";
            if (m_parent.ParentDisplay.IsBlankSheet)
            {
                sp0.Value0 = em;
                sp0.Value1 = em;
                sp0.Value2 = em;
                sp0.Value3 = em;
            }
            else
            {
                // The remainder starts from the full total and has each shown part subtracted, so
                // the parts always add back up to the total.
                int init = _ws.GetCharStat("Initiative");
                sp0.Value0 = init.ToString();
                int rem = init;
                int dexMod = _ws.AbilityMod(_ws.GetCharStat("Dexterity"));
                // A null value, unlike em, is what the blank-sheet branch does not use; here it
                // marks a part that contributes nothing.
                sp0.Value1 = dexMod == 0 ? null : dexMod.ToString();
                rem -= dexMod;
                int halflvl = _ws.StockStatHalfLevel();
                sp0.Value2 = halflvl == 0 ? null : halflvl.ToString();
                rem -= halflvl;
                sp0.Value3 = rem == 0 ? null : rem.ToString();
            }

            // prepare any conditionals
            UpdateConditionalSubpanels(panel, "Initiative", "Conditional Modifiers", 2, 1);

            return sp0;
        }





        /// <summary>
        /// In the first concept of this software, ability scores were all laid out
        /// on one subpanel and it was very complicated to get the text to line up, 
        /// and more complex to attempt to align multiple subpanels. What you get is
        /// one subpanel for each ability. Its not too complicated to adjust the 
        /// ability score line templates to show more or less information. We are
        /// carefully aligning all scores under each other as we run across the list.
        /// </summary>
        /// <param name="panel"></param>
        private void CreateAbilityScoresSubPanel(CharSheetPanel panel)
        {
            // Row layout: the header at 0, the scores in pairs with a separator before each pair
            // after the first, and a break at the end. With six scores that gives 0 header, 1 and
            // 2 scores, 3 separator, 4 and 5, 6 separator, 7 and 8, and 9 break, ten rows in all.
            if (panel.SubPanels.Count < 1)
            {
                panel.SubPanels.Add(CreateSubPanel("subpanelAbilityScoreHeader", null));
            }

            UInt32 cScores = _ws.num_scores();
            int subpanelID = 1;

            for (UInt32 i = 0; i < cScores; i++)
            {
                // Before every even-numbered score after the first, a separator index is reserved.
                // On refresh the existing separator row is kept and only stepped over, so the
                // indexes stay aligned.
                if ((i % 2) == 0 && i > 0)
                {
                    if (panel.SubPanels.Count <= subpanelID)
                        panel.SubPanels.Add(CreateSubPanel("subpanelAbilitySeparation", null));
                    subpanelID++;
                }

                if (panel.SubPanels.Count <= subpanelID)
                    panel.SubPanels.Add(CreateSubPanel("subpanelAbilityScore", null));

                SubPanel sp = panel.SubPanels[subpanelID];
                // Label0 takes the first three letters upper-cased, so every score name must be at
                // least three characters long. Tag0 keeps the full name.
                sp.Label0 = _ws.score_name(i).Substring(0, 3).ToUpper();
                sp.Label1 = _ws.score_name(i);
                sp.Tag0 = _ws.score_name(i);
                if (m_parent.ParentDisplay.IsBlankSheet)
                {
                    sp.Value0 = em; 
                    sp.Value1 = em; 
                    sp.Value2 = em;
                }
                else
                {
                    sp.Value0 = _ws.score_value(i).ToString();
                    sp.Value1 = _ws.score_mod(i).ToString();
                    // Value2 is the modifier plus half level; a modifier of 3 at half level 2
                    // gives 5.
                    sp.Value2 = (_ws.score_mod(i) +
                                    _ws.StockStatHalfLevel()).ToString();
                }
                subpanelID++;
            }

            // The break row is added only when missing, so on refresh it stays where it is.
            if (panel.SubPanels.Count <= subpanelID)
                panel.SubPanels.Add(CreateSubPanel("subpanelAbilityBreak", null));

        }




        /// <summary>
        /// hit points is a short panel consisting of three boxes with some delimiters, 
        /// label strings all over the place. this panel actually uses a very stripped 
        /// down font for the information on the label(s)
        /// </summary>
        /// <param name="panel"></param>
        private void CreateHitPointsSubPanel(CharSheetPanel panel)
        {
            // Builds nine fixed rows, addressed by index below: 0 HP values, 1 current HP and
            // surges, 2 second wind, 3 temporary HP, 4 death saves, 5 saving-throw modifiers, 6
            // resistances, 7 conditions and effects, and 8 a break.
            if (panel.SubPanels.Count < 1)
            {
                panel.SubPanels.Add(CreateSubPanel("subpanelHPValues", null));
                panel.SubPanels.Add(CreateSubPanel("subpanelCurrentHPBox", null));
                panel.SubPanels.Add(CreateSubPanel("subpanelSecondWind", null));
                // The labelled-box rows receive "30" or "24" as Label0 through CreateSubPanel, and
                // their Value0 receives the caption text further down.
                panel.SubPanels.Add(CreateSubPanel("subpanelHPLabeledBox", "30"));
                panel.SubPanels.Add(CreateSubPanel("subpanelDeathSavingThrow", null));
                panel.SubPanels.Add(CreateSubPanel("subpanelHPLabeledBox", "24"));
                panel.SubPanels.Add(CreateSubPanel("subpanelHPLabeledBox", "24"));
                panel.SubPanels.Add(CreateSubPanel("subpanelHPLabeledBox", "24"));
                panel.SubPanels.Add(CreateSubPanel("subpanelHitPointBreak", null));
            }

            // max hit points and healing surge information
            SubPanel sp = panel.SubPanels[0];
            // Maximum HP is read even on a blank sheet because the current-HP box below shows it
            // for a stored "0".
            int maxHp = _ws.GetCharStat("Hit Points");
            sp.Tag0 = "Hit Points";
            sp.Tag3 = "Healing Surges";
            if (m_parent.ParentDisplay.IsBlankSheet)
            {
                sp.Value0 = em;
                sp.Value1 = em;
                sp.Value2 = em;
                sp.Value3 = em;
            }
            else
            {
                sp.Value0 = maxHp.ToString();
                // The bloodied value is half of maximum HP, and the surge value is a quarter plus
                // the Healing Surge Value stat, both using integer division; 45 maximum HP gives
                // 22, and 11 plus the stat.
                sp.Value1 = (maxHp / 2).ToString();
                sp.Value2 = ((maxHp / 4) + _ws.GetCharStat("Healing Surge Value")).ToString();
                sp.Value3 = _ws.GetCharStat("Healing Surges").ToString();
            }

            // current hit points / healing surge tracker
            if (string.IsNullOrEmpty(_ws.GetTextString(RULE.CUR_HP)))
                _ws.SetTextString(RULE.CUR_HP, em);
            // Missing tracker strings are created as em, and missing checkbox strings as "false",
            // so each tracker key exists in the workspace before a row's Tag points at it.
            if (string.IsNullOrEmpty(_ws.GetTextString(RULE.CUR_SURGES)))
                _ws.SetTextString(RULE.CUR_SURGES, em);
            sp = panel.SubPanels[1];
            string curHpStr = _ws.GetTextString(RULE.CUR_HP);
            // The stored CUR_HP number is subtracted from maximum HP. Empty text shows a blank box
            // and "0" shows full HP; any other number shows the difference, so 45 maximum and "12"
            // give 33. Text that does not parse as a number is shown exactly as stored.
            if (string.IsNullOrEmpty(curHpStr))
                sp.Value0 = em;
            else if ("0" == curHpStr)
                sp.Value0 = maxHp.ToString();
            else
            {
                int ival = ToInt(curHpStr);
                // Because ToInt also returns 0 for text such as "00", that text is displayed
                // unchanged rather than as the maximum.
                sp.Value0 = ival == 0 ? _ws.GetTextString(RULE.CUR_HP) : (maxHp - ival).ToString();
            }
            sp.Tag0 = RULE.CUR_HP;
            sp.Value1 = _ws.GetTextString(RULE.CUR_SURGES);
            sp.Tag1 = RULE.CUR_SURGES;

            // second wind checkbox entry setup
            if (string.IsNullOrEmpty(_ws.GetTextString(RULE.CUR_SECWIND)))
                _ws.SetTextString(RULE.CUR_SECWIND, "false");
            panel.SubPanels[2].Tag0 = RULE.CUR_SECWIND;
            // Checkbox state is stored as the text "true" or "false", and anything other than
            // exactly "true" reads as unchecked.
            panel.SubPanels[2].Check0 = "true" == _ws.GetTextString(RULE.CUR_SECWIND);


            // death saving throw entry setup
            if (string.IsNullOrEmpty(_ws.GetTextString(RULE.CUR_DEATHSAVE1)))
                _ws.SetTextString(RULE.CUR_DEATHSAVE1, "false");
            if (string.IsNullOrEmpty(_ws.GetTextString(RULE.CUR_DEATHSAVE2)))
                _ws.SetTextString(RULE.CUR_DEATHSAVE2, "false");
            if (string.IsNullOrEmpty(_ws.GetTextString(RULE.CUR_DEATHSAVE3)))
                _ws.SetTextString(RULE.CUR_DEATHSAVE3, "false");
            panel.SubPanels[4].Tag0 = RULE.CUR_DEATHSAVE1;
            panel.SubPanels[4].Check0 = "true" == _ws.GetTextString(RULE.CUR_DEATHSAVE1);
            panel.SubPanels[4].Tag1 = RULE.CUR_DEATHSAVE2;
            panel.SubPanels[4].Check1 = "true" == _ws.GetTextString(RULE.CUR_DEATHSAVE2);
            panel.SubPanels[4].Tag2 = RULE.CUR_DEATHSAVE3;
            panel.SubPanels[4].Check2 = "true" == _ws.GetTextString(RULE.CUR_DEATHSAVE3);


            // temporary hit points
            // --------------------
            panel.SubPanels[3].Value0 = "TEMPORARY HIT POINTS   " + BuildTempHpString();

            // saving throw mods
            // -----------------
            panel.SubPanels[5].Value0 = "SAVING THROW MODS   " + BuildSavingThrowString();

            // resistances
            // -----------
            panel.SubPanels[6].Value0 = "RESISTANCES   " + BuildResistancesString();

            // effects
            // ----
            panel.SubPanels[7].Value0 = "CURRENT CONDITIONS AND EFFECTS   " + BuildCurrentEffectsString();
        }



        private string BuildTempHpString()
        {
            return string.Empty;
        }


        /// <summary>
        /// this loop examines the savings throw effects on the 
        /// workspace and spits them out.
        /// </summary>
        /// <returns></returns>
        private unsafe string BuildSavingThrowString()
        {

            // Starts with the generic bonus, for example "+1 to all saving throws". It then adds
            // each conditional add to Saving Throws as value, type, bonus or penalty, and
            // condition, comma-separated. A +2 racial add with the condition "against poison"
            // becomes "+2 racial bonus against poison".
            string sVal = string.Empty;
            int generic = _ws.GetCharStat("Saving Throws");
            if (generic != 0)
            {
                sVal = StrBonusFormat(generic) + " to all saving throws";
            }
            D20StatAdd* stat = null;
            while (null != (stat = _ws.IterateStatAdds(stat, "Saving Throws")))
            {
                string cond = _ws.StatAddCondition(stat);
                int val = _ws.StatAddValue(stat);
                string pm = val > -1 ? "bonus " : "penalty ";
                string tp = _ws.StatAddType(stat);
                // The type gets a trailing space only when present, so an untyped add reads "+2
                // bonus against poison". Adds of 0 read as bonuses, but the next check skips them.
                if (string.Empty != tp)
                    tp += " ";
                // Adds with no condition are left out, since the generic figure above already
                // includes unconditional ones.
                if (0 == val || cond == string.Empty)
                    continue;
                if (string.Empty != sVal)
                    sVal += ", ";
                sVal += StrBonusFormat(val) + " " + tp + pm + cond;
            }
            return sVal;
        }


        /// <summary>
        /// once again, just iterate over the workspace conditional data and spit
        /// it out onto the label.
        /// </summary>
        /// <returns></returns>
        private string BuildResistancesString()
        {
            // Walks every character stat name and keeps those starting with "resist" in any letter
            // case. Each nonzero base value is written through StrResistFormat, followed by any
            // conditional adds in resist form from BuildConditionalString, all comma-joined.
            string sVal = string.Empty;
            string res = null;
            while (null != (res = _ws.IterateCharStat(res)))
            {
                // ToLower makes the prefix test ignore case, so "Resist:fire" and "resist:fire"
                // both pass.
                if (!res.ToLower().StartsWith("resist"))
                    continue;
                int baseVal = _ws.GetCharStat(res);
                if (0 != baseVal)
                    sVal += StrResistFormat(baseVal, res, em != sVal);

                // Conditional resistances are collected even when the base value is zero, so a
                // stat with only conditional adds still appears.
                string cond = BuildConditionalString(res, true);
                if (!string.IsNullOrEmpty(cond))
                {
                    if (string.Empty != sVal)
                        sVal += ", ";
                    sVal += cond;
                }
            }
            return sVal;
        }


        /// <summary>
        /// the idea here would be to peek into the internals and find all of the defining characteristics. 
        /// </summary>
        /// <returns></returns>
        private string BuildCurrentEffectsString()
        {
            return string.Empty;
        }



        /// <summary>
        /// the skill panel prominently displays a lookup for skill info since its hard
        /// to remember what all of these skills actually do.
        /// </summary>
        /// <param name="panel"></param>
        private unsafe void CreateSkillsSubPanel(CharSheetPanel panel)
        {

            // Row 0 is the header; skill rows follow in alphabetical order, one per skill. The
            // list is grown or shrunk to exactly the number of skills plus one.
            if (panel.SubPanels.Count < 1)
            {
                panel.SubPanels.Add(CreateSubPanel("subpanelSkillHeader", null));
            }

            // create sorted list of skills
            List<string> skillNames = new List<string>();
            CharElement* iter = null;
            RulesElement* elem;
            while ((iter = _ws.IterateCharElements(iter, _ws.StockTypeSkill())) != null)
            {
                elem = _ws.CharToRulesElement(iter);
                skillNames.Add(_ws.RulesElementName(elem));
            }
            // Sorting gives a stable row order from refresh to refresh whatever order the
            // workspace iterates in.
            skillNames.Sort();

            // guarantee turnover into the skill template
            int sCount = skillNames.Count + 1;
            // The two loops add missing skill rows or drop surplus rows from the end, so a skill
            // added to or removed from the character changes the row count on refresh.
            for (int i = panel.SubPanels.Count; i < sCount; i++)
                panel.SubPanels.Add(CreateSubPanel("subpanelSkill", null));
            for (int i = panel.SubPanels.Count; i > sCount; i--)
                panel.SubPanels.RemoveAt(panel.SubPanels.Count - 1);


            string prevColor = "";
            // Names are taken from the front of the sorted list and removed once written, so the
            // row index sCount minus the number remaining runs 1, 2, 3 in order. With 17 skills
            // sCount is 18, and the first pass, with 17 names left, fills row 1.
            while (skillNames.Count > 0)
            {
                string sName = skillNames.ElementAt(0);
                // The rules element is found again by name, so two skills with the same name would
                // read the same element.
                elem = _ws.CharToRulesElement(_ws.FindCharElement(sName, _ws.StockTypeSkill()));
                string sAbil = _ws.RulesElementField(elem, "key ability");
                string sArmor = "n/a";

                SubPanel sp = panel.SubPanels[(sCount - skillNames.Count)];

                // Row colours alternate, starting with LightGray for the first skill and then
                // White.
                prevColor = prevColor == "LightGray" ? "White" : "LightGray";
                sp.BGColor = prevColor;

                // setup subpanel header
                sp.Label0 = sName;
                // The key ability is shortened to three upper-case letters; shorter text leaves
                // the label empty.
                sp.Label1 = sAbil.Length >= 3 ? sAbil.Substring(0, 3).ToUpper() : "";
                sp.Tag0 = sName;

                // setup subpanel sub header
                if (m_parent.ParentDisplay.IsBlankSheet)
                {
                    // On a blank sheet only Strength, Constitution and Dexterity skills get an
                    // empty armor-penalty box, and every other skill keeps "n/a".
                    if (sAbil == "Strength" || sAbil == "Constitution" || sAbil == "Dexterity")
                        sArmor = em;
                    sp.Value0 = em;
                    sp.Value1 = em;
                    sp.Value2 = em;
                    sp.Value4 = em;
                }
                else
                {
                    int skillVal = _ws.GetCharStat(sName);
                    // Value1 is the key-ability modifier plus half level; a modifier of 3 at half
                    // level 2 gives 5. Value2 is the trained bonus, and Value4 the miscellaneous
                    // bonus, blank when zero.
                    int skillAbil = _ws.AbilityMod(_ws.GetCharStat(sAbil)) + _ws.StockStatHalfLevel();
                    int skillTrain = _ws.GetCharStat(sName + " trained");
                    int skillMisc = _ws.GetCharStat(sName + " misc");
                    if (sAbil == "Strength" || sAbil == "Constitution" || sAbil == "Dexterity")
                        sArmor = _ws.GetCharStat("Armor penalty").ToString();
                    sp.Value0 = skillVal.ToString();
                    sp.Value1 = skillAbil.ToString();
                    sp.Value2 = skillTrain.ToString();
                    sp.Value4 = skillMisc == 0 ? em : skillMisc.ToString();
                }
                // An armor penalty of "0" is shown blank, while "n/a" is shown as text.
                sp.Value3 = sArmor == "0" ? em : sArmor; //  "Armor Penalty";
                // Value5 is "0" for skills without an armor penalty and "0,0,0,1" for the others,
                // so the two kinds can be styled differently by the template.
                sp.Value5 = sArmor == "n/a" ? "0" : "0,0,0,1";
                sp.Value6 = "0,0,0,1";

                // remove skill from unsorted skill collection
                skillNames.Remove(sName);
            }

        }
        




        /// <summary>
        /// needs a little attention, but this allows you to bring action points to the 
        /// sheet.
        /// </summary>
        /// <param name="panel"></param>
        private void CreateActionSubPanel(CharSheetPanel panel)
        {

            // Row 0 shows the action-point tracker text, created empty in the workspace when
            // missing, with its key in Tag0. The conditional effects for spending action points
            // follow from row 1.
            if (panel.SubPanels.Count < 1)
            {
                panel.SubPanels.Add(CreateSubPanel("subpanelActionPointStats", null));
            }

            // create tracker for action points
            if (string.IsNullOrEmpty(_ws.GetTextString(RULE.CUR_ACTION_POINTS)))
                _ws.SetTextString(RULE.CUR_ACTION_POINTS, em);
            panel.SubPanels[0].Value0 = _ws.GetTextString(RULE.CUR_ACTION_POINTS);
            panel.SubPanels[0].Tag0 = RULE.CUR_ACTION_POINTS;

            // update panel with additional action boxes
            UpdateConditionalSubpanels(panel, "Action Points", "Additional Effects for Spending Action Points", 2, 1);
        }



        /// <summary>
        /// defenses are gathered from the calculation of ability(offi_x), armor, class and
        /// more specifically associated to more generically from the calculation of said
        /// ability.. in this case, its difficult to gather the internal workings of the
        /// iteration without going back to the actual encounters panel because it seems to have
        /// a similar working. I dont believe too much of this is dependant on level but i'm
        /// sure that might change at some point.
        /// </summary>
        /// <param name="panel"></param>
        private void CreateDefenseSubPanel(CharSheetPanel panel)
        {

            // Layout: header at 0; each defense then takes a stats row, a conditional heading and
            // a conditional box; a second-style header sits between defenses. That places AC at 1,
            // Fortitude at 5, Reflex at 9 and Will at 13, sixteen rows in all. The fixed offsets
            // depend on every block being the same size, so the headers are added only on the
            // first build and only in this order.
            bool initSubPanels = panel.SubPanels.Count < 1;

            if (initSubPanels)
            {
                panel.SubPanels.Add(CreateSubPanel("subpanelDefenseHeader", null));
            }

            // create Armor Class defense entry
            MakeDefenseSubpanels("AC", "AC", 1);

            // create Fortitude defense entry
            if (initSubPanels)
            {
                panel.SubPanels.Add(CreateSubPanel("subpanelDefenseHeader2", null));
            }
            MakeDefenseSubpanels("Fortitude Defense", "FORT", 5);

            // create Reflex defense entry
            if (initSubPanels)
            {
                panel.SubPanels.Add(CreateSubPanel("subpanelDefenseHeader2", null));
            }
            MakeDefenseSubpanels("Reflex Defense", "REF", 9);

            // create Will defense entry
            if (initSubPanels)
            {
                panel.SubPanels.Add(CreateSubPanel("subpanelDefenseHeader2", null));
            }
            MakeDefenseSubpanels("Will Defense", "WILL", 13);

            
        }



        /// <summary>
        /// create defense entry panel, these were done with a hard-coded layout in WotCharGen.exe,
        /// but i think this provides much more information
        /// </summary>
        /// <param name="statName"></param>
        /// <param name="statAbbr"></param>
        /// <param name="iOffset"></param>
        private void MakeDefenseSubpanels(string statName, string statAbbr, int iOffset)
        {

            // Splits a defense total into columns: Value0 total, Value1 10 plus half level, Value2
            // armor and ability bonuses together, Value3 class, Value4 feat, Value5 enhancement,
            // Value6 other named bonuses and Value7 whatever remains. For AC 20 at half level 2
            // with armor 6 and class 1, Value1 is 12, the remainder starts at 8, and after
            // subtracting 6 and 1 it leaves 1 in Value7.
            CharSheetPanel panel = this;
            if (panel.SubPanels.Count <= iOffset)
            {
                panel.SubPanels.Add(CreateSubPanel("subpanelDefenseStats", null));
            }

            SubPanel sp = panel.SubPanels[iOffset];

            // stop the binding process from updating multiple times
            sp.StartClear();  


            // StartClear has blanked every value, so a column with no matching bonus stays empty
            // instead of keeping a number from an earlier refresh.
            sp.Label0 = statAbbr;
            sp.Tag0 = statName;
            if (m_parent.ParentDisplay.IsBlankSheet)
            {
                sp.Value0 = em;
                sp.Value1 = em;
                sp.Value2 = em;
                sp.Value3 = em;
                sp.Value4 = em;
                sp.Value5 = em;
                sp.Value6 = em;
                sp.Value7 = em;
            }
            else
            {

                // Position in this list picks the column through SetValue(k + 3): class goes to
                // Value3, feat to Value4 and enhancement to Value5.
                string[] ignore = new string[] 
                {
                    RULE.CLASS, RULE.FEAT, RULE.ENHANCEMENT
                };

                int val = _ws.GetCharStat(statName);

                sp.Value0 = val.ToString();
                // Value1 is the base every defense starts from, 10 plus half level; the remainder
                // below is measured against it.
                int adjstat = 10 + _ws.StockStatHalfLevel();
                sp.Value1 = adjstat.ToString();

                int genStat = val - adjstat;
                int amrStat = 0;
                int genUnkStat = 0;

                // since were hooking bindings on our own, stop
                // the binding engine so it only gets generated
                {  
                    // Each bonus is echoed to the display's debug output before it is sorted into
                    // a column.
                    uint numBonus = _ws.CharStatBonusCount(statName);
                    for (uint j = 0; j < numBonus; j++)
                    {
                        string bonName = _ws.CharStatBonusName(statName, j);
                        int bonus = _ws.CharStatBonus(statName, j);
                        m_parent.ParentDisplay.DebugLine("    " + bonus.ToString() + " " + bonName);
                        // Armor and ability are matched ignoring case, while the class, feat and
                        // enhancement names below must match exactly.
                        if (bonName.ToLower() == RULE.ARMOR.ToLower() || 
                            bonName.ToLower() == RULE.ABILITY.ToLower())
                        {
                            amrStat += bonus;
                            genStat -= bonus;
                        }
                        else
                        {
                            bool ignored = false;
                            for (int k = 0; k < ignore.Length; k++)
                            {
                                if (ignore[k] == bonName)
                                {
                                    // A zero bonus is stored as null so its column shows blank; it
                                    // is still subtracted, which has no effect.
                                    sp.SetValue((k + 3), bonus == 0 ? null : bonus.ToString());
                                    genStat -= bonus;
                                    ignored = true;
                                    break;
                                }
                            }
                            // Bonuses that fit no column are summed into Value6 so the columns
                            // still add up to the total.
                            if (!ignored)
                            {
                                genUnkStat += bonus;
                                genStat -= bonus;
                            }
                        }
                    }
                }
                // Zero totals are shown as blank rather than "0".
                sp.Value2 = amrStat == 0 ? null : amrStat.ToString();
                sp.Value6 = genUnkStat == 0 ? null : genUnkStat.ToString();
                sp.Value7 = genStat == 0 ? null : genStat.ToString();
            }

            // start binding again to get the panel to update
            sp.EndClear();
            // AC gets a three-row conditional box and the other defenses two; the box height is
            // rows times 8, so 24 or 16. The heading and box sit directly under the stats row at
            // iOffset + 1.
            int numBonuses = statName == "AC" ? 3 : 2;
            UpdateConditionalSubpanels(panel, statName, "Conditional Bonuses", numBonuses, iOffset + 1);
        }



        /// <summary>
        /// speed panel examines all of the internals of the stat information for movement
        /// and related speed. It can become very interesting when you start to explore
        /// how the adjustments actually occur from google and such.
        /// </summary>
        /// <param name="panel"></param>
        private unsafe void CreateSpeedSubPanel(CharSheetPanel panel)
        {

            // Splits speed: Value0 the total, Value1 the first speed add whose source is a race
            // element, Value2 the armor bonus, Value3 the item-slot bonus and Value4 the
            // remainder. Speed 5 with racial 6 and armor -1 gives 5, 6, -1, blank and blank. The
            // racial column shows "0" rather than blank when no race add exists.
            if (panel.SubPanels.Count < 1)
            {
                panel.SubPanels.Add(CreateSubPanel("subpanelSpeedStats", null));
            }

            // load speed stats ..
            SubPanel sp0 = panel.SubPanels[0];
            sp0.Tag0 = RULE.SPEED;
            if (m_parent.ParentDisplay.IsBlankSheet)
            {
                sp0.Value0 = em;
                sp0.Value1 = em;
                sp0.Value2 = em;
                sp0.Value3 = em;
                sp0.Value4 = em;
            }
            else
            {
                // Position in this list picks the column through SetValue(i + 2): armor goes to
                // Value2 and item slot to Value3.
                string[] ignore = new string[] 
                {
                    RULE.ARMOR, 
                    RULE.ITEM_SLOT
                };

                int speed = _ws.GetCharStat(RULE.SPEED);
                int rem = speed;
                int racialSpeed = 0;
                sp0.Value0 = speed.ToString();
                D20StatAdd* iter = null;
                // Only the first add sourced from a race element counts as racial speed; the loop
                // stops there.
                while(null != (iter = _ws.IterateStatAdds(iter, "Speed")))
                {
                    RulesElement* reSrc = _ws.CharToRulesElement(_ws.StatAddSource(iter));
                    if (_ws.RulesElement_type(reSrc) == _ws.StockTypeRace())
                    {
                        racialSpeed = _ws.StatAddValue(iter);
                        break;
                    }
                }
                sp0.Value1 = racialSpeed.ToString();
                rem -= racialSpeed;
                for (int i = 0; i < ignore.Length; i++)
                {
                    // Each bonus is read by source name and subtracted from the remainder even
                    // when it is zero.
                    int bon = _ws.CharStatBonus("Speed", ignore[i]);
                    sp0.SetValue((i + 2), (bon == 0) ? CharSheetPanel.em : bon.ToString());
                    rem -= bon;
                }
                sp0.Value4 = (0 == rem) ? CharSheetPanel.em : rem.ToString();
            }

            // prepare any conditionals
            UpdateConditionalSubpanels(panel, "Speed", "Special Movement", 2, 1);

        }



        /// <summary>
        /// update defense, speed, initiative and action point panels with any conditional piece info
        /// </summary>
        private void UpdateConditionalSubpanels(CharSheetPanel panel, string statName, string conHeading, int iRows, int iOffset)
        {
            // prepare any conditionals
            int idx = iOffset;
            // On first use this adds an upper-case heading row, when a heading is given, and then
            // a conditional box at iOffset whose Value0 is rows times 8 (16 for two rows). Later
            // calls only step over the heading. Either way the box's Label0 is rewritten with the
            // current conditional text. First use is detected by the row count reaching iOffset,
            // and new rows are appended, so callers must build rows strictly in index order.
            if (panel.SubPanels.Count <= iOffset)
            {
                if (conHeading != null)
                {
                    panel.SubPanels.Add(CreateSubPanel("subpanelColumnLabelLeft", conHeading.ToUpper()));
                    idx++;
                }

                SubPanel sp = CreateSubPanel("subpanelConditional", em);
                sp.Value0 = (iRows * 8).ToString();
                panel.SubPanels.Add(sp);
            }
            else if (conHeading != null)
                idx++;

            // The box's Label0 is rewritten on every call, even when no conditions exist, so stale
            // text is cleared.
            panel.SubPanels[idx].Label0 = BuildConditionalString(statName, false);

        }



        /// <summary>
        /// after detecting changes in a conditional modifier string. formalize the construction of the
        /// string from the existing internals of the sheet.
        /// </summary>
        public unsafe string BuildConditionalString(string statName, bool forResist)
        {

            // Joins every conditional add to the named stat, skipping those with an empty
            // condition, as amount, stat and condition, comma-separated. A +2 add to AC under
            // "wielding a shield" gives "+2 AC wielding a shield". In resist form each item is
            // written through StrResistFormat instead.
            D20StatAdd* stat = null;
            string sBuild = em;
            while (null != (stat = _ws.IterateStatAdds(stat, statName)))
            {

                // validate acceptable conditions
                string sCond = _ws.StatAddCondition(stat);
                int addValue = _ws.StatAddValue(stat);
                if (sCond == "")
                    continue;

                // add comma delimitation when appropriate
                if (string.Empty != sBuild)
                    sBuild += ", ";

                string sInc;
                D20Stat* d20stat = _ws.StatAddLinked(stat);
                string sCom = forResist ? " " + statName : CharSheetPanel.em;
                // When an add is linked to another stat, the amount shown is that stat's current
                // value rather than the add's own value. With StatAddAbilMod set, it is the stat's
                // modifier labelled as an abbreviation plus " mod", so a Wisdom-modifier add of 3
                // to AC reads "+3 AC (Wis mod)" followed by the condition.
                if (null != d20stat)
                {
                    // Strength, Constitution, Dexterity, Intelligence, Wisdom, Charisma
                    string sVal = _ws.D20StatName(d20stat);
                    int iVal = _ws.GetCharStat(sVal);
                    // The ability modifier is computed from the full score through the workspace's
                    // AbilityMod, so the label and the number describe the same value.
                    if (_ws.StatAddAbilMod(stat))
                    {
                        sVal = AbbrAbilScoreName(sVal) + " mod";
                        iVal = _ws.AbilityMod(iVal);
                    }
                    if (forResist) 
                        sInc = StrResistFormat(iVal, statName, false);
                    else
                        sInc = StrBonusFormat(iVal) + sCom + " " + statName;
                    // Linked stats whose names begin with '_' get no name in brackets.
                    if (!sVal.StartsWith("_"))
                        sInc += " (" + sVal + ")";
                }
                else
                {
                    if (forResist)
                        sInc = StrResistFormat(addValue, statName, false);
                    else
                        sInc = StrBonusFormat(addValue) + sCom + " " + statName;
                }
                sBuild += sInc + " " + sCond;

            }

            // return the string
            return sBuild;
        }


        /// <summary>
        /// most of these senses come with skills. i think maybe these should also be skills or get expertise
        /// but the list is kind of small at the moment.
        /// </summary>
        /// <param name="panel"></param>
        private unsafe void CreateSensesSubPanel(CharSheetPanel panel)
        {
            // Rows: 0 header, 1 passive insight, 2 break, 3 passive perception, then the
            // special-senses heading and box from row 4. Passive scores are 10 plus the skill, so
            // Perception 7 shows 17 with 7 beside it.
            if (panel.SubPanels.Count < 1)
            {
                panel.SubPanels.Add(CreateSubPanel("subpanelSensesHeader", null));
                panel.SubPanels.Add(CreateSubPanel("subpanelSensesStats", null));
                panel.SubPanels.Add(CreateSubPanel("subpanelMediumBreak", null));
                panel.SubPanels.Add(CreateSubPanel("subpanelSensesStats", null));
            }

            panel.SubPanels[1].Tag0 = "Passive Insight";
            panel.SubPanels[3].Tag0 = "Passive Perception";
            panel.SubPanels[1].Label0 = "Passive Insight";
            panel.SubPanels[3].Label0 = "Passive Perception";

            // load passive senses
            if (m_parent.ParentDisplay.IsBlankSheet)
            {
                panel.SubPanels[1].Value0 = em;
                panel.SubPanels[1].Value1 = em;
                panel.SubPanels[3].Value0 = em;
                panel.SubPanels[3].Value1 = em;
            }
            else
            {
                // The skill totals are read by name, and Value1 carries the bare skill beside the
                // passive value.
                int insight = _ws.GetCharStat("Insight");
                panel.SubPanels[1].Value0 = (10 + insight).ToString();
                panel.SubPanels[1].Value1 = insight.ToString();
                int perception = _ws.GetCharStat("Perception");
                panel.SubPanels[3].Value0 = (10 + perception).ToString();
                panel.SubPanels[3].Value1 = perception.ToString();
            }

            // update additional stuff
            string sVision = string.Empty;
            CharElement* iter = null;
            // Vision text: a Darkvision element always wins and replaces earlier text, so a later
            // Darkvision replaces an earlier one. An element starting with "Low" counts only when
            // nothing has been chosen yet and gets " Vision" appended. With both present, the
            // result is the Darkvision name.
            while (null != (iter = _ws.IterateCharElements(iter, _ws.StockTypeVision())))
            {
                if (_ws.RulesElementName(iter).StartsWith("Darkvision"))
                    sVision = _ws.RulesElementName(iter);
                else if (_ws.RulesElementName(iter).StartsWith("Low") &&
                         sVision.Equals(string.Empty))
                    sVision = _ws.RulesElementName(iter) + " Vision";
            }

            // The heading and box start at row 4, after the four fixed rows above, and the box is
            // two rows high.
            UpdateAdditionalSubpanels(panel, "Special Senses", sVision, 2, 4);
        }



        /// <summary>
        /// Same first-use pattern as UpdateConditionalSubpanels. The box uses the
        /// subpanelAdditional template with Value0 set to rows times 9 (18 for two rows), and
        /// Label0 takes the given text unchanged.
        /// </summary>
        private void UpdateAdditionalSubpanels(CharSheetPanel panel, string heading, string val, int iRows, int iOffset)
        {
            // create basic utility mechanism for checking / updating secondary panels
            int idx = iOffset;
            if (panel.SubPanels.Count <= iOffset)
            {
                if (heading != null)
                {
                    panel.SubPanels.Add(CreateSubPanel("subpanelColumnLabelLeft", heading.ToUpper()));
                    idx++;
                }

                SubPanel sp = CreateSubPanel("subpanelAdditional", em);
                sp.Value0 = (iRows * 9).ToString();
                panel.SubPanels.Add(sp);
            }
            else if (heading != null)
                idx++;

            panel.SubPanels[idx].Label0 = val;
        }



        /// <summary>
        /// note panels are saved as "NOTE_" + the panel string name. this has been engineered 
        /// for the default panels which should all return good strings. other panels, we would
        /// need to keep a registry, or simply allow use any xml key name which struct to my current
        /// logic. arguments could be made for both ways. the notes panel gets a large area
        /// to fill in a blob of text that is generally memo text, story backgrounds, personalities,
        /// details and such.
        /// </summary>
        /// <param name="panel"></param>
        private unsafe void CreateNoteSubPanel(CharSheetPanel panel, CharacterSheet.LayoutStyle style)
        {
            // One text-blob row whose Value0 is its height: 110 for portrait, 233 for landscape,
            // or a saved positive Height setting. Label1 carries "Visible" when Label0 has no text
            // and "Hidden" when it does.
            if (panel.SubPanels.Count < 1)
            {
                SubPanel sp = CreateSubPanel("subpanelTextBlob", em);
                sp.Value0 = CharacterSheet.LayoutStyle.Portrait != style ? "233" : "110";
                panel.SubPanels.Add(sp);
                if (_custHash != null && _custHash.Count > 0)
                {
                    string height = _custHash.Lookup("Height");
                    // A zero, negative or non-numeric Height is ignored, and the saved height is
                    // applied only on the first build.
                    if (height != null && ToInt(height) > 0)
                    {
                        sp.Value0 = height;
                    }
                }
            }

            // Notes are read from "NOTE_" plus the panel title, so portrait and landscape session
            // notes share one stored note.
            string noteVal = _ws.GetTextString("NOTE_" + panel.PanelName);
            if (string.IsNullOrEmpty(noteVal))
            {
                panel.SubPanels[0].Label0 = em;
                panel.SubPanels[0].Label1 = "Visible";
                // With no saved note, the Character Background panel falls back to the chosen
                // background's name, short description and benefit on three lines.
                if ("Character Background" == panel.PanelName)
                {
                    M_D20Choice bkgd_iter = null;
                    // Without any background choice the method returns, leaving the blank note
                    // text set just above.
                    if (null == (bkgd_iter = _ws.IterateCharChoices(bkgd_iter, _ws.StockTypeBackground())))
                        return;
                    RulesElement* chosen = bkgd_iter.ChosenElement();
                    if (null != chosen)
                    {
                        string background =
                            "Background: "
                                 + _ws.RulesElementName(chosen)
                                 + "\n"
                                 + _ws.RulesElementField(chosen, "Short Description")
                                 + "\n"
                                 + _ws.RulesElementField(chosen, "Benefit");
                        panel.SubPanels[0].Label0 = background;
                        panel.SubPanels[0].Label1 = "Hidden";
                    }
                }
            }
            else
            {
                panel.SubPanels[0].Label0 = noteVal;
                panel.SubPanels[0].Label1 = "Hidden";
            }
        }


        /// <summary>
        /// ok, wealth and inventory is being designed first as a three row subpanel, which will enable
        /// rich text boxes for the inventory, but ill have to reset the bindings somehow.
        /// </summary>
        private unsafe void CreateCoinAndWealthSubPanel()
        {

            // Rows 0 to 2 hold money on hand, stored money and encumbrance. Rows 3 and 4 are
            // created here but never filled by this method.
            if (SubPanels.Count < 1)
            {
                SubPanels.Add(CreateSubPanel("subpanelCoinLine", em));
                SubPanels.Add(CreateSubPanel("subpanelCoinLine", em));
                SubPanels.Add(CreateSubPanel("subpanelCoinLine", em));
                SubPanels.Add(CreateSubPanel("subpanelCoinLine", em));
                SubPanels.Add(CreateSubPanel("subpanelCoinBottom", em));
            }

            // Encumbrance is item weight, with a negative total treated as 0, plus the weight of
            // carried coins.
            double encTotal = _ws.StockStatWeight();

            if (encTotal < 0)
                encTotal = 0;

            int strv = _ws.StockStatSTR();

            strv += _ws.StockStatStrLoadAdjust();

            D20Currency coinBuff = new D20Currency();
            double coinStoneEquivalent = 0;
            // Money text that FromString rejects adds no coin weight.
            if(coinBuff.FromString(_ws.GetPerLevelString("Carried Money", null)))
            {
                // Coins count one pound per 50, rounded down, with the ad amount counted at a
                // tenth; 120 gp and 40 sp make 160 coins and add 3 lb.
                double coins = coinBuff.cp + coinBuff.sp + coinBuff.gp + coinBuff.pp + coinBuff.ad / 10.0;
                coinStoneEquivalent = Math.Floor(coins / 50.0);
            }

            encTotal += coinStoneEquivalent;

            string encumbranceText = encTotal.ToString() + " lb.";
            // The load bands are Strength, including its load adjustment, times 10, 20 and 50.
            // With 14 that is 140, 280 and 700 lb, so 150 lb reads "(Heavy Load)" and anything
            // above 700 reads "(Overloaded)".
            if (encTotal <= (strv * 10))
                encumbranceText += CharSheetPanel.em;
            else if (encTotal <= (strv * 20))
                encumbranceText += " (Heavy Load)";
            else if (encTotal <= (strv * 50))
                encumbranceText += " (Drag Load)";
            else
                encumbranceText += " (Overloaded)";

            // A nonzero weight discount is shown signed in brackets after the normal-load limit.
            int discVal = _ws.GetCharStat(RULE.WEIGHT_DISCOUNT);
            string discountText = discVal != 0 ? " (" + StrBonusFormat(discVal) + ")" : CharSheetPanel.em;

            bool isBlank = m_parent.ParentDisplay.IsBlankSheet;
            SubPanels[0].Label0 = "Money on hand: " + (isBlank ? CharSheetPanel.em : _ws.GetPerLevelString("Carried Money", null));
            SubPanels[1].Label0 = "Stored money: " + (isBlank ? CharSheetPanel.em : _ws.GetPerLevelString("Stored Money", null));
            // For example the line reads "Encumbrance: 150 lb. (Heavy Load) / 140 (+2) lb." On a
            // blank sheet only the caption and the final " lb." remain.
            SubPanels[2].Label0 = "Encumbrance: " + (isBlank ? CharSheetPanel.em : encumbranceText + " / " + (strv * 10).ToString() + discountText) + " lb.";
        }




        /// <summary>
        /// On first build the panel gets a trailing break row and a new WeaponWorkspaceHolder,
        /// filtered by the saved setting keys and registered with the display so later calls can
        /// find it by panel. Each selected combination then takes two rows, a name line and a stats
        /// line, placed before the break, and surplus pairs are removed from just before the break.
        /// </summary>
        private unsafe void CreateAttackPanel(CharSheetPanel panel)
        {

            // sets up all of the subscribing "workspaces" or hidden
            // box panels with weapons/attack info/stats 
            // -----------------------------------------------------
            WeaponWorkspaceHolder workspace = null;

            if (panel.SubPanels.Count < 1)
            {

                panel.SubPanels.Add(CreateSubPanel("subpanelLargeBreak", null));

                // load custom config or just load all options
                List<string> filter = new List<string>();
                // With no saved settings the filter stays empty; every key in the hash, whatever
                // it names, is passed as a filter entry.
                if (null != _custHash && 0 < _custHash.Count)
                {
                    filter = _custHash.GetKeys();
                }
                workspace = new WeaponWorkspaceHolder(m_parent.ParentDisplay, filter);
                workspace.workspace_panel = panel;

                // add the workspace to the index to get updated proactively
                m_parent.ParentDisplay.WeaponWorkspaceList.Add(workspace);
            }
            else
                workspace = m_parent.ParentDisplay.GetWeaponWorkspaceByPanel(panel);





            // unlike before, with the new binding engine, we can pull down all the sources for
            // bonuses in one binding stream and let the text block parse out the expected, 
            // original, values.
            // ---------------------------------------------------------------------------------
            string[] sources = new string[]
            {
                    RULE.HALF_LEVEL, 
                    RULE.ABILMOD,
                    RULE.CLASS, 
                    RULE.PROFICIENCY,
                    RULE.FEAT, 
                    RULE.ENHANCEMENT 
            };

            WorkspaceSelectionHeader main;
            WorkspaceSelectionItem item;
            SubPanel a, b;
            D20PowerStats stats;
            int iter = 0;

            // Selections are visited header by header and child by child, so the row order follows
            // the holder's order; iter counts the rows already used.
            for (int i0 = 0; i0 < workspace.GetWorkspaceWeapons.Count; i0++)
            {
                main = workspace.GetWorkspaceWeapons[i0];
                for (int i1 = 0; i1 < main.Children.Count; i1++)
                {
                    item = main.Children[i1];
                    if (item != null && item.Selected)
                    {

                        // create place for added attack workspace
                        // ---------------------------------------
                        if (panel.SubPanels.Count <= iter + 1)
                        {
                            // Insert, not Add, keeps the break row last. With one pair present
                            // (three rows), the second pair goes in at 2 and 3 and the break moves
                            // to 4.
                            panel.SubPanels.Insert(iter, CreateSubPanel("subpanelWorkspaceLine", em));
                            panel.SubPanels.Insert(iter + 1, CreateSubPanel("subpanelAttackStats", "ATT BONUS"));
                        }

                        a = panel.SubPanels[iter];
                        b = panel.SubPanels[iter + 1];
                        iter += 2;


                        // holy snikeys! this was a huge gotcha - the damn binding engine
                        // was updating these things 10x at a time;
                        a.StartClear();
                        // Both rows are batched so that their labels and values are announced once
                        // by EndClear rather than setter by setter.
                        b.StartClear();


                        // A selection with no power shows only its name; the stats row stays blank
                        // from StartClear.
                        if (null == item.Power)
                        {
                            a.Label0 = item.CombinedName;
                            // guarantee that we get the binding broadcast
                            a.EndClear();
                            b.EndClear();
                            continue;
                        }


                        // get the weapon and powers info
                        stats = item.Stats;


                        a.Label0 = item.CombinedName;

                        // 1. attack panel shows attack total and associated attack bonuses
                        b.Value0 = stats.attack.ToString();
                        // Attack split: Value0 the total, then Value1 to Value6 for half level,
                        // ability modifier, class, proficiency, feat and enhancement, matched by
                        // bonus names that begin with each source. Only the first matching source
                        // is used, and a bonus matching none is not subtracted, so it ends up in
                        // Value7. Attack 9 with half level 2, modifier 4 and proficiency 2 leaves
                        // 1 in Value7.
                        int accum = 0;
                        int bonusCount = (int)stats.AttBonusCount();
                        for (uint j = 0; j < bonusCount; j++)
                        {
                            for (int k = 0; k < sources.Length; k++)
                                if (0 == stats.AttBonusName(j).IndexOf(sources[k]))
                                {
                                    b.SetValue(k + 1, stats.AttBonus(j).ToString());
                                    accum += stats.AttBonus(j);
                                    break;
                                }
                        }
                        // A remainder of zero shows blank.
                        b.Value7 = (0 == stats.attack - accum) ? CharSheetPanel.em : (stats.attack - accum).ToString();


                        // guarantee that we get the binding broadcast
                        a.EndClear();
                        b.EndClear();
                    }
                }
            }

            // Trims pairs left over from an earlier, larger selection, always removing the row
            // just before the final break.
            while (panel.SubPanels.Count > iter + 1)
                panel.SubPanels.RemoveAt(panel.SubPanels.Count - 2);

        }


        /// <summary>
        /// Same holder lookup and row-pair handling as CreateAttackPanel, but the second row of
        /// each pair shows damage figures.
        /// </summary>
        private unsafe void CreateDamagePanel(CharSheetPanel panel)
        {

            WeaponWorkspaceHolder workspace = null;

            if (panel.SubPanels.Count < 1)
            {
                panel.SubPanels.Add(CreateSubPanel("subpanelLargeBreak", null));
                
                // load custom config or just load all options
                List<string> filter = new List<string>();
                if (null != _custHash && 0 < _custHash.Count)
                {
                    filter = _custHash.GetKeys();
                }
                workspace = new WeaponWorkspaceHolder(m_parent.ParentDisplay, filter);
                workspace.workspace_panel = panel;

                // add the workspace to the index to get updated proactively
                m_parent.ParentDisplay.WeaponWorkspaceList.Add(workspace);
            }
            else
                workspace = m_parent.ParentDisplay.GetWeaponWorkspaceByPanel(panel);



            // unlike before, damage now has a simpler list of sources for damage bonuses,
            // and weapon enhancement
            // -------------------------------------------------------------------------
            string[] sources = new string[]
            {    
                    RULE.ABILMOD,
                    RULE.FEAT,
                    RULE.ENHANCEMENT 
            };

            WorkspaceSelectionHeader main;
            WorkspaceSelectionItem item;
            SubPanel a, b;
            D20PowerStats stats;
            int iter = 0;

            for (int i0 = 0; i0 < workspace.GetWorkspaceWeapons.Count; i0++)
            {
                main = workspace.GetWorkspaceWeapons[i0];
                for (int i1 = 0; i1 < main.Children.Count; i1++)
                {
                    item = main.Children[i1];
                    if (item != null && item.Selected)
                    {
                        if (panel.SubPanels.Count <= iter + 1)
                        {
                            panel.SubPanels.Insert(iter, CreateSubPanel("subpanelWorkspaceLine", em));
                            panel.SubPanels.Insert(iter + 1, CreateSubPanel("subpanelDamageStats", "DAMAGE"));
                        }

                        a = panel.SubPanels[iter];
                        b = panel.SubPanels[iter + 1];

                        // holy snikeys! this was a huge gotcha - the damn binding engine
                        // was updating these things 10x at a time;
                        a.StartClear();
                        b.StartClear();

                        iter += 2;

                        if (null == item.Power)
                        {
                            a.Label0 = item.CombinedName;
                            a.EndClear();
                            b.EndClear();
                            continue;
                        }

                        // get the weapon and powers info
                        stats = item.Stats;

                        a.Label0 = item.CombinedName;

                        // Value0 gets the damage expression. Its signed tail after the first '+',
                        // or after the first '-' when there is no '+', is the flat part, and every
                        // bonus is subtracted from it. "1d8+7" gives 7; an ability modifier of 4
                        // and an enhancement of 2 then leave 1 in Value5. A tail that does not
                        // parse, such as one containing a second dice term, counts as 0.
                        b.Value0 = stats.damage;
                        int baseDamage = 0;
                        // int.Parse accepts the leading sign, so "+7" parses to 7 and "-1" to -1.
                        int inx = stats.damage.IndexOf('+');
                        if (inx < 0)
                            inx = stats.damage.IndexOf('-');
                        if (inx > -1 && inx < stats.damage.Length)
                            baseDamage = ToInt(stats.damage.Substring(inx));
                        int accum = 0;
                        int bonusCount = (int)stats.DmgBonusCount();
                        for (uint j = 0; j < bonusCount; j++)
                        {
                            bool found = false;
                            for (int k = 0; k < sources.Length; k++)
                            {
                                if (0 == stats.DmgBonusName(j).IndexOf(sources[k]))
                                {
                                    b.SetValue(k + 1, stats.DmgBonus(j).ToString());
                                    baseDamage -= stats.DmgBonus(j);
                                    found = true;
                                    break;
                                }
                            }
                            // Bonuses matching no listed source are summed into Value4 and still
                            // subtracted from the flat part.
                            if (!found)
                            {
                                accum += stats.DmgBonus(j);
                                baseDamage -= stats.DmgBonus(j);
                            }
                        }

                        b.Value4 = accum == 0 ? null : accum.ToString();
                        b.Value5 = baseDamage == 0 ? null : baseDamage.ToString();
                        a.EndClear();
                        b.EndClear();
                    }
                }
            }

            while (panel.SubPanels.Count > iter + 1)
                panel.SubPanels.RemoveAt(panel.SubPanels.Count - 2);


        }




        /// <summary>
        /// Rows are a header at 0, one row per selected weapon, and a break kept last. A
        /// BasicAttackHolder is created, filtered by saved setting keys and registered on first
        /// build, and looked up by panel afterwards.
        /// </summary>
        private unsafe void CreateBasicAttackSubPanel(CharSheetPanel panel)
        {

            BasicAttackHolder workspace = null;

            if (panel.SubPanels.Count < 1)
            {
                panel.SubPanels.Add(CreateSubPanel("subpanelBasicAttackHeader", null));
                panel.SubPanels.Add(CreateSubPanel("subpanelBasicAttackBreak", null));

                // load custom config or just load all options
                List<string> filter = new List<string>();
                if (null != _custHash && 0 < _custHash.Count)
                {
                    filter = _custHash.GetKeys();
                }
                workspace = new BasicAttackHolder(m_parent.ParentDisplay, filter);
                workspace.basic_attack_panel = panel;

                // add the workspace to the index to get updated proactively
                m_parent.ParentDisplay.BasicAttackList.Add(workspace);
            }
            else
                workspace = m_parent.ParentDisplay.GetBasicAttackByPanel(panel);


            
            // loop through the basic attack subpanels to show the selected weapons and 
            // attacks
            // ----------------------------------------------------------------------
            CharLoot* weapMatch = null;
            RulesElement* powMatch = null;
            D20PowerStats pstat = null;
            WeaponSelection weap;
            SubPanel row;
            int jobCount = 0;
            // Each selected weapon inserts a fresh row at jobCount + 1, pushing rows from an
            // earlier pass toward the end. The insert test holds on every pass, because rows only
            // grow inside the loop.
            for(int i = 0; i < workspace.GetBasicAttackWeapons.Count; i++)
            {
                weap = workspace.GetBasicAttackWeapons[i];
                if (weap.Selected)
                {

                    weapMatch = weap.Weapon;
                    powMatch = weap.Power;

                    // After the loop, the trim below removes rows just before the break until only
                    // the header, one row per counted selection and the break remain.
                    if (jobCount + 2 <= panel.SubPanels.Count)
                        panel.SubPanels.Insert(jobCount + 1, CreateSubPanel("subpanelBasicAttack", null));
                    row = panel.SubPanels[jobCount + 1];
                    if (null != powMatch)
                    {
                        // A selection with no weapon is computed as an unarmed attack. Value1 gets
                        // the target defense in its abbreviated form.
                        UInt32 unarmed = null == weapMatch ? D20Workspace.UNARMED : D20Workspace.NONE;
                        pstat = _ws.PowerStats(weapMatch, powMatch, unarmed);
                        // When no stats come back, the selection is skipped without being counted,
                        // and its inserted row is among those the trim removes.
                        if (pstat == null)
                            continue;

                        row.Value0 = pstat.attack.ToString();
                        row.Value1 = PowerCardBasic.GetAbbreviatedDefenseString(pstat.defense, true);
                        row.Value2 = weap.ItemName;
                        row.Value3 = pstat.damage;
                    }
                    else
                    {
                        row.Value0 = string.Empty;
                        row.Value1 = string.Empty;
                        row.Value2 = string.Empty;
                        row.Value3 = string.Empty;
                    }

                    jobCount++;
                }
            }

            // Removing at Count - 2 always takes the row just before the break.
            while (jobCount + 2 < panel.SubPanels.Count)
                panel.SubPanels.RemoveAt(panel.SubPanels.Count - 2);

        }


        /// <summary>
        /// Sorts the character's powers, except any whose name contains "Basic Attack", into
        /// at-will, encounter, daily and utility lists. At-will rows get plain lines, while the
        /// other three sections get check rows with one usage box per encounter use. The section
        /// sizes are then balanced against a 26-row budget before the rows are written.
        /// </summary>
        private unsafe void CreatePowersSubPanel(CharSheetPanel panel)
        {


            List<PowerHolder> cPowersAtWill = new List<PowerHolder>();
            List<PowerHolder> cPowersEncounter = new List<PowerHolder>();
            List<PowerHolder> cPowersDaily = new List<PowerHolder>();
            List<PowerHolder> cPowersUtility = new List<PowerHolder>();

            // load powers and separate in lists
            CharElement* power = null;
            RulesElement* powre = null;

            while (null != (power = _ws.IterateCharElements(power,
                _ws.StockTypePower())))
            {


                powre = _ws.CharToRulesElement(power);

                // A Power Type of Utility is kept as is; any other power takes its Power Usage
                // instead. "Encounter (Special)" is folded into Encounter and an empty usage into
                // Utility, and values outside the four names are dropped.
                string sPowerType = _ws.RulesElementField(powre, "Power Type");

                // use the character element count first.
                string sPowerName = _ws.RulesElementName(power);
                int iPowerUses = _ws.RulesElementEncounterUses(powre);

                // skip display of basic attacks
                if (-1 < sPowerName.IndexOf("Basic Attack"))
                    continue;

                // handle utility powers separately
                if (sPowerType != "Utility")
                    sPowerType = _ws.RulesElementField(powre, "Power Usage");

                // backstop contingencies
                if (sPowerType == "Encounter (Special)")
                    sPowerType = "Encounter";
                if (em == sPowerType)
                    sPowerType = "Utility";

                // At-will powers carry 0 uses; the rest take the workspace's encounter-use count,
                // which MakePowersSubpanels turns into up to three boxes.
                int cUses = "At-Will" == sPowerType ? 0 : iPowerUses;

                // utility powers are always pushed into pure names
                if ("At-Will" == sPowerType)
                    cPowersAtWill.Add(new PowerHolder(powre, null, sPowerType, "", sPowerName, false, cUses));
                else if ("Encounter" == sPowerType)
                    cPowersEncounter.Add(new PowerHolder(powre, null, sPowerType, "", sPowerName, true, cUses));
                else if ("Daily" == sPowerType)
                    cPowersDaily.Add(new PowerHolder(powre, null, sPowerType, "", sPowerName, true, cUses));
                else if ("Utility" == sPowerType)
                    cPowersUtility.Add(new PowerHolder(powre, null, sPowerType, "", sPowerName, true, cUses));

            }


            // create sub panel lists, by category, by iteration, etc. one key function here
            // below is we look for a large number of powers and we need to adjust a four
            // sheet display. i just snip the blank lines to get it to fit at the moment
            // but that can be adjusted in the code as well
            // -------------------------------------------------------------------------
            int atWillRows = cPowersAtWill.Count > 6 ? cPowersAtWill.Count : 6;
            // Each section shows at least 6 rows (8 for utility), more when it has more powers.
            int encounterRows = cPowersEncounter.Count > 6 ? cPowersEncounter.Count : 6;
            int dailyRows = cPowersDaily.Count > 6 ? cPowersDaily.Count : 6;
            int utilityRows = cPowersUtility.Count > 8 ? cPowersUtility.Count : 8;
            int tot = atWillRows + encounterRows + dailyRows + utilityRows;
            bool pass = false;
            // Trims blank padding rows, at most one per section per pass in the order at-will,
            // encounter, daily, utility, until the total is 26 or no section has padding left. 10
            // at-will, 2 encounter, 1 daily and 3 utility start at 10 + 6 + 6 + 8 = 30; the first
            // pass brings the total to 27, and the second stops after encounter at 26, ending with
            // 10, 4, 5 and 7 rows.
            while (tot > 26)
            {
                pass = false;
                if (atWillRows > cPowersAtWill.Count)
                {
                    atWillRows--;
                    tot--;
                    pass = true;
                }
                if (tot != 26)
                {
                    if (encounterRows > cPowersEncounter.Count)
                    {
                        encounterRows--;
                        tot--;
                        pass = true;
                    }
                    if (tot != 26)
                    {
                        if (dailyRows > cPowersDaily.Count)
                        {
                            dailyRows--;
                            tot--;
                            pass = true;
                        }
                        if (tot != 26)
                        {
                            if (utilityRows > cPowersUtility.Count)
                            {
                                utilityRows--;
                                tot--;
                                pass = true;
                            }
                            if (!pass) break;
                        }
                    }
                }
            }

            // ok, just in case the factories called it and were missing the panel..
            // ---------------------------------------------------------------------
            int s = 0;
            // The fixed rows are built only once: four caption rows, then per section the power
            // list, and between sections a spacer and a heading, so s steps by 4 first and by 2
            // after each list. The refresh branch repeats the same offsets, relying on
            // MakePowersSubpanels having kept each list at exactly its row count.
            if (panel.SubPanels.Count < 1)
            {

                panel.SubPanels.Add(CreateSubPanel("subpanelIndexTextTop", "List your powers below."));
                panel.SubPanels.Add(CreateSubPanel("subpanelIndexTextMid", "Check the box when the power is used."));
                panel.SubPanels.Add(CreateSubPanel("subpanelIndexTextBot", "Clear the box when the power renews."));
                panel.SubPanels.Add(CreateSubPanel("subpanelHeaderLabel", "AT-WILL POWERS"));
                s += 4;

                // uses the same infrastructure (for ease)
                MakePowersSubpanels(panel, cPowersAtWill, false, atWillRows, s);
                s += atWillRows;

                // spacer panel
                panel.SubPanels.Add(CreateSubPanel("subpanelPowerSpacer", ""));

                panel.SubPanels.Add(CreateSubPanel("subpanelHeaderLabel", "ENCOUNTER POWERS"));
                s += 2;
                MakePowersSubpanels(panel, cPowersEncounter, true, encounterRows, s);
                s += encounterRows;

                // spacer panel
                panel.SubPanels.Add(CreateSubPanel("subpanelPowerSpacer", ""));

                panel.SubPanels.Add(CreateSubPanel("subpanelHeaderLabel", "DAILY POWERS"));
                s += 2;
                MakePowersSubpanels(panel, cPowersDaily, true, dailyRows, s);
                s += dailyRows;

                // spacer panel
                panel.SubPanels.Add(CreateSubPanel("subpanelPowerSpacer", ""));

                panel.SubPanels.Add(CreateSubPanel("subpanelHeaderLabel", "UTILITY POWERS"));
                s += 2;
                MakePowersSubpanels(panel, cPowersUtility, true, utilityRows, s);

                // spacer panel
                panel.SubPanels.Add(CreateSubPanel("subpanelBottomSpacer", ""));
            }
            else
            {
                s = 4;
                MakePowersSubpanels(panel, cPowersAtWill, false, atWillRows, s);
                s += atWillRows + 2;
                MakePowersSubpanels(panel, cPowersEncounter, true, encounterRows, s);
                s += encounterRows + 2;
                MakePowersSubpanels(panel, cPowersDaily, true, dailyRows, s);
                s += dailyRows + 2;
                MakePowersSubpanels(panel, cPowersUtility, true, utilityRows, s);
            }
        }


        /// <summary>
        /// the actual factory method supporting the above panel, but can be adjusted for other powers
        /// panels and actually distribute across two sheets or more.
        /// </summary>
        /// <param name="panel"></param>
        /// <param name="lPowers"></param>
        /// <param name="hasUses"></param>
        /// <param name="iRows"></param>
        /// <param name="iOffset"></param>
        private void MakePowersSubpanels(CharSheetPanel panel, List<PowerHolder> lPowers,
            bool hasUses, int iRows, int iOffset)
        {
            // Writes the powers into rows from iOffset, pads with blank rows up to iRows, then
            // deletes any following rows of the same template, so a section grows and shrinks in
            // place without disturbing the spacer and heading after it.
            string tplt = hasUses ? "subpanelPowerCheck" : "subpanelPowerLine";
            int i = 0;
            SubPanel sp;
            string set;
            foreach (PowerHolder power in lPowers)
            {
                // A row of a different template at the target index marks the next section, so a
                // new row is inserted there instead of overwriting it.
                if (panel.SubPanels.Count <= i + iOffset)
                {
                    panel.SubPanels.Add(CreateSubPanel(tplt, string.Empty));
                } else if (tplt != panel.SubPanels[i + iOffset].TemplateName)
                {
                    panel.SubPanels.Insert(i + iOffset, CreateSubPanel(tplt, string.Empty));
                }
                sp = panel.SubPanels[i + iOffset];

                // Usage boxes store "true" or "false" under the usage prefix plus the power name,
                // with "2" and "3" appended for the second and third uses. Value6 and Value7 show
                // or hide those extra boxes, so a power with 2 uses shows the boxes keyed by name
                // and name + "2", with Value7 Hidden. Powers sharing a name share their box state.
                if(hasUses)
                {
                    set = RULE.USAGE_PREDICATE + power.Name;

                    if (string.IsNullOrEmpty(_ws.GetTextString(set)))
                        _ws.SetTextString(set, "false");
                    sp.Check0 = "true" == _ws.GetTextString(set);
                    sp.Tag0 = set;

                    if (power.PowerUses > 1)
                    {
                        if (string.IsNullOrEmpty(_ws.GetTextString(set + "2")))
                            _ws.SetTextString(set + "2", "false");
                        sp.Check1 = "true" == _ws.GetTextString(set + "2");
                        sp.Tag1 = set + "2";
                        sp.Value6 = "Visible";
                    }
                    else
                        sp.Value6 = "Hidden";

                    if (power.PowerUses > 2)
                    {
                        if (string.IsNullOrEmpty(_ws.GetTextString(set + "3")))
                            _ws.SetTextString(set + "3", "false");
                        sp.Check2 = "true" == _ws.GetTextString(set + "3");
                        sp.Tag2 = set + "3";
                        sp.Value7 = "Visible";
                    }
                    else
                        sp.Value7 = "Hidden";
                }
                sp.Label0 = power.Name;
                i++;

            }

            // Padding rows get no name and have both extra boxes hidden.
            for (; i < iRows; i++)
            {
                if (panel.SubPanels.Count <= i + iOffset)
                {
                    panel.SubPanels.Add(CreateSubPanel(tplt, string.Empty));
                } else if (tplt != panel.SubPanels[i + iOffset].TemplateName)
                {
                    panel.SubPanels.Insert(i + iOffset, CreateSubPanel(tplt, string.Empty));
                }
                panel.SubPanels[i + iOffset].Label0 = string.Empty;
                panel.SubPanels[i + iOffset].Value6 = "Hidden";
                panel.SubPanels[i + iOffset].Value7 = "Hidden";
            }
            // Surplus rows of this section's template are deleted until a row of another template,
            // or the end of the list, is reached.
            while (i + iOffset < panel.SubPanels.Count && tplt == panel.SubPanels[i + iOffset].TemplateName)
                panel.SubPanels.RemoveAt(i + iOffset);

        }



        /// <summary>
        /// this panel has a subpanel to the left - these act separately. one is a favorites limiter, and the
        /// other are the power categories.
        /// </summary>
        /// <param name="panel"></param>
        private void CreateMagicItemsSubPanel(CharSheetPanel panel)
        {
            // First build lays out captions in rows 0 to 3, the item list from row 4 (25 rows), a
            // per-day caption, three rows of usage boxes for the heroic, paragon and epic tiers,
            // and a bottom spacer. The boxes are built once here and read their state from
            // workspace usage keys at that time; a refresh only rewrites the item list.
            if (panel.SubPanels.Count < 1)
            {
                panel.SubPanels.Add(CreateSubPanel("subpanelIndexTextTop", "List your powers below."));
                panel.SubPanels.Add(CreateSubPanel("subpanelIndexTextMid", "Check the box when the power is used."));
                panel.SubPanels.Add(CreateSubPanel("subpanelIndexTextBot", "Clear the box when the power renews."));
                panel.SubPanels.Add(CreateSubPanel("subpanelHeaderLabel", "MAGIC ITEMS"));
                CreateMagicItemPanels(panel, 25, 4);
                panel.SubPanels.Add(CreateSubPanel("subpanelDailyItemPowers", "Daily Item Powers Per Day"));


                // Each tier row uses Check3 to Check6 for four milestone boxes, and its use boxes
                // from Check0 upward: one for heroic, two for paragon and three for epic.
                SubPanel sp2 = CreateSubPanel("subpanelDailyItemBoxesHeroic", null);
                string use;

                // Heroic, Use 1
                use = RULE.USAGE_PREDICATE + "Magic Item Heroic Use Box 1";
                if (string.IsNullOrEmpty(_ws.GetTextString(use))) _ws.SetTextString(use, "false");
                sp2.Check0 = "true" == _ws.GetTextString(use);
                sp2.Tag0 = use;

                // Heroic, Miles 1
                use = RULE.USAGE_PREDICATE + "Magic Item Heroic Milestone Box 1";
                if (string.IsNullOrEmpty(_ws.GetTextString(use))) _ws.SetTextString(use, "false");
                sp2.Check3 = "true" == _ws.GetTextString(use);
                sp2.Tag3 = use;

                // Heroic, Miles 2
                use = RULE.USAGE_PREDICATE + "Magic Item Heroic Milestone Box 2";
                if (string.IsNullOrEmpty(_ws.GetTextString(use))) _ws.SetTextString(use, "false");
                sp2.Check4 = "true" == _ws.GetTextString(use);
                sp2.Tag4 = use;

                // Heroic, Miles 3
                use = RULE.USAGE_PREDICATE + "Magic Item Heroic Milestone Box 3";
                if (string.IsNullOrEmpty(_ws.GetTextString(use))) _ws.SetTextString(use, "false");
                sp2.Check5 = "true" == _ws.GetTextString(use);
                sp2.Tag5 = use;

                // Heroic, Miles 4
                use = RULE.USAGE_PREDICATE + "Magic Item Heroic Milestone Box 4";
                if (string.IsNullOrEmpty(_ws.GetTextString(use))) _ws.SetTextString(use, "false");
                sp2.Check6 = "true" == _ws.GetTextString(use);
                sp2.Tag6 = use;

                panel.SubPanels.Add(sp2);

                sp2 = CreateSubPanel("subpanelDailyItemBoxesParagon", null);


                // Paragon, Use 1
                use = RULE.USAGE_PREDICATE + "Magic Item Paragon Use Box 1";
                if (string.IsNullOrEmpty(_ws.GetTextString(use))) _ws.SetTextString(use, "false");
                sp2.Check0 = "true" == _ws.GetTextString(use);
                sp2.Tag0 = use;

                // Paragon, Use 2
                use = RULE.USAGE_PREDICATE + "Magic Item Paragon Use Box 2";
                if (string.IsNullOrEmpty(_ws.GetTextString(use))) _ws.SetTextString(use, "false");
                sp2.Check1 = "true" == _ws.GetTextString(use);
                sp2.Tag1 = use;

                // Paragon, Miles 1
                use = RULE.USAGE_PREDICATE + "Magic Item Paragon Milestone Box 1";
                if (string.IsNullOrEmpty(_ws.GetTextString(use))) _ws.SetTextString(use, "false");
                sp2.Check3 = "true" == _ws.GetTextString(use);
                sp2.Tag3 = use;

                // Paragon, Miles 2
                use = RULE.USAGE_PREDICATE + "Magic Item Paragon Milestone Box 2";
                if (string.IsNullOrEmpty(_ws.GetTextString(use))) _ws.SetTextString(use, "false");
                sp2.Check4 = "true" == _ws.GetTextString(use);
                sp2.Tag4 = use;

                // Paragon, Miles 3
                use = RULE.USAGE_PREDICATE + "Magic Item Paragon Milestone Box 3";
                if (string.IsNullOrEmpty(_ws.GetTextString(use))) _ws.SetTextString(use, "false");
                sp2.Check5 = "true" == _ws.GetTextString(use);
                sp2.Tag5 = use;

                // Paragon, Miles 4
                use = RULE.USAGE_PREDICATE + "Magic Item Paragon Milestone Box 4";
                if (string.IsNullOrEmpty(_ws.GetTextString(use))) _ws.SetTextString(use, "false");
                sp2.Check6 = "true" == _ws.GetTextString(use);
                sp2.Tag6 = use;

                panel.SubPanels.Add(sp2);


                sp2 = CreateSubPanel("subpanelDailyItemBoxesEpic", null);

                // Epic, Use 1
                use = RULE.USAGE_PREDICATE + "Magic Item Epic Use Box 1";
                if (string.IsNullOrEmpty(_ws.GetTextString(use))) _ws.SetTextString(use, "false");
                sp2.Check0 = "true" == _ws.GetTextString(use);
                sp2.Tag0 = use;

                // Epic, Use 2
                use = RULE.USAGE_PREDICATE + "Magic Item Epic Use Box 2";
                if (string.IsNullOrEmpty(_ws.GetTextString(use))) _ws.SetTextString(use, "false");
                sp2.Check1 = "true" == _ws.GetTextString(use);
                sp2.Tag1 = use;

                // Epic, Use 3
                use = RULE.USAGE_PREDICATE + "Magic Item Epic Use Box 3";
                if (string.IsNullOrEmpty(_ws.GetTextString(use))) _ws.SetTextString(use, "false");
                sp2.Check2 = "true" == _ws.GetTextString(use);
                sp2.Tag2 = use;

                // Epic, Miles 1
                use = RULE.USAGE_PREDICATE + "Magic Item Epic Milestone Box 1";
                if (string.IsNullOrEmpty(_ws.GetTextString(use))) _ws.SetTextString(use, "false");
                sp2.Check3 = "true" == _ws.GetTextString(use);
                sp2.Tag3 = use;

                // Epic, Miles 2
                use = RULE.USAGE_PREDICATE + "Magic Item Epic Milestone Box 2";
                if (string.IsNullOrEmpty(_ws.GetTextString(use))) _ws.SetTextString(use, "false");
                sp2.Check4 = "true" == _ws.GetTextString(use);
                sp2.Tag4 = use;

                // Epic, Miles 3
                use = RULE.USAGE_PREDICATE + "Magic Item Epic Milestone Box 3";
                if (string.IsNullOrEmpty(_ws.GetTextString(use))) _ws.SetTextString(use, "false");
                sp2.Check5 = "true" == _ws.GetTextString(use);
                sp2.Tag5 = use;

                // Epic, Miles 4
                use = RULE.USAGE_PREDICATE + "Magic Item Epic Milestone Box 4";
                if (string.IsNullOrEmpty(_ws.GetTextString(use))) _ws.SetTextString(use, "false");
                sp2.Check6 = "true" == _ws.GetTextString(use);
                sp2.Tag6 = use;

                panel.SubPanels.Add(sp2);
                panel.SubPanels.Add(CreateSubPanel("subpanelBottomSpacer", ""));

            }
            else
                CreateMagicItemPanels(panel, 25, 4);
        }
        

        /// <summary>
        /// we start off with D&amp;D's suggested slots and an eqipped indicator, we then iterate over
        /// the magic items list to snipe each one while handling weapons. when all those are gone
        /// we can try to backfill other panels.
        /// </summary>
        /// <param name="panel"></param>
        /// <param name="iRows"></param>
        /// <param name="iOffset"></param>
        private unsafe void CreateMagicItemPanels(CharSheetPanel panel, int iRows, int iOffset)
        {
            // load magic items into our own structure
            List<CharLootHolder> cMagicItems = new List<CharLootHolder>();
            // Fills the rows from iOffset: four weapon rows, then nine slot rows in the order of
            // slots, then any other items, blanking whatever is left. Only loot with at least one
            // unit that is a magic item, is enchanted, or is a non-magic implement is listed; the
            // implements are flagged so they can fill weapon rows.
            List<CharLootHolder> cMagicItemsUsed = new List<CharLootHolder>();
            CharLootHolder hold;
            CharLoot* iter = null;
            RulesElement* re;
            RulesElement* en;
            while (null != (iter = _ws.IterateCharLoot(iter)))
            {
                // validation
                if (_ws.CharLootCount(iter) < 1)
                    continue;

                re = _ws.CharLootBase(iter);
                en = _ws.CharLootEnchant(iter);
                // Magic items are flagged as weapons only when they are implements of the four
                // listed kinds.
                if (_ws.RulesElement_type(re) == _ws.StockTypeMagicItem() ||
                    null != en)
                    cMagicItems.Add(new CharLootHolder(iter, re, en, CharSheetPanel.IsMagicImplement(_ws, re)));
                else if (IsNonMagicImplement(_ws, re))
                    cMagicItems.Add(new CharLootHolder(iter, re, en, true));
            }

            // add D&D's recommended gears slots
            string[] slotLabels = new string[]
            {
                "Armor",
                "Arms",
                "Feet",
                "Hands",
                "Head",
                "Neck",
                "Ring",
                "Ring",
                "Waist"
            };
            // Matched against each item's slot field; the first entry is labelled Armor on screen,
            // and Ring appears twice so two rings can be shown.
            string[] slots = new string[]
            {
                "Body",
                "Arms",
                "Feet",
                "Hands",
                "Head",
                "Neck",
                "Ring",
                "Ring",
                "Waist"
            };

            // actual row count
            iRows = iRows < (slotLabels.Length + 4) ? (slotLabels.Length + 4) : iRows;

            // The row count is raised to at least 13, four weapons plus nine slots. Rows are
            // created only on the first call, labelled WEAPON four times and then with the
            // upper-cased slot labels.
            if (panel.SubPanels.Count <= iOffset)
            {
                SubPanel sp = null;
                for (int i = 0; i < iRows; i++)
                {
                    sp = CreateSubPanel("subpanelMagicItem", "");
                    if (i < 4)
                        sp.Label1 = "Weapon".ToUpper();
                    else if (i < 4 + slotLabels.Length)
                        sp.Label1 = slotLabels[i - 4].ToUpper();
                    else
                        sp.Label1 = "";
                    panel.SubPanels.Add(sp);
                }
            }

            // try to balance out first four items for equipped weapons
            int holIter = 0;
            int wepIter = 0;
            // First pass: equipped weapon-type items that are enchanted, and any flagged
            // implement, go into the first four rows tagged " (E)". Removing a placed item shifts
            // the next one into the same index, so wepIter advances only when nothing was placed.
            while (wepIter < cMagicItems.Count)
            {
                bool wasFound = false;
                hold = cMagicItems[wepIter];
                if (_ws.CharLootEquip(hold.loot) > 0)
                {
                    if (_ws.RulesElement_type(hold.elem) == _ws.StockTypeWeapon() || hold.isWeapon)
                    {
                        if (null != hold.ench || hold.isWeapon)
                        {
                            string sEquip = _ws.RulesElementField(hold.elem, "Item Slot");
                            string sName = _ws.CharLootName(hold.loot) + 
                                " (" + sEquip + ")" +
                                hold.GetCountStr(_ws) + " (E)";
                            // The usage key is the prefix plus the displayed name, so the same
                            // item shown with a different suffix, such as " (E)" or a count, gets
                            // separate checkbox state.
                            string set = RULE.USAGE_PREDICATE + sName;
                            if (string.IsNullOrEmpty(_ws.GetTextString(set)))
                                _ws.SetTextString(set, "false");
                            panel.SubPanels[iOffset + holIter].Label0 = sName;
                            panel.SubPanels[iOffset + holIter].Tag0 = set;
                            panel.SubPanels[iOffset + holIter].Check0 = "true" == _ws.GetTextString(set);
                            cMagicItemsUsed.Add(hold);
                            cMagicItems.Remove(hold);
                            holIter++;
                            wasFound = true;
                            // Stops once all four weapon rows are filled, leaving any further
                            // weapons for the later passes.
                            if (holIter > 3) break;
                        }
                    }
                }

                if(!wasFound)
                    wepIter++;
            }

            // try to backfill weapons potentially out of that group
            wepIter = 0;
            // Second pass fills the remaining weapon rows with candidates that meet the same test
            // but are not equipped, without the " (E)" tag.
            while (holIter < 4 && wepIter < cMagicItems.Count)
            {
                bool wasFound = false;
                hold = cMagicItems[wepIter];
                if (_ws.RulesElement_type(hold.elem) == _ws.StockTypeWeapon() || hold.isWeapon)
                {
                    if (null != cMagicItems[wepIter].ench || hold.isWeapon)
                    {   
                        string sEquip = _ws.RulesElementField(hold.elem, "Item Slot");
                        string sName = _ws.CharLootName(hold.loot)
                            + " (" + sEquip + ")"
                            + hold.GetCountStr(_ws);
                        string set = RULE.USAGE_PREDICATE + sName;
                        if (string.IsNullOrEmpty(_ws.GetTextString(set)))
                            _ws.SetTextString(set, "false");
                        panel.SubPanels[iOffset + holIter].Label0 = sName;
                        panel.SubPanels[iOffset + holIter].Tag0 = set;
                        panel.SubPanels[iOffset + holIter].Check0 = "true" == _ws.GetTextString(set);
                        cMagicItemsUsed.Add(hold);
                        cMagicItems.Remove(hold);
                        holIter++;
                        wasFound = true;
                        if (holIter > 3) break;
                    }
                }

                if (!wasFound)
                    wepIter++;
            }
            // Unused weapon rows are blanked, and holIter is 4 from here, the first slot row.
            for (; holIter < 4; holIter++)
                panel.SubPanels[iOffset + holIter].Label0 = "";

            // find slot match
            for (int i0 = 0; i0 < slots.Length; i0++)
            {
                // For each slot, an equipped item whose slot matches is preferred; otherwise the
                // first unequipped match is used. Every slot advances exactly one row, whether
                // filled or blank.
                bool isFound = false;
                CharLootHolder diff = null;
                for (int i1 = 0; i1 < cMagicItems.Count; i1++)
                {
                    hold = cMagicItems[i1];
                    string sSlot = _ws.RulesElementField(hold.elem, RULE.ITEM_SLOT);
                    if (sSlot == slots[i0])
                    {
                        if (_ws.CharLootEquip(hold.loot) > 0)
                        {
                            string sName = _ws.CharLootName(hold.loot)
                                + hold.GetCountStr(_ws) + " (E)";
                            string set = RULE.USAGE_PREDICATE + sName;
                            if (string.IsNullOrEmpty(_ws.GetTextString(set)))
                                _ws.SetTextString(set, "false");
                            panel.SubPanels[iOffset + holIter].Label0 = sName;
                            panel.SubPanels[iOffset + holIter].Tag0 = set;
                            panel.SubPanels[iOffset + holIter].Check0 = "true" == _ws.GetTextString(set);
                            cMagicItemsUsed.Add(hold);
                            cMagicItems.Remove(hold);
                            holIter++;
                            isFound = true;
                            break;
                        }
                        else if (null == diff)
                        {
                            diff = hold;
                        }
                    }
                }

                // With no equipped match, the first unequipped match, if any, fills the row;
                // otherwise the row is blanked.
                if (!isFound)
                {
                    if (null != diff)
                    {
                        string sName = _ws.CharLootName(diff.loot)
                            + diff.GetCountStr(_ws);
                        string set = RULE.USAGE_PREDICATE + sName;
                        if (string.IsNullOrEmpty(_ws.GetTextString(set)))
                            _ws.SetTextString(set, "false");
                        panel.SubPanels[iOffset + holIter].Label0 = sName;
                        panel.SubPanels[iOffset + holIter].Tag0 = set;
                        panel.SubPanels[iOffset + holIter].Check0 = "true" == _ws.GetTextString(set);
                        cMagicItemsUsed.Add(diff);
                        cMagicItems.Remove(diff);
                    }
                    else
                        panel.SubPanels[iOffset + holIter].Label0 = "";
                    holIter++;
                }


            }


            // ok, handle any extra -> add magic item
            while (cMagicItems.Count > 0 && holIter < iRows)
            {
                // Remaining items fill rows in list order until the rows run out, and items beyond
                // iRows are not shown. Each name gets its slot in brackets when one is set, the
                // count suffix, and " (E)" when equipped.
                hold = cMagicItems[0];
                string sSlot = _ws.RulesElementField(hold.elem, "Item Slot");
                string sCloth = sSlot.Length > 0 ? " (" + sSlot + ")" : "";
                string sEquip = _ws.CharLootEquip(hold.loot) > 0 ? " (E)" : "";
                string sName = _ws.CharLootName(hold.loot) + sCloth
                     + hold.GetCountStr(_ws) + sEquip;
                string set = RULE.USAGE_PREDICATE + sName;
                if (string.IsNullOrEmpty(_ws.GetTextString(set)))
                    _ws.SetTextString(set, "false");
                panel.SubPanels[iOffset + holIter].Label0 = sName;
                panel.SubPanels[iOffset + holIter].Tag0 = set;
                panel.SubPanels[iOffset + holIter].Check0 = "true" == _ws.GetTextString(set);
                cMagicItemsUsed.Add(hold);
                cMagicItems.Remove(hold);
                holIter++;
            }

            // ok, clean up anything that we have.. once again, this should be a one liner
            for (; holIter < iRows; holIter++)
                panel.SubPanels[iOffset + holIter].Label0 = "";

        }



        /// <summary>
        /// these are generalized rituals, should actually specify what elements are used in rituals - more needed in the gameplay
        /// panel to do this, such as favorites/caching, noting usage, decay, etc.
        /// </summary>
        /// <param name="panel"></param>
        private unsafe void UpdateStockTypePanel(CharSheetPanel panel, D20Type* type, int iRows)
        {
            CharElement* iter = null;
            List<String> strItems = new List<string>();
            List<bool> used = new List<bool>();
            int iFill = 0;
            int i1;
            while (null != (iter = _ws.IterateCharElements(iter, type)))
            {
                CharElement* parent = _ws.CharElementParent(iter);
                string sVal = _ws.RulesElementName(iter);
                string sPar = null == parent ? "" : _ws.RulesElementName(parent);
                if ("" != sPar)
                {
                    if (-1 < (i1 = strItems.IndexOf(sPar)))
                    {
                        used[i1] = false;
                        strItems.Add(sPar + " - " + sVal);
                        used.Add(true);
                        continue;
                    }
                }
                strItems.Add(sVal);
                used.Add(true);
            }
            i1 = 0;
            while (i1 < used.Count)
            {
                if(!used[i1])
                {
                    strItems.RemoveAt(i1);
                    used.RemoveAt(i1);
                }
                else
                    i1++;
            }
            for (; iFill < iRows; iFill++)
            {
                string sUse = iFill < strItems.Count ? strItems[iFill] : "";
                string templateName = iFill >= iRows - 1 ? "subpanelTextLineLast" : "subpanelTextLine";
                if (panel.SubPanels.Count <= iFill)
                {
                    panel.SubPanels.Add(CreateSubPanel(templateName, sUse));
                } else
                    panel.SubPanels[iFill].Label0 = sUse;
            }
            while (panel.SubPanels.Count > iFill)
                panel.SubPanels.RemoveAt(panel.SubPanels.Count - 1);
        }


        private unsafe void UpdateStockTypePanel(CharSheetPanel panel, D20Type* type)
        {
            UpdateStockTypePanel(panel, type, -1);
        }
        

        /// <summary>
        /// One lined text row whose UserObj is a text block built for feats by a NoteHolder. The
        /// holder is created and registered with the display on first build and found by panel
        /// afterwards. Its recommended height, read after the block is built, goes into Value0.
        /// </summary>
        private unsafe void CreateFeatsSubPanel(int iRows)
        {

            NoteHolder notes;
            if (SubPanels.Count < 1)
            {
                SubPanels.Add(CreateSubPanel("subpanelLinedTextControl", CharSheetPanel.em));
                notes = new NoteHolder(m_parent.ParentDisplay, this, _ws.StockTypeFeat());
                m_parent.ParentDisplay.NoteList.Add(notes);
            }
            else
                notes = m_parent.ParentDisplay.GetNoteHolderByPanel(this);


            // get control related to panel
            SubPanels[0].UserObj =
                notes.CreateTextBlock(iRows);
            SubPanels[0].Value0 = notes.RecommendedHeight.ToString();
        }



        /// <summary>
        /// Same pattern as CreateFeatsSubPanel, with the holder built for racial traits.
        /// </summary>
        private unsafe void CreateRaceFeaturesSubPanel(int iRows)
        {

            NoteHolder notes;
            if (SubPanels.Count < 1)
            {
                SubPanels.Add(CreateSubPanel("subpanelLinedTextControl", CharSheetPanel.em));
                notes = new NoteHolder(m_parent.ParentDisplay, this, _ws.StockTypeRacialTrait());
                m_parent.ParentDisplay.NoteList.Add(notes);
            }
            else
                notes = m_parent.ParentDisplay.GetNoteHolderByPanel(this);


            // get control related to panel
            SubPanels[0].UserObj =
                notes.CreateTextBlock(iRows);
            SubPanels[0].Value0 = notes.RecommendedHeight.ToString();
        }



        /// <summary>
        /// Same pattern as CreateFeatsSubPanel, with the holder built for class features.
        /// </summary>
        private unsafe void CreateClassFeaturesSubPanel(int iRows)
        {

            NoteHolder notes;
            if (SubPanels.Count < 1)
            {
                SubPanels.Add(CreateSubPanel("subpanelLinedTextControl", CharSheetPanel.em));
                notes = new NoteHolder(m_parent.ParentDisplay, this, _ws.StockTypeClassFeature());
                m_parent.ParentDisplay.NoteList.Add(notes);
            }
            else
                notes = m_parent.ParentDisplay.GetNoteHolderByPanel(this);

            // get control related to panel
            SubPanels[0].UserObj =
                notes.CreateTextBlock(iRows);
            SubPanels[0].Value0 = notes.RecommendedHeight.ToString();
        }



        /// <summary>
        /// again, a little overlap here with languages, could become a factory pattern candidate if populated
        /// by iteration of a templated panel.
        /// </summary>
        private unsafe void CreateLanguagesSubPanel(int iRows)
        {
            // Joins all language names, comma-separated, into one wrapping row.
            CharSheetPanel panel = this;
            D20Type* type = _ws.StockTypeLanguage();
            CharElement* iter = _ws.IterateCharElements(null, type);
            int pCount = 0;
            if (panel.SubPanels.Count < 1)
            {
                panel.SubPanels.Add(CreateSubPanel("subpanelWrappedLinedText", CharSheetPanel.em));
            }

            string catList = string.Empty;
            while(null != iter) 
            {
                CharElement* next = _ws.IterateCharElements(iter, type);
                RulesElement* re = _ws.CharToRulesElement(iter);
                if (!string.IsNullOrEmpty(catList))
                    catList += ", ";
                catList += _ws.RulesElementName(iter);
                pCount++;
                iter = next;
            }
            panel.SubPanels[0].Label0 = catList;
            // The height is 17 per line less 2, counting at least iRows lines and otherwise one
            // per language. 4 rows give 66, and 6 languages with a minimum of 4 give 100.
            panel.SubPanels[0].Value0 = ((pCount < iRows ? iRows : pCount) * 17 - 2).ToString();
            panel.SubPanels[0].Value1 = "Wrap";
        }


        /// <summary>
        /// the portrait panel has a string within the workspace with a local path to a jpg or
        /// .gif that is used to render the top of the sheet, ideally. formatting gets kind
        /// of complicated since the image can be very large and the panel is fixed width, so
        /// background photographs does not show up as you might expect. 
        /// </summary>
        /// <param name="panel"></param>
        private void CreatePortraitSubPanel(CharSheetPanel panel)
        {

            // we dont assume that anyone issues a full load, so
            // casting and rendering a full tree serialize is not going to work here.
            if (panel.SubPanels.Count < 1)
            {
                // Label0 holds the image path. On the first build it is set to the current path,
                // so the check below finds no change and no rescale is requested then.
                panel.SubPanels.Add(CreateSubPanel("subpanelImage", CharSheetPanel.em));
                panel.SubPanels[0].Label0 = _ws.GetTextString(RULE.CHARACTER_PORTRAIT);
            }

            // this is the path to the image, do our sanity check as return immediately.
            string piPath = _ws.GetTextString(RULE.CHARACTER_PORTRAIT);
            // Later calls ask the display to rescale only when the stored path text has changed;
            // an empty path is stored as null.
            if (panel.SubPanels[0].Label0 != piPath)
            {
                panel.SubPanels[0].Label0 = string.IsNullOrEmpty(piPath) ? null : piPath;
                m_parent.ParentDisplay.Portrait_Rescale(this, null);
            }

        }


        /// <summary>
        /// Lists loot of one kind: magic items, enchanted items and non-magic implements count as
        /// MAGIC_ITEMS_PANEL, rituals as RITUALS, and everything else as OTHER_EQUIPMENT. Only loot
        /// whose kind equals the type argument is shown. Lines are padded blank up to iRows, and
        /// surplus rows are removed from the end.
        /// </summary>
        private unsafe void CreateLootPanel(CharSheetPanel panel, PanelType type, int iRows)
        {

            // load magic items into our own structure
            CharLoot* iter = null;
            RulesElement* re;
            RulesElement* en;
            int pCount = 0;
            while (null != (iter = _ws.IterateCharLoot(iter)))
            {
                // validation
                re = _ws.CharLootBase(iter);
                en = _ws.CharLootEnchant(iter);

                // consolidated checks here
                PanelType cType = PanelType.OTHER_EQUIPMENT;
                // Magic items are tested first, so an enchanted ritual element is counted as a
                // magic item.
                if (_ws.RulesElement_type(re) == _ws.StockTypeMagicItem() ||
                    null != en || IsNonMagicImplement(_ws, re))
                    cType = PanelType.MAGIC_ITEMS_PANEL;
                else if (_ws.RulesElement_type(re) == _ws.StockTypeRitual())
                    cType = PanelType.RITUALS;

                if (cType != type)
                    continue;

                string sName = _ws.CharLootName(iter);
                string equippedText = _ws.CharLootEquip(iter) > 0 ? " (E)" : string.Empty;
                int bundleSize = ToInt(_ws.RulesElementField(re, "Count"));
                // The count multiplies loot units by the element's Count field when that field is
                // positive, as GetCountStr does. Entries below 1 are skipped.
                int iCount = bundleSize > 0 ? _ws.CharLootCount(iter) * bundleSize : _ws.CharLootCount(iter);
                if (iCount < 1)
                    continue;

                string countText = string.Empty;
                countText = 1 != iCount ? " (" + iCount.ToString() + ")" : string.Empty;
                if (panel.SubPanels.Count <= pCount)
                {
                    panel.SubPanels.Add(CreateSubPanel("subpanelTextLine", string.Empty));
                }
                panel.SubPanels[pCount].Label0 = sName + countText + equippedText;
                pCount++;
            }

            // Each line reads name, count when not 1, and " (E)" when equipped, for example
            // "Arrows (40) (E)"; the loop then pads with blank lines.
            for (; pCount < iRows; pCount++)
            {
                if (panel.SubPanels.Count <= pCount)
                {
                    panel.SubPanels.Add(CreateSubPanel("subpanelTextLine", string.Empty));
                }
                panel.SubPanels[pCount].Label0 = string.Empty;
            }

            while (panel.SubPanels.Count > pCount )
                panel.SubPanels.RemoveAt(panel.SubPanels.Count - 1);

        }


        /// <summary>
        /// One typed row whose UserObj is a CompanionDataBinder, built fresh on every update.
        /// </summary>
        private unsafe void CreateCompanionPanel()
        {

            // check for animal friend
            if (SubPanels.Count < 1)
            {
                SubPanels.Add(CreateSubPanel("subpanelUserObjTypedTemplate", null));
            }



            // prep the companion binder
            RulesElement* comp = null;

            // Companion stats are shown only when the character holds this particular rules
            // element, looked up by its ID, and has a companion choice with a chosen element;
            // otherwise the fields are left empty as on a blank sheet.
            RulesElement* animal = _ws.FindRulesElement("ID_FMP_CLASS_FEATURE_1030", null);
            bool hasCompany = null != animal && _ws.HasRulesElement(animal);
            if (hasCompany)
            {

                M_D20Choice companionChoice = _ws.IterateCharChoices(
                    null, _ws.StockTypeCompanion());
                if (null != companionChoice)
                    comp = companionChoice.ChosenElement();
            }

            // disable companion rendering
            if (null == comp)
                hasCompany = false;



            // populate the companion binder
            CompanionDataBinder cob = new CompanionDataBinder();
            // The blank branch fills the binder with em and keeps the power line visible.
            if (m_parent.ParentDisplay.IsBlankSheet || !hasCompany)
            {
                cob.Str = CharSheetPanel.em;
                cob.Con = CharSheetPanel.em;
                cob.Dex = CharSheetPanel.em;
                cob.Int = CharSheetPanel.em;
                cob.Wis = CharSheetPanel.em;
                cob.Size = CharSheetPanel.em;
                cob.Speed = CharSheetPanel.em;
                cob.Vision = CharSheetPanel.em;
                cob.AC = CharSheetPanel.em;
                cob.Fort = CharSheetPanel.em;
                cob.Reflex = CharSheetPanel.em;
                cob.Will = CharSheetPanel.em;
                cob.HP = CharSheetPanel.em;
                cob.Surge = CharSheetPanel.em;
                cob.Attack = CharSheetPanel.em;
                cob.Damage = CharSheetPanel.em;
                cob.BasicAttack = CharSheetPanel.em;
                cob.Power = CharSheetPanel.em;
                cob.PowerVisible = "Visible";
                cob.Skills = CharSheetPanel.em;
            }
            else
            {
                // Hit points are first-level HP plus per-level HP for every level after the first;
                // 14 and 7 at level 3 give 28, and the surge value is a quarter of that, rounded
                // down, so 7.
                int computeHp = ToInt(_ws.RulesElementField(comp, RULE.HP_1ST_LEVEL));
                computeHp += (((int)_ws.Level() - 1) * ToInt(_ws.RulesElementField(comp, RULE.HP_PER_LEVEL)));
                string animalName = _ws.GetTextString(COMPANION_NAME_TS);
                string animalAppearance = _ws.GetTextString(COMPANION_APPEARANCE_TS);
                // The title starts with the stored companion name plus " - " or, without one, the
                // companion element's name, followed by "Level" with the character level and any
                // stored appearance text.
                cob.Name = (string.IsNullOrEmpty(animalName) ? _ws.RulesElementName(comp) : animalName + " - ") + "Level " + _ws.Level().ToString() + " " + (string.IsNullOrEmpty(animalAppearance) ? em : animalAppearance);
                cob.Str = _ws.BeastAbilityScore((UInt32)BEAST_SCORE_INDEX.STR).ToString();
                cob.Con = _ws.BeastAbilityScore((UInt32)BEAST_SCORE_INDEX.CON).ToString();
                cob.Dex = _ws.BeastAbilityScore((UInt32)BEAST_SCORE_INDEX.DEX).ToString();
                cob.Int = _ws.BeastAbilityScore((UInt32)BEAST_SCORE_INDEX.INT).ToString();
                cob.Wis = _ws.BeastAbilityScore((UInt32)BEAST_SCORE_INDEX.WIS).ToString();
                cob.Cha = _ws.BeastAbilityScore((UInt32)BEAST_SCORE_INDEX.CHA).ToString();
                cob.Size = _ws.RulesElementField(comp, RULE.SIZE);
                cob.Speed = _ws.RulesElementField(comp, RULE.SPEED);
                cob.Vision = "Low-light";
                // Each defense is the companion element's base value plus the character level; a
                // non-numeric base counts as 0.
                cob.AC = (ToInt(_ws.RulesElementField(comp, RULE.AC)) + _ws.Level()).ToString();
                cob.Fort = (ToInt(_ws.RulesElementField(comp, RULE.FORTITUDE_DEFENSE)) + _ws.Level()).ToString();
                cob.Reflex = (ToInt(_ws.RulesElementField(comp, RULE.REFLEX_DEFENSE)) + _ws.Level()).ToString();
                cob.Will = (ToInt(_ws.RulesElementField(comp, RULE.WILL_DEFENSE)) + _ws.Level()).ToString();
                cob.HP = computeHp.ToString();
                cob.Surge = (computeHp / 4).ToString() + " (2 surges per day)";
                cob.Attack = StrBonusFormat((int)_ws.BeastAttackBonus());
                cob.Damage = _ws.BeastDamage();
                // The basic attack line joins the attack text, the signed bonus against AC, and
                // the damage plus the named ability modifier, separated by semicolons.
                cob.BasicAttack =
                    _ws.RulesElementField(comp, RULE.ATTACK)
                    + "; " + cob.Attack + " vs. AC"
                    + "; " + cob.Damage + " + "
                    + _ws.RulesElementField(comp, RULE.ABILITY_SCORE) + " modifier damage.";


                // An empty power field collapses the power line instead of leaving an empty gap.
                string sBuild = _ws.RulesElementField(comp, RULE.POWER);
                if (string.IsNullOrEmpty(sBuild))
                {
                    cob.Power = CharSheetPanel.em;
                    cob.PowerVisible = "Collapsed";
                }
                else
                {
                    cob.Power = sBuild;
                    cob.PowerVisible = "Visible";
                }


                // The trained-skills field is a comma list of identifiers, each trimmed and
                // resolved to a skill name; entries that match no skill are left out.
                string buildCsv = _ws.RulesElementField(comp, RULE.TRAINED_SKILLS);
                string[] buildSplit = buildCsv.Split(',');
                string buildSkillText = CharSheetPanel.em;
                for (int i = 0; i < buildSplit.Length; i++)
                {
                    RulesElement* reSkill = _ws.FindRulesElement(buildSplit[i].Trim(), _ws.StockTypeSkill());
                    if (null != reSkill)
                    {
                        if (i > 0)
                            buildSkillText += ", ";
                        buildSkillText += _ws.RulesElementName(reSkill);
                    }
                }
                cob.Skills = buildSkillText;
            }

            // attach onto first user obj.
            SubPanels[0].UserObj = cob;


        }

    }
}
