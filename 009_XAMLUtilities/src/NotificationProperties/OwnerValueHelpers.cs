using System.Runtime.CompilerServices;
using XAMLUtilities.NotificationProperties;

namespace XAMLUtilities
{
    /// <summary>
    /// this.UpdatePropertyValue forms that take the owner type from the caller's own type, so the
    /// property's attributes are looked up on the class that declares it.
    /// </summary>
    public static class OwnerValueHelpers
    {
        public static bool UpdatePropertyValue<TOwnerType, TValueType>(this TOwnerType self, string propertyName, ref TValueType currentValue, TValueType newValue)
            where TOwnerType : NotifyPropertyChangedBase
        {
            return self.UpdatePropertyValue<TOwnerType, TValueType>(propertyName, ref currentValue, newValue);
        }

        /// <summary>
        /// The property name is the calling property's own.
        /// </summary>
        public static bool UpdatePropertyValue<TOwnerType, TValueType>(this TOwnerType self, ref TValueType currentValue, TValueType newValue, [CallerMemberName] string propertyName = null)
            where TOwnerType : NotifyPropertyChangedBase
        {
            return self.UpdatePropertyValue<TOwnerType, TValueType>(propertyName, ref currentValue, newValue);
        }
    }
}
