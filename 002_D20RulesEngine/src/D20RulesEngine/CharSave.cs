/*
 * Pairs a character pointer with a campaign setting, as Preserve returns and Restore takes.
 */
using System.Runtime.CompilerServices;

namespace D20RulesEngine
{
	public class CharSave
	{
		public unsafe D20Character * character;

		public Campaign setting;

		public unsafe CharSave(D20Character * chr, Campaign @set)
		{
			character = chr;
			setting = @set;
		}
	}
}
