namespace XAMLUtilities.GeneralHelpers
{
	/// <summary>
	/// Two values held together, as CreatePair and the multi-binding controls use them.
	/// </summary>
	public class Pair<TFirstType, TSecondType>
	{
		public Pair(TFirstType first, TSecondType second)
		{
			First = first;
			Second = second;
		}

		public TFirstType First { get; private set; }
		public TSecondType Second { get; private set; }
	}
}
