/*
 * Four ordered priority levels, Initialization through Low, with values 0 to 3.
 */
namespace XAMLUtilities.Attributes
{
    public enum PropertyStoragePriority
    {
        Initialization,
        High,
        Medium,
        Low,
    }
}
