namespace D20RulesEngine
{
	public unsafe partial class M_D20Choice
	{
		/// <summary>
		/// The type of the options, from the choice's rule.
		/// </summary>
		public D20Type * type => (wrapped->rule == null) ? null : wrapped->rule->type;

		/// <summary>
		/// The options are every element of the type; Selected(i) and Legal(i) tell which may be
		/// taken.
		/// </summary>
		public uint choice_count => (wrapped->type_db == null) ? 0u : (uint)wrapped->type_db->count;

		public RulesElement * ChoiceElement(uint index)
		{
			return Module1.ChoiceOption(wrapped, index);
		}

		/// <summary>
		/// The number of the level the choice belongs to, 0 when it has none.
		/// </summary>
		public int LevelNum()
		{
			CharLevel* level = Module1.GetChoiceLevel(wrapped);
			return (level == null) ? 0 : level->level_num;
		}
	}
}
