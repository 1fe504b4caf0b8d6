/*
 * Keeps two growable unmanaged arrays of rules-element pointers for a campaign: restricted
 * elements and house rules. Restricting an element also sets its own restricted flag, and
 * unrestricting clears it. House rules are unapplied from the workspace when removed, but nothing
 * is applied when they are added. Both arrays grow through malloc and realloc in steps of 100 and
 * are freed on Dispose, which also unlinks the campaign from the workspace it was built with.
 * LoadFromCharacter takes only the campaign setting out of a character file and then hands the
 * workspace's saved character back to Restore.
 */
using D20RulesEngine;
using System;
using System.Runtime.InteropServices;

namespace D20RulesEngine
{
	public partial class Campaign : IDisposable
	{
		public string name;

		private D20Workspace ws;

		/// <summary>
		/// Holds num_restricted used entries out of alloced_restricted slots, in insertion order;
		/// UnrestrictElement's memmove keeps that order.
		/// </summary>
		private unsafe RulesElement ** restricted_elems;

		private uint num_restricted;

		private uint alloced_restricted;

		private unsafe RulesElement ** houserule_elems;

		private uint num_houserules;

		private uint alloced_houserules;

		/// <summary>
		/// The element's restricted flag marks it as restricted, so the linear duplicate scan runs
		/// only for marked elements.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool RestrictElement(RulesElement * elem)
		{
			// A null element is treated as success, and nothing is stored.
			if (elem == null)
			{
				return true;
			}
			if (elem->restricted != 0)
			{
				bool flag = false;
				for (uint num = 0u; num < num_restricted; num++)
				{
					if (restricted_elems[num] == elem)
					{
						flag = true;
						break;
					}
				}
				if (flag)
				{
					return true;
				}
			}
			// The array grows in steps of 100 pointers; 250 entries, for example, need
			// three growths to 300 slots. On allocation failure the old array and count stay
			// intact.
			if (num_restricted >= alloced_restricted)
			{
				uint num2 = alloced_restricted + 100;
				RulesElement** ptr = (RulesElement**)((alloced_restricted != 0) ? Module1.realloc(restricted_elems, num2 * sizeof(RulesElement*)) : Module1.malloc(num2 * sizeof(RulesElement*)));
				if (ptr == null)
				{
					return false;
				}
				restricted_elems = ptr;
				alloced_restricted = num2;
			}
			// The flag is set only after the pointer is stored, so a later call takes the
			// duplicate scan and finds this entry.
			restricted_elems[num_restricted] = elem;
			num_restricted++;
			elem->restricted = 1;
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool UnrestrictElement(RulesElement * elem)
		{
			uint num = 0u;
			// The search is by pointer identity; an element that is not listed returns true, and
			// its flag is left as it is.
			while (num < num_restricted && restricted_elems[num] != elem)
			{
				num++;
			}
			bool result;
			if (num == num_restricted)
			{
				result = true;
			}
			else
			{
				// Shifts the tail left by one slot: removing index 1 of 4 moves (4 - 1 - 1) = 2
				// pointers. The allocation is never shrunk.
				Module1.memmove(restricted_elems + num, restricted_elems + num + 1, (num_restricted - num - 1) * sizeof(RulesElement*));
				num_restricted--;
				elem->restricted = 0;
				result = true;
			}
			return result;
		}

		public uint HouseruleCount()
		{
			return num_houserules;
		}

		public unsafe RulesElement * Houserule(uint index)
		{
			RulesElement* result2;
			// An index at or past the count gives null instead of reading unused slots.
			if (index >= num_houserules)
			{
				result2 = null;
			}
			else
			{
				result2 = houserule_elems[index];
			}
			return result2;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool RemoveHouserule(D20Workspace ws, RulesElement * elem)
		{
			// The rule is unapplied from the given workspace before its slot is closed up; false
			// means it was not in the list.
			for (uint num = 0u; num < num_houserules; num++)
			{
				if (houserule_elems[num] == elem)
				{
					Module1.UnapplyHouserule(ws, elem);
					Module1.memmove(houserule_elems + num, houserule_elems + num + 1, (num_houserules - num - 1) * sizeof(RulesElement*));
					num_houserules--;
					return true;
				}
			}
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool AddHouserule(RulesElement * elem)
		{
			uint num = 0u;
			// Duplicates are rejected by pointer, so adding an element twice returns true and
			// changes nothing.
			while (num < num_houserules && houserule_elems[num] != elem)
			{
				num++;
			}
			if (num != num_houserules)
			{
				return true;
			}
			// Growth mirrors RestrictElement: 100 more slots, and on failure false with the old
			// array and count kept.
			if (num_houserules >= alloced_houserules)
			{
				uint num2 = alloced_houserules + 100;
				RulesElement** ptr = (RulesElement**)((alloced_houserules != 0) ? Module1.realloc(houserule_elems, num2 * sizeof(RulesElement*)) : Module1.malloc(num2 * sizeof(RulesElement*)));
				if (ptr == null)
				{
					return false;
				}
				houserule_elems = ptr;
				alloced_houserules = num2;
			}
			houserule_elems[num_houserules] = elem;
			num_houserules++;
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool ToXML(_iobuf * fp, D20Character * character, StringTableStruct * table)
		{
			// Delegates to the four-argument overload, passing 0 as the last argument.
			return ToXML(fp, character, table, 0);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool LoadFromCharacter(D20Workspace ws, string filename)
		{
			// The character currently in the workspace is saved first and restored afterwards,
			// even when loading fails.
			CharSave charSave = ws.Preserve();
			bool flag = ws.Load(filename);
			bool result;
			if (flag)
			{
				// The freshly loaded setting is detached so that it can move into charSave.
				ws.CampaignSetting.Unlink(ws);
				if (charSave.setting != null)
				{
					// The previous setting is relinked and then disposed; Dispose runs Unlink(ws)
					// and frees its arrays.
					charSave.setting.Relink(ws);
					((IDisposable)charSave.setting)?.Dispose();
				}
				charSave.setting = ws.CampaignSetting;
				ws.CampaignSetting = null;
			}
			// Restore gets the saved character together with the newly loaded setting, or the
			// untouched save on failure.
			ws.Restore(charSave);
			result = flag;
			return result;
		}

		public unsafe Campaign(D20Workspace ws)
		{
			this.ws = ws;
			name = null;
			restricted_elems = null;
			alloced_restricted = 0u;
			num_restricted = 0u;
			houserule_elems = null;
			alloced_houserules = 0u;
			num_houserules = 0u;
		}

		private unsafe void ReleaseResources()
		{
			// Unlink uses the workspace from the constructor. Only the pointer arrays are freed;
			// the elements they point to are not.
			Unlink(ws);
			if (restricted_elems != null)
			{
				Module1.free(restricted_elems);
			}
			if (houserule_elems != null)
			{
				Module1.free(houserule_elems);
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Resources are released only when disposing is true.
			if (disposing)
			{
				ReleaseResources();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
