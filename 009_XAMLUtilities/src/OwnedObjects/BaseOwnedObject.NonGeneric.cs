using System.Runtime.Serialization;

namespace XAMLUtilities.OwnedObjects
{
    /// <summary>
    /// Base class for objects that can be owned by other objects.
    /// </summary>
    [DataContract]
    public class BaseOwnedObject : BaseOwnedObject<object>
    {
    }
}
