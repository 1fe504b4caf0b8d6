/*
 * Holds a card capacity and a page index, both set by the constructor.
 */
namespace CharTracker
{
	public class IntIntHash
	{
		public int MaxCards;
		public int PageIndex;
		public IntIntHash( int maxCards, int pageIndex )
		{
			MaxCards = maxCards;
			PageIndex = pageIndex;
		}
	}
}
