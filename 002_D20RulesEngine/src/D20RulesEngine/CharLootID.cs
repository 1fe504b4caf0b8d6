/*
 * Identifies a piece of loot by the string IDs of its base and enchantment rules elements, plus a
 * display name. GetBase and GetEnchant look those IDs up in a workspace to resolve the elements
 * again. The object can be built from element pointers, from a CharLoot entry, or empty for the
 * serializer. FromXML, ToXMLString and SaveToXMLWriter use XmlSerializer, which covers only the
 * public name, baseID and enchantID properties, so the private ID field is not written.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml;
using System.IO;
using System.Xml.Serialization;

namespace D20RulesEngine
{
	public class CharLootID
	{
		/// <summary>
		/// Set to 0 by every constructor and never changed in this class; GetID returns it.
		/// </summary>
		private uint ID;
		public string name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}
		private string _name;

		public string baseID
		{
			get
			{
				return _baseID;
			}
			set
			{
				_baseID = value;
			}
		}
		private string _baseID;

		public string enchantID
		{
			get
			{
				return _enchantID;
			}
			set
			{
				_enchantID = value;
			}
		}
		private string _enchantID;

		public uint GetID()
		{
			return ID;
		}


		/// <summary>
		/// Each call does a fresh lookup by ID string. A null ID returns null without searching.
		/// </summary>
		public unsafe RulesElement* GetBase(D20Workspace ws)
		{
			RulesElement* result;
			if (_baseID == null)
			{
				result = null;
			}
			else
			{
				result = ws.FindRulesElement(_baseID, null);
			}
			return result;
		}

		public unsafe RulesElement* GetEnchant(D20Workspace ws)
		{
			RulesElement* result;
			if (_enchantID == null)
			{
				result = null;
			}
			else
			{
				result = ws.FindRulesElement(_enchantID, null);
			}
			return result;
		}

		/// <summary>
		/// The workspace argument is not used; this returns the stored name.
		/// </summary>
		public string GetName(D20Workspace ws)
		{
			return _name;
		}

		/// <summary>
		/// Both IDs come from the MR_ID of each element; a null element
		/// leaves its ID null.
		/// </summary>
		public unsafe CharLootID(D20Workspace ws, RulesElement* @base, RulesElement* enchant)
		{
			string enchantID, baseID;
			if (@base != null)
			{
				// new string copies the table text, so the ID remains valid as a managed string.
				baseID = new string(Module1.GetStringTableText(&@base->MR_ID));
			}
			else
			{
				baseID = null;
			}
			_baseID = baseID;
			if (enchant != null)
			{
				enchantID = new string(Module1.GetStringTableText(&enchant->MR_ID));
			}
			else
			{
				enchantID = null;
			}
			_enchantID = enchantID;
			_name = null;
			ID = 0u;
		}

		// The IDs of a loot entry's elements, with the name the sheet shows for it.
		public unsafe CharLootID(D20Workspace ws, CharLoot* loot) : this(ws, ws.CharLootBase(loot), ws.CharLootEnchant(loot))
		{
			_name = ws.CharLootName(loot);
		}

		/// <summary>
		/// XmlSerializer needs a parameterless constructor to deserialize.
		/// </summary>
		public CharLootID()
		{
			_name = null;
			_baseID = null;
			_enchantID = null;
			ID = 0u;
		}



		public static CharLootID FromXML(string xml)
		{
			XmlReader xmlReader = null;
			StringReader input = null;
			input = new StringReader(xml);
			// DTD processing is prohibited and no resolver is set, so the reader fetches no
			// external entities.
			xmlReader = new XmlTextReader(input) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
			return FromXML(xmlReader);
		}

		public static CharLootID FromXML(XmlReader reader)
		{
			CharLootID result;
			try
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(CharLootID));
				// Any exception during deserialization, including malformed XML, is turned into a
				// null result.
				result = (xmlSerializer.Deserialize(reader) as CharLootID);
			}
			catch (Exception)
			{
				result = null;
			}
			return result;
		}

		public string ToXMLString()
		{
			StringWriter stringWriter = null;
			string result;
			try
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(CharLootID));
				stringWriter = new StringWriter();
				xmlSerializer.Serialize(stringWriter, this);
				result = stringWriter.ToString();
			}
			catch (Exception)
			{
				// On a serialization failure the caller gets null rather than an exception.
				result = null;
			}
			return result;
		}

		public void SaveToXMLWriter(XmlWriter writer)
		{
			try
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(CharLootID));
				// Exceptions are caught and ignored, so callers cannot tell whether anything was
				// written.
				xmlSerializer.Serialize(writer, this);
			}
			catch (Exception)
			{
			}
		}
	}
}
