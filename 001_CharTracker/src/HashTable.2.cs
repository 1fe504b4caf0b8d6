using System;
using System.Collections.Generic;
using System.Linq;

namespace CharTracker
{
	/// <summary>
	/// Two parallel lists: entry i of one pairs with entry i of the other. Lookups are linear
	/// scans, and when keys repeat the first match wins.
	/// </summary>
	public class HashTable
	{
		private List<string>   _list1 = new List<string>();
		private List<string>   _list2 = new List<string>();

		/// <summary>
		/// Adds the pair to the list of entries.  Makes no gauruntees about uniqueness
		/// </summary>
		/// <param name="s1"></param>
		/// <param name="s2"></param>
		public void Add(string s1, string s2)
		{
			_list1.Add(s1);
			_list2.Add(s2);
		}

		/// <summary>
		/// Looks up the string by the first string and returns the second string
		/// </summary>
		/// <param name="s1"></param>
		/// <returns></returns>
		public string Lookup(string s1)
		{
			int i1 = _list1.IndexOf(s1);
			// The range check covers the lists falling out of step, which can happen if a caller
			// edits them through GetKeys or GetVals.
			if (i1 >= 0 && i1 < _list2.Count)
				return _list2[i1];
            return null;
		}

		/// <summary>
		/// Takes the second string and returns the first string
		/// Assumes the second string is already unique, so it
		/// will return the first string it finds
		/// </summary>
		/// <param name="s2"></param>
		/// <returns></returns>
		public string ReverseLookup(string s2)
		{
			// Values are not checked for uniqueness on Add, so a repeated value returns the key of
			// its first occurrence.
			int i2 = _list2.IndexOf(s2);
			if (i2 >= 0 && i2 < _list1.Count)
				return _list1[i2];
            return null;
		}

		/// <summary>
		/// Returns the keys stored in this collection
		/// </summary>
		/// <returns></returns>
		public List<string> GetKeys()
		{
			// Returns the live list, so a caller's changes alter this collection.
			return _list1;
		}

		/// <summary>
		/// Returns the values stored in this collection
		/// </summary>
		/// <returns></returns>
		public List<string> GetVals()
		{
			return _list2;
		}

		/// <summary>
		/// # of pairs in the collection
		/// </summary>
		public int Count
		{
			// Counts the key list only; it equals the value count while both are changed only
			// through Add.
			get { return _list1.Count; }
		}
	}
}
