/*
 * Defines a resource key made of an ordered list of keys, either given directly or built from the
 * ViewIDs along a view model's owner chain. Equality is a prefix-free subsequence match that must
 * end on the other key's last entry. Hashing uses the last entry only, so keys that can compare
 * equal hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Reflection;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.OwnedObjects.Interfaces;

namespace XAMLUtilities.ResourceKeys
{
	public class ViewKey : ResourceKey
	{
		public object[] Keys { get; set; }
		public ViewKey(params object[] keys)
		{
			Keys = keys;
		}

		public ViewKey(IViewModel viewModelRoot)
		{
			object curItem = viewModelRoot;
			List<object> keys = new List<object>();
			// The loop ends through the break once the current item is not an IViewModel,
			// including when an owner is null.
			while (viewModelRoot != null)
			{
				IViewModel viewModel = curItem as IViewModel;

				if (viewModel != null && viewModel.ViewID != null)
				{
					// Inserting at index 0 puts the outermost ViewID first and the starting view
					// model's own ViewID last.
					keys.Insert(0, viewModel.ViewID);
				}

				IOwnedObject ownedObject = viewModel;
				if (ownedObject == null)
				{
					break;
				}

				curItem = viewModel.Owner;
			}

			Keys = keys.ToArray();
		}

		public override int GetHashCode()
		{
			// Keys must hold at least one entry; only the last entry is hashed because Equals
			// needs both last entries to match.
			return Keys[Keys.Length - 1].GetHashCode();
		}

		/// <summary>
		/// True when this key's entries appear in order within the other's and the final entry
		/// matches the other's end. For example, [A,C] equals [A,B,C], but [A,B,C] does not equal
		/// [A,C].
		/// </summary>
		public override bool Equals(object obj)
		{
			ViewKey other = obj as ViewKey;
			if (other == null)
			{
				return false;
			}

			var thisE = Keys.GetEnumerator();
			var otherE = other.Keys.GetEnumerator();

			thisE.MoveNext();

			bool repeatCur = false;
			
			object curObj = thisE.Current;

			while (repeatCur || otherE.MoveNext())
			{
				repeatCur = false;
				if (otherE.Current.Equals(curObj))
				{
					if (!thisE.MoveNext())
					{
						if (!otherE.MoveNext())
						{
							repeatCur = true;
							return true;
						}
					}
					else
					{
						curObj = thisE.Current;
					}
				}
			}

			return false;
		}

		public override Assembly Assembly
		{
			get
			{
				return null;
			}
		}
	}
}
