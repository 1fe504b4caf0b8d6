/*
 * Caches reflected property metadata per owner type and hands out the per-property objects that
 * drive change notification. GetTypeData creates a PropertyUpdateTypeData on first request and
 * keeps it in a static dictionary. GetPropertyUpdateData fills that type's name-to-data dictionary
 * lazily, resolving inherited properties through their declaring type so that one object serves
 * every subclass. The Try variants only read the caches and never create entries. GetDataSource
 * and GetDataSourceOwner map between an owner object and the IDataSource that raises its
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using XAMLUtilities.Attributes;
using XAMLUtilities.IO.Interfaces;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.OwnedObjects;

namespace XAMLUtilities.NotificationProperties
{
    public static class PropertyUpdateData
    {
        /// <summary>
        /// Shared by all callers for the life of the process; entries are only ever added, never
        /// removed.
        /// </summary>
        private static Dictionary<Type, PropertyUpdateTypeData> dataCache = new Dictionary<Type, PropertyUpdateTypeData>();

        public static IDataSource GetDataSource(this object obj)
        {
            // An object that is neither an IDataSource nor an IHasDataSource makes the cast throw
            // InvalidCastException, and a null obj throws NullReferenceException on the property
            // access.
            return (obj as IDataSource) ?? (((IHasDataSource)obj).PropertyChangedStore);
        }

        public static object GetDataSourceOwner(this object obj)
        {
            var dataSource = obj as IDataSource;
            if (dataSource != null)
            {
                return dataSource.DataSourceOwner;
            }
            // Any object that is not an IDataSource is treated as its own owner.
            return obj;
        }

        public static PropertyStorageAttribute[] GetAttributes(ICustomAttributeProvider attributes)
        {
            var typeData = attributes.GetCustomAttributes(typeof(PropertyStorageAttribute), true) as PropertyStorageAttribute[];
            return typeData;
        }

        public static PropertyUpdateTypeData GetTypeData(Type ownerType)
        {
            PropertyUpdateTypeData result;
            if (!dataCache.TryGetValue(ownerType, out result))
            {
                result = CreateTypeData(ownerType);
            }
            return result;
        }

        private static PropertyUpdateTypeData CreateTypeData(Type ownerType)
        {
            var typeData = new PropertyUpdateTypeData(ownerType);
            dataCache.Add(ownerType, typeData);
            return typeData;
        }

        private static PropertyUpdateTypeData TryGetTypeData(Type ownerType)
        {
            PropertyUpdateTypeData typeData;
            dataCache.TryGetValue(ownerType, out typeData);
            return typeData;
        }

        public static PropertyStorageAttribute[] GetTypeStores(Type ownerType)
        {
            return GetTypeData(ownerType).TypePropertyStores;
        }

        public static PropertyUpdatePropertyData TryGetPropertyUpdateData(Type ownerType, string propertyName)
        {
            var typeData = TryGetTypeData(ownerType);
            // Returns null when the type has never been requested through GetTypeData, rather than
            // building its data.
            return typeData != null ? TryGetPropertyUpdateData(typeData, propertyName) : null;
        }

        private static PropertyUpdatePropertyData TryGetPropertyUpdateData(PropertyUpdateTypeData typeData, string propertyName)
        {
            PropertyUpdatePropertyData data;
            typeData.PropertyData.TryGetValue(propertyName, out data);
            return data;
        }
        public static PropertyUpdatePropertyData GetPropertyUpdateData(Type ownerType, string propertyName)
        {
            var data = GetTypeData(ownerType);
            return GetPropertyUpdateData(data, propertyName);
        }
        public static PropertyUpdatePropertyData GetPropertyUpdateData(PropertyUpdateTypeData typeData, string propertyName)
        {
            var data = TryGetPropertyUpdateData(typeData, propertyName);
            if (data == null)
            {
                var pi = typeData.Type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (pi == null)
                {
                    // This is likely a data object property or a forwarded extender object
                    return null;
                }
                // A property declared on this type gets its own data. An inherited one is fetched
                // from the declaring type's cache, and that same instance is also stored under
                // this type, so a property declared on A and read through B has one shared
                // PropertyUpdatePropertyData.
                if (pi.DeclaringType == typeData.Type)
                {
                    typeData.PropertyData[propertyName] = data = new PropertyUpdatePropertyData(typeData, pi);
                }
                else
                {
                    typeData.PropertyData[propertyName] = data = GetPropertyUpdateData(pi.DeclaringType, pi.Name);
                }
            }
            return data;
        }

        // OBSELETE
        public static PropertyStorageAttribute[] GetPropertyStores(Type ownerType, string propertyName)
        {
            // Get From Data Only
            var pi = GetPropertyUpdateData(ownerType, propertyName);
            return null;
        }
    }
}
