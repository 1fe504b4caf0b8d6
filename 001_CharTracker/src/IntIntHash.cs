namespace CharTracker
{
	/// <summary>
	/// Plain pair of ints; Equals and GetHashCode are not overridden, so equality is by reference.
	/// </summary>
	public class IntIntHash
	{
		public int i1;
		public int i2;
		public IntIntHash( int _i1, int _i2 )
		{
			i1 = _i1;
			i2 = _i2;
		}
	}
}
