/*
 * Non-generic shorthand for an owned object whose parent type is object.
 */
namespace DataBinding
{
    public class BaseOwnedObject : BaseOwnedObject<object>
    { }
}
