/*
 * Marks the empty string as the sentinel value that the inherited substitute-default handling
 * looks for.
 */
using XAMLUtilities.NotificationProperties.Interfaces;

namespace XAMLUtilities.Attributes
{
    public class NullForEmptyAttribute : SubstituteDefaultValueAttribute
    {
        public NullForEmptyAttribute()
        {
            SentinelValue = string.Empty;
        }
    }
}
