using System.Runtime.InteropServices;

namespace D20RulesEngine
{
	// The campaign's other half: its marks on the shared rules database, and its part of the
	// character file.
	public partial class Campaign
	{
		/// <summary>
		/// Takes the campaign's restriction marks off the database's elements, so another
		/// character's campaign does not see them.
		/// </summary>
		public unsafe void Unlink(D20Workspace ws)
		{
			for (uint i = 0u; i < num_restricted; i++)
			{
				restricted_elems[i]->restricted = 0;
			}
		}

		/// <summary>
		/// Puts the marks back on.
		/// </summary>
		public unsafe void Relink(D20Workspace ws)
		{
			for (uint i = 0u; i < num_restricted; i++)
			{
				restricted_elems[i]->restricted = 1;
			}
		}

		/// <summary>
		/// Writes the campaign (its name, restricted elements and house rules) into a character
		/// file.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool ToXML(_iobuf* fp, D20Character* character, StringTableStruct* table, int indent)
		{
			string pad = new string(' ', indent);
			Module1.WriteText(fp, pad + "<" + RULE.CAMPAIGN + Module1.XmlAttr(RULE.NAME, name) + ">\n");
			for (uint i = 0u; i < num_restricted; i++)
			{
				Module1.WriteText(fp, pad + " <restricted" + Module1.ElementAttrs(restricted_elems[i], RULE.INTERNAL_ID) + "/>\n");
			}
			for (uint i = 0u; i < num_houserules; i++)
			{
				Module1.WriteText(fp, pad + " <houserule" + Module1.ElementAttrs(houserule_elems[i], RULE.INTERNAL_ID) + "/>\n");
			}
			Module1.WriteText(fp, pad + "</" + RULE.CAMPAIGN + ">\n");
			return true;
		}
	}
}
