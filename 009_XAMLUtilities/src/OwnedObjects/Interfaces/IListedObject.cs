using System.Collections.Generic;
using System.Collections;

namespace XAMLUtilities.OwnedObjects.Interfaces
{
    /// <summary>
    /// This interface is implemented by objects that maintain references to the list that they are stored in.
    /// </summary>
    public interface IListedObject
    {
        /// <summary>
        /// This field represents a reference to the list that contains this object, may not necessarily be the only list that contains this object.
        /// </summary>
        IList ParentList
        { get; set; }
    }
}
