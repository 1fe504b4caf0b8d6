using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;


namespace D20RulesEngine
{
	/// <summary>
	/// The workspace journalEntries are the items we want to globally access, rather than
	/// handle through "this". It is easier to keep them in a database, serialized to XML, so that
	/// they are accessed through that.
	/// </summary>
	[XmlInclude(typeof (AdventureLogEntry)), XmlInclude(typeof (ImageEntry))]
	public abstract class JournalEntry : INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// Set by Update and DeleteEntry. Once it is set, SaveEntry and ToXML do nothing, so a
		/// stale instance cannot overwrite a reloaded or deleted record.
		/// </summary>
		[XmlIgnore]
		bool isInvalid; // When this is true, writes to this object are ignored.

		private string _title;
		private DateTime _timeStamp;

		[XmlIgnore]
		internal string entryId;

		[XmlIgnore]
		internal D20Workspace ws;

		[XmlIgnore]
		internal static readonly string entryPrefix = "ENTRY:";

		/// <summary>
		/// Update compares these against the key without its "NOTE_" prefix, so a record keyed
		/// "NOTE_Mannerisms and Appearance" is not loaded as a journal entry.
		/// </summary>
		public static readonly string[] CharacterInformationNoteNames = new[]
		{
			"Personality Traits", 
			"Mannerisms and Appearance", 
			"Companions And Allies", 
			"Session and Campaign Notes"
		};

		// Concrete writes-out the object to the database.
		void SaveEntry()
		{
			if (ws == null || isInvalid)
			{
				// The entry is not saveable.
				return;
			}
			var contents = ToXML();
			if (contents == null)
			{
				// No point saving something we couldn't serialize.
				return;
			}
			// The stored text is "ENTRY:" followed by the XML. Update uses that prefix to pick the
			// XML path.
			ws.SetTextString(entryId, entryPrefix + contents);
		}

		/// <summary>
		/// XmlSerializer needs this constructor. Until CreateJournalEntry fills in ws and entryId,
		/// setters do not save.
		/// </summary>
		public JournalEntry()
		{
		}

		protected JournalEntry(D20Workspace thews, string title)
		{
			_timeStamp = DateTime.Now;
			// The "NOTE_" prefix is what Update filters on, and its length of 5 is what
			// Substring(5) strips.
			entryId = "NOTE_" + Guid.NewGuid().ToString();
			// A null title falls back to the creation time as text.
			_title = title ?? _timeStamp.ToString();
			isInvalid = false;
			ws = thews;
		}

		protected void OnPropertyChanged(string propertyName)
		{
			if (propertyName != null)
			{
				raise_PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
			// This saves even when propertyName is null.
			SaveEntry();
		}

		public string Title
		{
			get { return _title; }
			set
			{
				_title = value;
				// Each call saves, so a title change writes the record twice.
				OnPropertyChanged("Title");
				OnPropertyChanged("DisplayTitle");
			}
		}

		public string DisplayTitle
		{
			get
			{
				return string.IsNullOrEmpty(_title) ? "(Untitled)" : _title;
			}
		}

		public DateTime TimeStamp
		{
			get { return _timeStamp; }
			set
			{
				_timeStamp = value;
				OnPropertyChanged("TimeStamp");
			}
		}

		/// <summary>
		/// This takes a D20Workspace, which is our database of the character, and updates its information
		/// about the JournalEntries to be a valid list of all JournalEntries in the Workspace. This allows
		/// the concrete objects that are stored in the database to be accessed through the journalEntries
		/// variable in the workspace. Analogus to refresh on a view.
		/// </summary>
		public static void Update(D20Workspace ws)
		{
			string key = null;
			string noteText, noteName;
			JournalEntry je;

			foreach (var ele in ws.journalEntries)
			{
				// Invalidate before clearing, so references held elsewhere stop writing to the
				// database.
				ele.isInvalid = true;
			}
			ws.journalEntries.Clear();
			key = null;
			while (true)
			{
				key = ws.IterateTextStrings(key);
				if (key == null)
				{
					break;
				}
				if (!key.StartsWith("NOTE_"))
				{
					continue;
				}
				noteText = ws.GetTextString(key);
				// For example, "NOTE_abc" becomes "abc". Image and plain-text entries get this
				// stripped name, while XML entries are given the full key as their id.
				noteName = key.Substring(5);
				// Skipping any notes used for character information like
				// personality traits, mannerisms, etc
				if (Array.IndexOf(CharacterInformationNoteNames, noteName) != -1)
					continue;
				// The test is Length > 6, so a value of exactly "IMAGE:" is not treated as an
				// image. It falls through to the plain-text branch.
				if (noteText.Length > 6 && noteText.Substring(0, 6) == "IMAGE:")
				{
					// It is an image
					ws.journalEntries.Add(new ImageEntry(ws, noteName, noteText.Substring(6)));
					continue;
				}
				if (noteText.StartsWith(entryPrefix))
				{
					//  We have an XML entry
					je = CreateJournalEntry(ws, key, noteText.Substring(entryPrefix.Length));
					if (je != null)
					{
						ws.journalEntries.Add(je);
					}
				}
				else
				{
					//  An old-style plain-text entry
					ws.journalEntries.Add(new AdventureLogEntry(ws, noteName, noteText));
				}
			}
		}

		/// <summary>
		/// Factory for JournalEntries. Takes the XML-serialized entry from the database, and turns it
		/// into the Concrete object.
		/// </summary>
		public static JournalEntry CreateJournalEntry(D20Workspace ws, string id, string xml)
		{
			// Deserialize the entry from its XML form.
			try
			{
				var serializer = new XmlSerializer(typeof(JournalEntry));
				var reader = new StringReader(xml);
				// If the result is not a JournalEntry, the next line throws and the catch returns
				// null.
				var entry = serializer.Deserialize(reader) as JournalEntry;
				entry.ws = ws; //  Just in case the XML didn't have it.
				entry.entryId = id;
				return entry;
			}
			catch (Exception)
			{
				//  Any failure is squashed
			}
			return null;
		}

		/// <summary>
		/// Deletes the entry from the database, setting it's text-string entry to null.
		/// </summary>
		public void DeleteEntry()
		{
			// A second delete does nothing.
			if (isInvalid)
			{
				// Already deleted? Do nothing.
				return;
			}
			ws.SetTextString(entryId, null);
			// Marking the entry invalid before removing it stops any later property change from
			// writing the record back.
			isInvalid = true;
			ws.journalEntries.Remove(this);
		}

		/// <summary>
		/// Return the current object as an XML element.
		/// </summary>
		public string ToXML()
		{
			if (ws == null || isInvalid)
			{
				//  Invalid entry
				return null;
			}
			try
			{
				// Serializing through the base type works for subclasses only because of the
				// XmlInclude list on the class.
				var serializer = new XmlSerializer(typeof (JournalEntry));
				var writer = new StringWriter();
				serializer.Serialize(writer, this);
				return writer.ToString();
			}
			catch (Exception)
			{
			}
			return null;
		}

		#region INotifyPropertyChanged Interface
		public virtual event PropertyChangedEventHandler PropertyChanged;

		protected virtual void raise_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Copying the handler to a local means an unsubscribe between the check and the call
			// cannot leave it null.
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(sender, e);
			}
		}
		#endregion

		#region IDisposable Interface
		protected virtual void Dispose( bool disposing)
		{
			if(disposing)
			{
				// Dispose only writes the final state; it releases nothing.
				SaveEntry();
			}
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing,
		/// releasing, or resetting unmanaged resources.
		/// </summary>
		/// <filterpriority>2</filterpriority>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this); 
		}
		#endregion
	}
}
