/*
 * Caches, per owner type, the PropertyStorageAttribute lists declared on the type and on each of
 * its properties. A property's list is first built from attributes on the property and on its
 * property type, then merged with any added stores and sorted by priority. Each stored attribute
 * is stamped with the PropertyInfo it belongs to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DataBinding
{
    public static class PropertyUpdateData
    {
        /// <summary>
        /// Entries are created on the first lookup of a type and are never removed.
        /// </summary>
        private static Dictionary<Type, PropertyUpdateTypeData> dataCache = new Dictionary<Type, PropertyUpdateTypeData>();

        private class PropertyUpdateTypeData
        {
            public PropertyUpdateTypeData(Type type)
            {
                // Type-level attributes, including inherited ones, are read once, when the type's
                // entry is created.
                TypePropertyStores = GetAttributes(type).ToArray();
                PropertyStores = new Dictionary<string, PropertyStorageAttribute[]>();
            }

            public PropertyStorageAttribute[] TypePropertyStores { get; private set; }
            public Dictionary<string, PropertyStorageAttribute[]> PropertyStores { get; private set; }
        }

        private static PropertyStorageAttribute[] GetAttributes(ICustomAttributeProvider attributes)
        {
            return attributes.GetCustomAttributes(typeof(PropertyStorageAttribute), true) as PropertyStorageAttribute[];
        }

        private static PropertyUpdateTypeData GetTypeData(Type ownerType)
        {
            PropertyUpdateTypeData data;
            if (!dataCache.TryGetValue(ownerType, out data))
                dataCache.Add(ownerType, data = new PropertyUpdateTypeData(ownerType));
            return data;
        }

        public static PropertyStorageAttribute[] GetTypeStores(Type ownerType)
        {
            var data = GetTypeData(ownerType);
            return data.TypePropertyStores;
        }

        public static void AddPropertyStores(Type ownerType, string propertyName, params PropertyStorageAttribute[] attributes)
        {
            AddPropertyStores(ownerType, propertyName, (IEnumerable<PropertyStorageAttribute>)attributes);
        }

        /// <summary>
        /// A property name not found on the type passes null, so only the supplied stores end up
        /// stored.
        /// </summary>
        public static void AddPropertyStores(Type ownerType, string propertyName, IEnumerable<PropertyStorageAttribute> attributes)
        {
            AddPropertyStores(ownerType, propertyName, ownerType.GetProperty(propertyName), attributes);
        }

        /// <summary>
        /// Merges the supplied stores into a property's list and returns the sorted result. On the
        /// first call for a property, the list starts from the reflected defaults; later calls add
        /// to whatever is already stored.
        /// </summary>
        public static PropertyStorageAttribute[] AddPropertyStores(Type ownerType, string propertyName, PropertyInfo property, IEnumerable<PropertyStorageAttribute> attributes)
        {
            PropertyStorageAttribute[] existing;
            var data = GetTypeData(ownerType);

            //Set the declaring property on the supplied attributes
            SetDeclaringProperty(property, attributes);

            // Add the stored properties
            if (!data.PropertyStores.TryGetValue(propertyName, out existing))
            {
                // The defaults are stamped too, so default and supplied stores all point at this
                // property.
                existing = BuildDefaultPropertyStores(ownerType, property);
                SetDeclaringProperty(property, existing);
            }

            attributes = existing.Concat(attributes);

            // OrderBy is stable, so stores of equal priority keep existing-then-supplied order:
            // existing [Low] plus supplied [High, Low] gives [High, existing Low, supplied Low].
            var result = attributes.OrderBy(a => a.Priority).ToArray();
            data.PropertyStores[propertyName] = result;

            return result;
        }

        private static void SetDeclaringProperty(PropertyInfo property, IEnumerable<PropertyStorageAttribute> attributes)
        {
            foreach (PropertyStorageAttribute attribute in attributes)
            {
                attribute.DeclaringProperty = property;
            }
            
        }

        /// <summary>
        /// Returns the cached list; on the first request it builds, caches and returns the
        /// defaults, and a name missing from the type yields an empty list.
        /// </summary>
        public static IEnumerable<PropertyStorageAttribute> GetPropertyStores(Type ownerType, string propertyName)
        {
            PropertyUpdateTypeData data = GetTypeData(ownerType);
            PropertyStorageAttribute[] result;
            if (!data.PropertyStores.TryGetValue(propertyName, out result))
            {
                // No exisiting property return default values
                var property = ownerType.GetProperty(propertyName);
                return AddPropertyStores(ownerType, propertyName, property, Enumerable.Empty<PropertyStorageAttribute>());
            }
            return result;
        }

        /// <summary>
        /// Attributes on the property itself come first, then those on its property type; a null
        /// property gives an empty array.
        /// </summary>
        private static PropertyStorageAttribute[] BuildDefaultPropertyStores(Type ownerType, PropertyInfo pi)
        {
            var result = Enumerable.Empty<PropertyStorageAttribute>();
            if (pi != null)
            {
                result = result.Concat(GetAttributes(pi));

                if (!pi.PropertyType.IsPointer)
                    result = result.Concat(GetAttributes(pi.PropertyType));
            }
            return result.ToArray();
        }
    }
}
