namespace CharTracker
{
	/// <summary>
	/// How a note stands to the others in a NoteHolder: alone, with children listed under it, or
	/// listed under its parent.
	/// </summary>
	public enum NoteRelation
	{
		Solo,
		Parent,
		Child
	}
}
