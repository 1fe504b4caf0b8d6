/*
 * Holds one adventure log record as a set of string fields. Each setter stores its value and then
 * raises a change notification under the property's own name. One constructor rebuilds an entry
 * from a stored id and its plain text, another starts an empty entry for a workspace, and a
 * parameterless one sets nothing.
 */
namespace D20RulesEngine
{
    /// <summary>
    /// Experience, gold and level values are plain strings, so nothing here keeps XPTotal equal to
    /// XPStart plus XPGain, or GPTotal equal to GPStart plus GPDelta; callers must keep those
    /// figures consistent.
    /// </summary>
    public class AdventureLogEntry : JournalEntry
    {
        private string _notes;
        private string _region;
        private string _treasure;
        private string _xpStart;
        private string _xpGain;
        private string _xpTotal;
        private string _gpStart;
        private string _gpDelta;
        private string _gpTotal;
        private string _levelAtEnd;

        /// <summary>
        /// The id-based constructor fills this from the record's plain text; every other field
        /// starts empty.
        /// </summary>
        public string Notes
        {
            get { return _notes; }
            set
            {
                _notes = value;
                OnPropertyChanged("Notes");
            }
        }

        public string Region
        {
            get { return _region; }
            set
            {
                _region = value;
                OnPropertyChanged("Region");
            }
        }

        public string Treasure
        {
            get { return _treasure; }
            set
            {
                _treasure = value;
                OnPropertyChanged("Treasure");
            }
        }

        public string XPStart
        {
            get { return _xpStart; }
            set
            {
                _xpStart = value;
                OnPropertyChanged("XPStart");
            }
        }

        public string XPGain
        {
            get { return _xpGain; }
            set
            {
                _xpGain = value;
                OnPropertyChanged("XPGain");
            }
        }

        public string XPTotal
        {
            get { return _xpTotal; }
            set
            {
                _xpTotal = value;
                OnPropertyChanged("XPTotal");
            }
        }

        public string GPStart
        {
            get { return _gpStart; }
            set
            {
                _gpStart = value;
                OnPropertyChanged("GPStart");
            }
        }

        public string GPDelta
        {
            get { return _gpDelta; }
            set
            {
                _gpDelta = value;
                OnPropertyChanged("GPDelta");
            }
        }

        public string GPTotal
        {
            get { return _gpTotal; }
            set
            {
                _gpTotal = value;
                OnPropertyChanged("GPTotal");
            }
        }

        public string LevelAtEnd
        {
            get { return _levelAtEnd; }
            set
            {
                _levelAtEnd = value;
                OnPropertyChanged("LevelAtEnd");
            }
        }

        /// <summary>
        /// Builds an entry for an existing record: the id goes to the base, and every field other
        /// than Notes is set to an empty string rather than left null.
        /// </summary>
        public AdventureLogEntry(D20Workspace ws, string id, string plainText)
            : base(ws, id)
        {
            // The entry keeps the record it was read from, so edits and deletes reach that record.
            entryId = "NOTE_" + id;
            // Assigns the backing fields directly, so no change notifications fire while the
            // object is being built.
            _notes = plainText;
            _region = "";
            _treasure = "";
            _xpStart = "";
            _xpGain = "";
            _xpTotal = "";
            _gpStart = "";
            _gpDelta = "";
            _gpTotal = "";
            _levelAtEnd = "";
        }

        /// <summary>
        /// Leaves every field null, unlike the other two constructors.
        /// </summary>
        public AdventureLogEntry()
            : base()
        {
        }

        /// <summary>
        /// Passes null as the id to the base and does not set entryId, so the entry starts with no
        /// record id of its own.
        /// </summary>
        public AdventureLogEntry(D20Workspace ws)
            : base(ws, null)
        {
            _notes = "";
            _region = "";
            _treasure = "";
            _xpStart = "";
            _xpGain = "";
            _xpTotal = "";
            _gpStart = "";
            _gpDelta = "";
            _gpTotal = "";
            _levelAtEnd = "";
            // Raises a single notification with a null name after all fields are set, instead of
            // one notification per property.
            OnPropertyChanged(null);
        }
    }
}
