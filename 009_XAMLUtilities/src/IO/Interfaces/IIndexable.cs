/*
 * Tracks whether an item's body is loaded and which indexable owns it.
 */
namespace XAMLUtilities.IO.Interfaces
{
    public interface IIndexable
    {
        bool IsBodyLoaded { get; set; }

        IIndexable OwningIndexable { get; set; }
    }
}
