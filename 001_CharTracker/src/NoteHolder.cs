/*
 * Reads the notes for one rules type's character elements from a D20Workspace into Notes. Each
 * element is linked to its parent when the parent's note was read first. SaveNotes writes edited
 * notes back, and CreateTextBlock renders them with children indented under their parents. An
 * empty note in Notes stands for the workspace's empty-text marker in both directions.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using D20RulesEngine;

namespace CharTracker
{
	public class NoteHolder
	{
		public static string em = string.Empty;
		public CharSheetPanel Panel;
		public Dictionary<string,string> Notes =
				new Dictionary<string,string>( );
		public double RecommendedHeight;

		private CharacterSheetDisplay _parent;
		private D20Workspace _ws;
		private Dictionary<string,NoteRelation> _relationType =
				new Dictionary<string,NoteRelation>( );
		private Dictionary<string,string> _relationKeys =
				new Dictionary<string,string>( );
		private unsafe D20Type* _type = null;

		/// <summary>
		/// With a null parent the workspace stays null, so Initialize leaves Notes empty.
		/// </summary>
		public unsafe NoteHolder( CharacterSheetDisplay parent,
		                          CharSheetPanel panel, D20Type* type )
		{
			_parent = parent;
			if( !( null == parent ) ) { _ws = parent.Workspace; }
			Panel = panel;
			_type = type;
			Initialize( );
		}

		public unsafe void Initialize( )
		{
			// Returns before clearing, so a null workspace or type leaves the existing notes
			// untouched.
			if( null == _ws || null == _type
			) { return; }
			Notes.Clear( );
			_relationKeys.Clear( );
			_relationType.Clear( );
			CharElement* core = null;
			string key, parentKey = em;
			CharElement* parent = null;
			RulesElement* re = null;
			// Each call gets the previous element back, starting from null, and a null result ends
			// the loop.
			while( null !=
				   ( core = _ws.IterateCharElements( core, _type ) ) )
			{
				parent = _ws.CharElementParent( core );
				key = _ws.RulesElementName( core );
				parentKey = null == parent ? string.Empty :
						_ws.RulesElementName( parent );
				// A parent read after its child cannot be linked, so that child stays Solo. Add
				// throws on a repeated element name.
				if( em != parentKey && Notes.ContainsKey( parentKey ) )
				{
					_relationKeys.Add( key, parentKey );
					_relationType.Add( key, NoteRelation.Child );
					// The indexer overwrites the Solo or Parent entry the parent already has.
					_relationType[parentKey] = NoteRelation.Parent;
				}
				else
				{
					_relationType.Add( key, NoteRelation.Solo );
				}
				string desc =
						_ws.GetTextString( RULE.USER_NOTE_PREDICATE + key );
				// A missing note is seeded from the custom description or from the short
				// description field. It is then stored, so later loads read it directly.
				if( string.IsNullOrEmpty( desc ) )
				{
					re = _ws.CharToRulesElement( core );
					if( _ws.RulesElementCustom( re ) )
					{
						desc = _ws.RulesElementDescription( re );
					}
					else
					{
						desc = _ws.RulesElementField( re,
								RULE.SHORT_DESCRIPTION );
					}
					if( string.IsNullOrEmpty( desc ) )
					{
						// The marker is stored in place of empty text, and it is turned back into
						// em below before entering Notes.
						desc = RULE.EMPTY_TEXT_STRING;
					}
					_ws.SetTextString( RULE.USER_NOTE_PREDICATE + key, desc );
				}
				if( RULE.EMPTY_TEXT_STRING == desc )
				{
					desc = em;
				}
				Notes.Add( key, desc );
			}
		}

		public void SaveNotes( )
		{
			string pred;
			string val;
			foreach( string key in Notes.Keys )
			{
				pred = RULE.USER_NOTE_PREDICATE + key;
				val = em == Notes[key] ?
					  RULE.EMPTY_TEXT_STRING : Notes[key];
				// Only changed notes are written.
				if( _ws.GetTextString( pred ) != val )
				{
					_ws.SetTextString( pred, val );
				}
			}
		}

		public TextBlock CreateTextBlock( int iRows )
		{
			int recommendedRows = 0;
			TextBlock tb = new TextBlock( );
			tb.FontSize = 9.0;
			tb.LineHeight = 17.0;
			tb.Padding = new Thickness( 2.0, 2.5, 2.0, 0.0 );
			foreach( string key in Notes.Keys )
			{
				// Children are skipped at this level and written beneath their parent's entry
				// instead.
				if( _relationType[key] != NoteRelation.Child )
				{
					tb.Inlines.Add(
							new Bold( new Run( key ) ) );
					tb.Inlines.Add( new Run(
							( em == Notes[key] ?
							  em : " - " + Notes[key] ) + "\n" ) );
					++recommendedRows;
					if( _relationType[key] == NoteRelation.Parent )
					{
						foreach( string subKey in _relationKeys.Keys )
						{
							if( _relationKeys[subKey] == key )
							{
								tb.Inlines.Add( new Bold(
										new Run( "      " + subKey ) ) );
								tb.Inlines.Add( new Run(
										( em == Notes[subKey] ?
										  em :
										  " - " + Notes[subKey] ) + "\n" ) );
								++recommendedRows;
							}
						}
					}
				}
			}
			// Wrapping stops once the rows exceed half of iRows plus one. For example, with iRows
			// 10 the limit is 6, so 6 rows wrap and 7 do not.
			tb.TextWrapping = recommendedRows > iRows / 2 + 1 ?
							  TextWrapping.NoWrap : TextWrapping.Wrap;
			// The height is at least iRows lines. With iRows 10 and 4 rows it is 10 * 17 - 2 =
			// 168; with 12 rows it is 12 * 17 - 2 = 202.
			RecommendedHeight = ( recommendedRows < iRows ?
							iRows : recommendedRows ) * tb.LineHeight - 2.0;
			return tb;
		}
	}
}
