/*
 * Untyped access to the list that contains an object.
 */
using System.Collections;

namespace DataBinding
{
    public interface IListedObject
    {
        IList ParentList { get; set; }
    }
}
