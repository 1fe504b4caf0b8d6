/*
 * D20Char exposes a character's summary values as bindable properties. It reads them either from
 * the character currently in the workspace or, when FileInfo is set, by briefly loading that file
 * into the workspace and then restoring the previous character. Each setter goes through
 * UpdatePropertyValue, and the setters for name, race, class and portrait pass callbacks that
 * rebuild the description and thumbnail. AbilityLeveling walks the workspace's ability-increase
 * choices and builds WPF combo boxes for them, two to a level. Companion and its subclasses wrap a
 * companion choice: they list its open options, write the selection back to the workspace, refresh
 * the stat block and call a selector callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using DataBinding;
using D20RulesEngine;

namespace RulesEngineCommon
{
    /// <summary>
    /// Wrapper around a D20 character, backed either by the loaded workspace or a LocalFileInfo.
    /// User interface is expected to bind to this object, not the underlying workspace (or anything
    /// related to the workspace).
    /// </summary>
    public class D20Char : RulesEnginePropertyWrapperBase
    {
        /// <summary>
        /// A null FileInfo means values come from the character already loaded in the workspace.
        /// Any non-null FileInfo means they come from that file.
        /// </summary>
        public bool IsBackedByRulesEngine { get { return FileInfo == null; } }

        /// <summary>
        /// In the file-backed case, the current workspace character is snapshotted, the file is
        /// light-loaded and read, and the snapshot is restored in the finally block. The workspace
        /// gets its character back even if the load or the read throws. LoadSucceeded is assigned
        /// only on this path.
        /// </summary>
        protected override void UpdateInternal()
        {
            if (IsBackedByRulesEngine)
            {
                UpdateProperties();
            }
            else 
            {
                // The snapshot has to be taken before LoadLight, because the load replaces the
                // workspace content that Restore later puts back.
                CharSave snap = Workspace.Preserve();
                try
                {
                    // The assignment records the load result for binding and also gates the read.
                    // After a failed load every property keeps its previous value.
                    if (LoadSucceeded = Workspace.LoadLight(FileInfo.filename))
                    {
                        UpdateProperties();
                    }
                }
                finally
                {
                    Workspace.Restore(snap);
                }
            }
        }

		/// <summary>
		/// Stays false until a file-backed update assigns it, so a workspace-backed character
		/// reports false.
		/// </summary>
		private bool loadSucceeded;
		/// <summary>
		/// Distinguish between a load with a corrupt main file (from FileInfo) or an hg db and
		/// runtime-exported file in newer (> 1010) version.
		/// </summary>
		public bool LoadSucceeded
		{
			get
			{
				return loadSucceeded;
			}
			set
			{
				UpdatePropertyValue("LoadSucceeded", ref loadSucceeded, value);
			}
		}

        /// <summary>
        /// Reads every displayed value in one pass. Name, portrait, level, race and class are read
        /// first, and the explicit UpdateDescription and UpdateThumbnail calls then rebuild both
        /// from those values whether or not the setter callbacks ran. The thumbnail callbacks are
        /// skipped while SuspendDirty is set.
        /// </summary>
        private unsafe void UpdateProperties()
        {
            Name = Builder.Workspace.GetTextString("Name");
            CharacterPortrait = Builder.Workspace.GetTextString("Character Portrait");
            Level = Builder.Workspace.Level();
            Race = RulesEngineValueHelpers.GetTypeStringValue(Builder.Workspace, Builder.Workspace.StockTypeRace());
            Class = RulesEngineValueHelpers.GetTypeStringValue(Builder.Workspace, Builder.Workspace.StockTypeClass());
            UpdateDescription();
            UpdateThumbnail();
            PlayerName = Workspace.GetTextString("Player");
            // Paragon path, destiny, gender, alignment and deity are taken as the first element of
            // their stock type, not as text strings.
            PathName = BasicUtils.GetFirstOfStockType(Workspace, Workspace.StockTypeParagonPath());
            DestinyName = BasicUtils.GetFirstOfStockType(Workspace, Workspace.StockTypeEpicDestiny());
            // Stored as the comma-formatted text of the "Experience Points" string, not as a
            // number.
            TotalXP = StringHelpers.CommaFormat(Workspace.GetTextString("Experience Points"));
			Size = Workspace.GetTextString("Size");
			Age = Workspace.GetTextString("Age");
            Gender = BasicUtils.GetFirstOfStockType(Workspace, Workspace.StockTypeGender());
			Height = Workspace.GetTextString("Height");
			Weight = Workspace.GetTextString("Weight");
            Alignment = BasicUtils.GetFirstOfStockType(Workspace, Workspace.StockTypeAlignment());
            Deity = BasicUtils.GetFirstOfStockType(Workspace, Workspace.StockTypeDeity());
			Company = Workspace.GetTextString("Company");
			RpgaNumber = Workspace.GetTextString("RPGA");
        }

        /// <summary>
        /// Example: Race "Elf", Class "Wizard", Level 3 gives "Elf Wizard 3". String.Format writes
        /// a null race or class as empty, so a missing race gives " Wizard 3".
        /// </summary>
        private void UpdateDescription()
        {
            Description = String.Format("{0} {1} {2}", Race, Class, Level);
        }

        private string _playerName;
        /// <summary>
        /// The attribute's Name matches the text string key that UpdateProperties reads for this
        /// property. Properties marked this way below follow the same pairing.
        /// </summary>
        [TextStringPropertyStorage(Name="Player")]
        public string PlayerName
        {
            get
            {
                return _playerName;
            }
            set
            {
                UpdatePropertyValue("PlayerName", ref _playerName, value);
            }
        }

        private string _pathName;
        /// <summary>
        /// Marked as type-string storage. It is filled from the first element of the paragon path
        /// stock type.
        /// </summary>
        [TypeStringPropertyStorage]
        public string PathName
        {
            get
            {
                return _pathName;
            }
            set
            {
                UpdatePropertyValue("PathName", ref _pathName, value);
            }
        }

        private string _destinyName;
        [TypeStringPropertyStorage]
        public string DestinyName
        {
            get
            {
                return _destinyName;
            }
            set
            {
                UpdatePropertyValue("DestinyName", ref _destinyName, value);
            }
        }

        private string _totalXP;
        [TextStringPropertyStorage(Name="Experience Points")]
        public string TotalXP
        {
            get
            {
                return _totalXP;
            }
            set
            {
                UpdatePropertyValue("TotalXP", ref _totalXP, value);
            }
        }

        private string _size;
        [TextStringPropertyStorage(Name="Size")]
        public string Size
        {
            get
            {
                return _size;
            }
            set
            {
                UpdatePropertyValue("Size", ref _size, value);
            }
        }

        private string _age;
        [TextStringPropertyStorage(Name = "Age")]
        public string Age
        {
            get
            {
                return _age;
            }
            set
            {
                UpdatePropertyValue("Age", ref _age, value);
            }
        }

        private string _gender;
        [TypeStringPropertyStorage]
        public string Gender
        {
            get
            {
                return _gender;
            }
            set
            {
                UpdatePropertyValue("Gender", ref _gender, value);
            }
        }

        private string _height;
        [TextStringPropertyStorage(Name = "Height")]
        public string Height
        {
            get
            {
                return _height;
            }
            set
            {
                UpdatePropertyValue("Height", ref _height, value);
            }
        }

        private string _weight;
        [TextStringPropertyStorage(Name = "Weight")]
        public string Weight
        {
            get
            {
                return _weight;
            }
            set
            {
                UpdatePropertyValue("Weight", ref _weight, value);
            }
        }

        private string _alignment;
        [TypeStringPropertyStorage]
        public string Alignment
        {
            get
            {
                return _alignment;
            }
            set
            {
                UpdatePropertyValue("Alignment", ref _alignment, value);
            }
        }

        private string _deity;
        [TypeStringPropertyStorage]
        public string Deity
        {
            get
            {
                return _deity;
            }
            set
            {
                UpdatePropertyValue("Deity", ref _deity, value);
            }
        }

        private string _company;
        [TextStringPropertyStorage(Name="Company")]
        public string Company
        {
            get
            {
                return _company;
            }
            set
            {
                UpdatePropertyValue("Company", ref _company, value);
            }
        }

        private string _rpgaNumber;

        [TextStringPropertyStorage(Name="RPGA")]
        public string RpgaNumber
        {
            get { return _rpgaNumber; }
            set { UpdatePropertyValue("RpgaNumber", ref _rpgaNumber, value); }
        }

		private BitmapImage _image;
		public BitmapImage Image
		{
			get
			{
				return _image;
			}
			set
			{
				UpdatePropertyValue("Image", ref _image, value);
			}
		}
        
        private string _name;
        /// <summary>
        /// Name, Race and Class are the only properties flagged RequiresUpdate. Name also refreshes
        /// the thumbnail through its change callback.
        /// </summary>
        [TextStringPropertyStorage(RequiresUpdate = true)]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                UpdatePropertyValue("Name", ref _name, value, (c) => UpdateThumbnailUnlessUpdating());
            }
        }

        private string _race;
        [TypeStringPropertyStorage(RequiresUpdate = true)]
        public string Race
        {
            get
            {
                return _race;
            }
            set
            {
                // The description is rebuilt before the thumbnail. The default portrait is chosen
                // from the race and class pair, so either one changing can change the image.
                UpdatePropertyValue("Race", ref _race, value, (c) =>
                {
                    UpdateDescription();
                    UpdateThumbnailUnlessUpdating();
                });
            }
        }

        private uint _level;
        /// <summary>
        /// Has no storage attribute and only a protected setter, so outside derived classes it
        /// changes only through UpdateProperties.
        /// </summary>
        public uint Level
        {
            get
            {
                return _level;
            }
            protected set
            {
                UpdatePropertyValue("Level", ref _level, value);
            }
        }

        private string _class;
        [TypeStringPropertyStorage(RequiresUpdate = true)]
        public string Class
        {
            get
            {
                return _class;
            }
            set
            {
                UpdatePropertyValue("Class", ref _class, value, (c) =>
                {
                    UpdateDescription();
                    UpdateThumbnailUnlessUpdating();
                });
            }
        }

        private string portrait;
        [TextStringPropertyStorage(Name = "Character Portrait")]
        public string CharacterPortrait
        {
            get
            {
                return portrait;
            }
            set
            {
                // A new portrait path can replace the default race/class image, so the thumbnail
                // is recomputed unless an update is in progress.
                UpdatePropertyValue("CharacterPortrait", ref portrait, value, (c) => UpdateThumbnailUnlessUpdating());
            }
        }

        private void UpdateThumbnailUnlessUpdating()
        {
            // Updating the thumbnail repeatedly during updates is dumb.
            if (!SuspendDirty)
            {
                UpdateThumbnail();
            }
        }

		private string _desc;
		public string Description
		{
			get
			{
				return _desc;
			}
			set
			{
				UpdatePropertyValue("Description", ref _desc, value);
			}
		}

        private LocalFileInfo _info;
        /// <summary>
        /// Filename is computed from FileInfo, so changing FileInfo invalidates "Filename" as well.
        /// </summary>
        [InvalidatePropertyStorage(PropertyToInvalidate = "Filename")]
        public LocalFileInfo FileInfo
        {
            get
            {
                return _info;
            }
            set
            {
                UpdatePropertyValue("FileInfo", ref _info, value);
            }
        }

        /// <summary>
        /// For a file-backed character this is the LocalFileInfo filename. Otherwise it is the
        /// workspace's "Character Save File" text string.
        /// </summary>
        public string Filename
        {
            get
            {
                if (_info != null)
                {
                    return _info.filename;
                }
                return Workspace.GetTextString("Character Save File");
            }
        }

		/// <summary>
		/// Sets the character's thumbnail based on the set in char ui, or the default for the class/race combination.
		/// </summary>
		private void UpdateThumbnail()
		{
			// A set portrait is tried first as an image URI. If the portrait is null or produces
			// no image, the default portrait for the race and class is used. That lookup is passed
			// true when the character is file-backed.
			BitmapImage img = null;
			if (CharacterPortrait != null)
			{
				img = ImageHelpers.ImageFromUri(CharacterPortrait);
			}
			if (img == null)
			{
				img = RulesEngineValueHelpers.GetImage(RulesEngineValueHelpers.GetDefaultPortraitName(Race, Class), !IsBackedByRulesEngine);
			}
			Image = img;
		}
    }

    /// <summary>
    /// Holds a file name and block name. An empty block name is stored as "Main"; a null one is
    /// kept as null.
    /// </summary>
    public class LocalFileInfo
    {
        public string filename;
        public string blockname;
        public LocalFileInfo(string fn, string bn)
        {
            filename = fn;
            blockname = (bn == "") ? "Main" : bn;
        }
    }

    public class AbilityChoiceInfo
    {
        public System.Windows.Controls.ComboBox box;
        public M_D20Choice ch;
        public AbilityChoiceInfo(System.Windows.Controls.ComboBox _box, M_D20Choice _ch)
        {
            box = _box;
            ch = _ch;
        }
    }

    public class AbilityLeveling
    {
        /// <summary>
        /// Resumes iterating after ch, or from the start when ch is null, and stops at the first
        /// choice whose English type name starts with the prefix. It returns null when the choices
        /// run out. Example: with companion false the prefix is "Ability Increase", so "Companion
        /// Ability Increase" choices are skipped.
        /// </summary>
        public static unsafe M_D20Choice GetNextAbilityIncrease(D20Workspace ws, M_D20Choice ch, bool companion)
        {
            string typePrefix = (companion) ? "Companion Ability Increase" : "Ability Increase";

            while ((ch = ws.IterateCharChoices(ch)) != null)
            {
                string typeName = ch.type_english;
                // The length check keeps Substring from throwing on type names shorter than the
                // prefix. The comparison is ordinal and case-sensitive.
                if (typeName.Length >= typePrefix.Length && typeName.Substring(0, typePrefix.Length) == typePrefix)
                {
                    break;
                }
            }
            return ch;
        }

        /// <summary>
        /// Lists only options that are legal and not already selected. The selected index is the
        /// chosen element's position within that filtered list, or -1 if it is not in it. Example:
        /// A legal, B illegal, C legal and chosen gives [A, C] with SelectedIndex 1.
        /// </summary>
        public static unsafe System.Windows.Controls.ComboBox AbilityChoice(D20Workspace ws, M_D20Choice ch, System.Windows.Controls.SelectionChangedEventHandler handler)
        {
            ObservableList<string> available_choices = new ObservableList<string>();
            System.Windows.Controls.ComboBox cb = new System.Windows.Controls.ComboBox();
            int sele_index = -1;

            cb.Width = 85;
            cb.Margin = new System.Windows.Thickness(0, 0, 5, 0);

            for (uint i = 0; i < ch.choice_count; i++)
            {
                RulesElement* element_ptr = ch.ChoiceElement(i);

                if (ch.Legal(i) && !ch.Selected(i))
                {
                    if (element_ptr == ch.ChosenElement())
                        sele_index = available_choices.Count;

                    available_choices.Add(ws.RulesElementName(element_ptr));
                }
            }

            // The Tag carries the choice so the handler can recover it from the sender.
            cb.Tag = ch;
            cb.ItemsSource = available_choices;
            cb.SelectedIndex = sele_index;
            // The handler is attached after SelectedIndex is set, so the initial selection does
            // not raise it.
            if (handler != null)
                cb.SelectionChanged += handler;

            return cb;
        }

        /// <summary>
        /// Clears the panel and assigns a new list through ref, so the caller's list is replaced.
        /// Each row shows the first increase's level number and two combo boxes.
        /// </summary>
        public static void LevelChoices(D20Workspace ws, System.Windows.Controls.StackPanel LevelUpChoices, ref List<AbilityChoiceInfo> ability_choices, System.Windows.Controls.SelectionChangedEventHandler handler, bool companion)
        {
            M_D20Choice ch = null;
            LevelUpChoices.Children.Clear();
            ability_choices = new List<AbilityChoiceInfo>();

            while ((ch = GetNextAbilityIncrease(ws, ch, companion)) != null)
            {
                System.Windows.Controls.StackPanel stack_panel = new System.Windows.Controls.StackPanel();
                stack_panel.Orientation = System.Windows.Controls.Orientation.Horizontal;

                System.Windows.Controls.TextBlock level_num = new System.Windows.Controls.TextBlock();
                level_num.Text = "Level " + ch.LevelNum().ToString();
                level_num.Width = 45;
                level_num.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                System.Windows.Controls.StackPanel combos = new System.Windows.Controls.StackPanel();
                combos.Orientation = System.Windows.Controls.Orientation.Horizontal;

                System.Windows.Controls.ComboBox cb = AbilityChoice(ws, ch, handler);
                combos.Children.Add(cb);
                ability_choices.Add(new AbilityChoiceInfo(cb, ch));

                // The second increase is taken from the same iteration, so each row holds two
                // consecutive increases. The outer loop then resumes after the second one.
                ch = GetNextAbilityIncrease(ws, ch, companion);
                cb = AbilityChoice(ws, ch, handler);
                combos.Children.Add(cb);
                ability_choices.Add(new AbilityChoiceInfo(cb, ch));

                stack_panel.Children.Add(level_num);
                stack_panel.Children.Add(combos);

                LevelUpChoices.Children.Add(stack_panel);
            }
        }
    }

    /// <summary>
    /// Base for bindable companions. It raises PropertyChanged itself and keeps the workspace, the
    /// choice and a selection callback.
    /// </summary>
    public abstract class Companion : System.ComponentModel.INotifyPropertyChanged
    {
        public  event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying to a local means a handler removed between the null check and the call does
            // not leave a null delegate to invoke.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        public ObservableList<string> CompanionTypes { get; set; }

        public unsafe string SelectedType
        {
            get
            {
                // Returns the chosen element's name, or an empty string when nothing is chosen.
                RulesElement* ce = ch.ChosenElement();
                if ((IntPtr)ce != IntPtr.Zero)
                    return ws.RulesElementName(ce);
                return "";
            }
            set
            {
                // Sets the choice by name in the workspace, refreshes the stat block if there is
                // one, calls the selector, and then raises the change notification.
                ch.Choose(ws, value);
                if (StatBlock != null)
                    StatBlock.Update(ws, ch.ChosenElement());
                Ping();
                OnPropertyChanged("SelectedType");
            }
        }

        protected void Ping()
        {
            // The selector callback is optional and is called only when one was supplied.
            if (selector != null)
                selector();
        }

        public D20Workspace ws;
        public M_D20Choice ch;
        public delegate void dCompSelected();
        public dCompSelected selector;

        public CompanionStatBlock StatBlock { get; set; }

        /// <summary>
        /// CompanionTypes is built once here from the legal, unselected options. Later changes to
        /// the choice do not rebuild it.
        /// </summary>
        public unsafe Companion(D20Workspace _ws, M_D20Choice _ch, dCompSelected _selector)
        {
            ws = _ws;
            ch = _ch;
            selector = _selector;

            ObservableList<string> list = new ObservableList<string>();

            for (uint i = 0; i < ch.choice_count; i++)
            {
                if (ch.Legal(i) && !ch.Selected(i))
                {
                    RulesElement* element_ptr = ch.ChoiceElement(i);
                    string choice_name = ws.RulesElementName(element_ptr);
                    list.Add(choice_name);
                }
            }

            CompanionTypes = list;
        }
    }

    public class BeastCompanion : Companion
    {
        public unsafe string Name
        {
            get
            {
                // The name is stored in the workspace as a text string, not in this object.
                return ws.GetTextString(BeastBlock.COMPANION_NAME_TS);
            }
            set
            {
                // Writes to the workspace, notifies, refreshes the stat block and pings. StatBlock
                // must already be set, which the constructor guarantees.
                ws.SetTextString(BeastBlock.COMPANION_NAME_TS, value);
                OnPropertyChanged("Name");
                StatBlock.Update(ws, ch.ChosenElement());
                Ping();
            }
        }
        public unsafe string Appearance
        {
            get
            {
                return ws.GetTextString(BeastBlock.COMPANION_APPEARANCE_TS);
            }
            set
            {
                ws.SetTextString(BeastBlock.COMPANION_APPEARANCE_TS, value);
                OnPropertyChanged("Appearance");
                StatBlock.Update(ws, ch.ChosenElement());
                Ping();
            }
        }
        public unsafe string Description
        {
            get
            {
                RulesElement* ce = ch.ChosenElement();
                // Carriage returns are removed and the text is trimmed. An empty string is
                // returned when nothing is chosen.
                if ((IntPtr)ce != IntPtr.Zero)
                    return ws.RulesElementDescription(ce).Replace("\r", "").Trim();
                return "";
            }
        }

        List<AbilityChoiceInfo> ability_choices;

        public System.Windows.Controls.StackPanel _levelupchoices;
        public System.Windows.Controls.StackPanel LevelUpChoices
        {
            get
            {
                return _levelupchoices;
            }
            set
            {
                _levelupchoices = value;
                OnPropertyChanged("LevelUpChoices");
            }
        }

        public unsafe BeastCompanion(D20Workspace _ws, M_D20Choice _ch, System.Windows.Controls.SelectionChangedEventHandler handler, dCompSelected _selector)
            : base(_ws, _ch, _selector)
        {
            // The stat block is built from the currently chosen element. The level-up panel is
            // then filled with companion ability increases, since companion is passed as true.
            StatBlock = new BeastBlock(_ws, _ch.ChosenElement());

            LevelUpChoices = new System.Windows.Controls.StackPanel();
            AbilityLeveling.LevelChoices(_ws, LevelUpChoices, ref ability_choices, handler, true);
        }
    }

    public class Familiar : Companion
    {
        /// <summary>
        /// Hides the base property with a typed FamiliarBlock. The getter uses "as", so it returns
        /// null if the base holds a different block type.
        /// </summary>
        new public FamiliarBlock StatBlock { get { return base.StatBlock as FamiliarBlock; } set { base.StatBlock = value; } }

        public unsafe Familiar(D20Workspace _ws, M_D20Choice _ch, dCompSelected _selector)
            : base(_ws, _ch, _selector)
        {
            StatBlock = new FamiliarBlock(_ws, _ch.ChosenElement());
        }
    }
}
