/*
 * Carries an array of arbitrary objects as one serializable unit.
 */
using System.Runtime.Serialization;
using XAMLUtilities.Attributes;

namespace XAMLUtilities.OwnedObjects
{
	[DataContract]
	public class PersistenceWrapper
	{
		[Serialize]
		public object[] Elements;
	}
}
