using System;
using System.Collections.Generic;
using System.Linq;

namespace CharTracker
{
	/// <summary>
	/// Two parallel lists matched by position. Duplicate keys are allowed, and Lookup returns the
	/// first match.
	/// </summary>
	public class HashTable
	{
		private List<string> _list1 = new List<string>( );
		private List<string> _list2 = new List<string>( );
		
		public void Add( string s1, string s2 )
		{
			_list1.Add(s1);
			_list2.Add(s2);
		}
		
		public string Lookup( string s1 )
		{
			int i = _list1.IndexOf( s1 );
			if( 0 <= i && i < _list2.Count )
				return _list2[i];
			return null;
		}

		public string ReverseLookup(string s2)
		{
			int i = _list2.IndexOf( s2 );
			if( 0 <= i && i < _list1.Count )
				return _list1[i];
			return null;
		}
		
		/// <summary>
		/// Returns the live list, so changes made by callers alter the table.
		/// </summary>
		public List<string> GetKeys( )
		{
			return _list1;
		}
		
		public List<string> GetVals( )
		{
			return _list2;
		}

		public int Count
		{
			get { return _list1.Count; }
		}
	}
}
