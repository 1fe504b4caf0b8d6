using System.Runtime.Serialization;
using XAMLUtilities.ObjectModel;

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
