/*
 * Abstract storage attribute whose instances start at high priority; the filter attribute derives
 * from it.
 */
namespace XAMLUtilities.Attributes
{
    public abstract class TranslatorBaseAttribute : PropertyStorageAttribute
    {
        public TranslatorBaseAttribute()
        {
            Priority = PropertyStoragePriority.High;
        }
    }
}
