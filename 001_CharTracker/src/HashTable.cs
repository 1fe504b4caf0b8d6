/*
 * Stores string pairs in two parallel lists that Add keeps in step, and searches them linearly in
 * either direction. Repeated keys or values are allowed, and lookups return the first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CharTracker
{
	public class HashTable
	{
		private List<string> _keys = new List<string>( );
		private List<string> _values = new List<string>( );
		
		public void Add( string key, string value )
		{
			_keys.Add(key);
			_values.Add(value);
		}
		
		public string Lookup( string key )
		{
			int i = _keys.IndexOf( key );
			if( 0 <= i && i < _values.Count )
				return _values[i];
			return null;
		}

		public string ReverseLookup(string value)
		{
			int i = _values.IndexOf( value );
			if( 0 <= i && i < _keys.Count )
				return _keys[i];
			return null;
		}
		
		/// <summary>
		/// Returns the live internal list, so edits by the caller change the table itself.
		/// </summary>
		public List<string> GetKeys( )
		{
			return _keys;
		}
		
		public List<string> GetVals( )
		{
			return _values;
		}

		public int Count
		{
			get { return _keys.Count; }
		}
	}
}
