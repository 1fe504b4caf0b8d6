/*
 * Lets an object record its owner, which the ownership helpers walk upward.
 */
namespace DataBinding
{
    public interface IOwnedObject
    {
        object Owner { get; set; }
    }
}
