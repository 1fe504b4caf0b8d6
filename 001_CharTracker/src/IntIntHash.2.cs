/*
 * Holds two integers as a pair of public, mutable fields.
 */
namespace CharTracker
{
	public class IntIntHash
	{
		public int i1;
		public int i2;

		public IntIntHash(int _i1, int _i2)
		{
			i1 = _i1;
			i2 = _i2;
		}
	}
}
