/*
 * Base class for RTF content that writes itself to an RtfContext; a plain string converts
 * implicitly into an RtfText item.
 */
namespace XAMLUtilities.RtfSerialization
{
	public abstract class RtfItem
	{
		public abstract void Save(RtfContext context);

		public static implicit operator RtfItem(string s)
		{
			return new RtfText(s);
		}
	}
}
