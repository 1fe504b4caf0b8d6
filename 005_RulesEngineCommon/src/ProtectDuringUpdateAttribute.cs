/*
 * A low-priority storage attribute that discards a property write while its owner's SuspendDirty
 * flag is set, by replacing the incoming value with the old one; the owner must implement
 * IRulesEnginePropertyWrapper.
 */
using XAMLUtilities.Attributes;
using D20RulesEngine;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.NotificationProperties.Interfaces;

namespace RulesEngineCommon
{
    public class ProtectDuringUpdateAttribute : PropertyStorageAttribute
    {
        public ProtectDuringUpdateAttribute() {
            base.Priority = PropertyStoragePriority.Low;
        }
        public override void UpdatePropertyValue<T>(object owner, IDataSource dataSource, T oldValue, ref T newValue) {
            IRulesEnginePropertyWrapper wrapper = owner as IRulesEnginePropertyWrapper;
            
            if (wrapper.SuspendDirty) {
                newValue = oldValue;
            }
        }
    }
}
