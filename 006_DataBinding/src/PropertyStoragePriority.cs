/*
 * Ordering for property stores; High sorts first because stores are sorted ascending.
 */
namespace DataBinding
{
    public enum PropertyStoragePriority
    {
        High,
        Medium,
        Low
    }
}
