/*
 * Defines a section, name and text note, and a static rebuild of the workspace's note list. Update
 * empties ws.characterNotes and then runs the user-edit, house-rule and item collectors in that
 * order. The property setters store their values without raising PropertyChanged.
 */
using System.ComponentModel;

namespace D20RulesEngine
{
    public class CharacterNote : INotifyPropertyChanged
    {
        private string _section;
        private string _name;
        private string _text;
        
        private void OnPropertyChanged(string propertyName)
        {
            if (propertyName != null)
                raise_PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public string Section
        {
            get { return _section; }
            set
            {
                _section = value;
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
            }
        }
        
        public virtual event PropertyChangedEventHandler PropertyChanged;
        protected virtual void raise_PropertyChanged(object sender, PropertyChangedEventArgs e) { if (this.PropertyChanged != null) this.PropertyChanged(sender, e); }

        public CharacterNote(string section, string name, string text)
        {
            _section = section;
            _name = name;
            _text = text;
        }

        #region Updating
        
        /// <summary>
        /// Clearing the list first means repeated calls rebuild it rather than add to it; the three
        /// collectors then run in a fixed order.
        /// </summary>
        public static void Update(D20Workspace ws)
        {
            ws.characterNotes.Clear();

            Module1.CollectUserEditNotes(ws);
            Module1.CollectHouseRuleNotes(ws);
            Module1.CollectItemNotes(ws);
        }
        #endregion
    }
}
