namespace D20RulesEngine
{
    public class ImageEntry : JournalEntry
    {
        private string _uri;

        public string Uri
        {
            get { return _uri; }
            set
            {
                _uri = value;
                OnPropertyChanged("Uri");
            }
        }

        /// <summary>
        /// Leaves the URI null until Uri is set.
        /// </summary>
        public ImageEntry()
            : base()
        {
        }

        public ImageEntry(D20Workspace ws, string id, string imageUri)
            : base(ws, id)
        {
            // The entry keeps the record it was read from, so edits and deletes reach that record.
            entryId = "NOTE_" + id;
            _uri = imageUri;
        }

        /// <summary>
        /// The image URI also serves as the entry id passed to the base.
        /// </summary>
        public ImageEntry(D20Workspace ws, string imageUri)
            : base(ws, imageUri)
        {
            _uri = imageUri;
            OnPropertyChanged(null);
        }
    }
}
