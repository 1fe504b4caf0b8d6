/*
 * Holds the reflected metadata for one property and runs its change pipeline: writing a value,
 * invalidating it, and reading it through a chain of PropertyStorageAttribute stores. Stores are
 * resolved per runtime owner type and kept in a ClassSpecificPropertyUpdatePropertyData for each
 * type. Each list combines stores added at runtime for that type and its base types with
 * attributes on the property and on its property type. The combined list is built on first use,
 * initialized against the owner type, and ordered by Priority. UpdatePropertyValue,
 * InvalidateProperty and GetPropertyValue all pick the stores by
 * dataSource.DataSourceOwner.GetType() and finish by raising PropertyChanged through the data
 * source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using XAMLUtilities.Attributes;
using XAMLUtilities.NotificationProperties.Interfaces;

namespace XAMLUtilities.NotificationProperties
{
    public class PropertyUpdatePropertyData
    {
        /// <summary>
        /// Store lists for one owner type; created on demand by GetClassSpecificData and never
        /// removed.
        /// </summary>
        private class ClassSpecificPropertyUpdatePropertyData
        {
            PropertyStorageAttribute[] finalPropertyStores;
            PropertyStorageAttribute[] finalGetPropertyStores;
            public ClassSpecificPropertyUpdatePropertyData(PropertyUpdatePropertyData parent, Type type)
            {
                Type = type;
                Parent = parent;
            }

            public Type Type { get; set; }

            public PropertyUpdatePropertyData Parent { get; set; }

            public PropertyStorageAttribute[] FinalPropertyStores
            {
                get
                {
                    // Both arrays are filled together, so either getter builds both. Stores added
                    // to this type or a base type after the first build are not included.
                    if (finalPropertyStores == null)
                    {
                        BuildFinalPropertyStores();
                    }
                    return finalPropertyStores;
                }
            }
            public PropertyStorageAttribute[] FinalGetPropertyStores
            {
                get
                {
                    if (finalGetPropertyStores == null)
                    {
                        BuildFinalPropertyStores();
                    }
                    return finalGetPropertyStores;
                }
            }

            public List<PropertyStorageAttribute> DynamicPropertyStores { get; private set; }
            internal void AppendDynamicPropertyStores(IEnumerable<PropertyStorageAttribute> attributes)
            {
                if (DynamicPropertyStores == null)
                {
                    DynamicPropertyStores = new List<PropertyStorageAttribute>();
                }
                DynamicPropertyStores.AddRange(attributes);
            }

            private void BuildFinalPropertyStores()
            {
                // Append All Dynamic Property Stores
                IEnumerable<PropertyStorageAttribute> ps = Enumerable.Empty<PropertyStorageAttribute>();
                // Walks from the owner type up the base-type chain, so dynamic stores registered
                // for the most derived type come first, followed by those of each base type.
                for (var t = Type; t != null; t = t.BaseType)
                {
                    var propertyData = Parent.GetClassSpecificData(t);
                    if (propertyData != null && propertyData.DynamicPropertyStores != null)
                    {
                        ps = ps.Concat(propertyData.DynamicPropertyStores);
                    }
                }
                // Append Default Property Stores after Dynamic Stores
                ps = ps.Concat(BuildDefaultPropertyStores(Parent.Property));

                // Initialize all Property Stores
                foreach (var pi in ps)
                {
                    pi.Initialize(Type, Parent);
                }

                // Store Property Stores
                finalPropertyStores = ps.OrderBy(a => a.Priority).ToArray();
                // The get chain is the subset of the sorted stores that report ImplementsGet, kept
                // in the same priority order.
                finalGetPropertyStores = finalPropertyStores.Where(p => p.ImplementsGet).ToArray();
            }
            static IEnumerable<PropertyStorageAttribute> BuildDefaultPropertyStores(PropertyInfo pi)
            {
                var ps = Enumerable.Empty<PropertyStorageAttribute>();
                if (pi != null)
                {
                    // Append Property Attribute Stores
                    ps = ps.Concat(PropertyUpdateData.GetAttributes(pi));

                    // Append PropertyType Stores
                    if (!pi.PropertyType.IsPointer)
                    {
                        ps = ps.Concat(PropertyUpdateData.GetTypeStores(pi.PropertyType));
                    }
                }
                return ps;
            }
        }

        /// <summary>
        /// Filled only when the property's SerializeAttribute sets CallShouldSerialize; otherwise
        /// it stays null.
        /// </summary>
        Func<object, bool> shouldSerializeMethod;

        public PropertyUpdatePropertyData(PropertyUpdateTypeData typeData, PropertyInfo property)
        {
            TypeData = typeData;
            Property = property;
            PropertyName = Property.Name;
            SerializeAttribute = Property.GetCustomAttributes(typeof(SerializeAttribute), true).FirstOrDefault() as SerializeAttribute;
            OwnedAttribute = Property.GetCustomAttributes(typeof(OwnedObjectAttribute), true).FirstOrDefault() as OwnedObjectAttribute;

            // Finish Setting up should serialize
            if (SerializeAttribute != null && SerializeAttribute.CallShouldSerialize)
            {
                // The helper looks on typeData.Type for a method named ShouldSerialize followed by
                // the property name, and writes what it finds through the ref field.
                MethodCacheAttributeHelpers.GetMethod(typeData.Type,
                    null, "ShouldSerialize" + PropertyName, ref shouldSerializeMethod);
            }
        }

        public string PropertyName { get; set; }
        public PropertyUpdateTypeData TypeData { get; set; }
        public PropertyInfo Property { get; set; }
        public SerializeAttribute SerializeAttribute { get; private set; }
        public OwnedObjectAttribute OwnedAttribute { get; set; }
        public Func<object, bool> ShouldSerializeMethod
        {
            get
            {
                return shouldSerializeMethod;
            }
        }

        /// <summary>
        /// Registers extra stores for one owner type; they also apply to its derived types when
        /// those types' store lists are built.
        /// </summary>
        public void AddPropertyStores(Type ownerType, params PropertyStorageAttribute[] attributes)
        {
            var data = GetClassSpecificData(ownerType);
            data.AppendDynamicPropertyStores(attributes);
        }
        Dictionary<Type, ClassSpecificPropertyUpdatePropertyData> classDataCache = new Dictionary<Type, ClassSpecificPropertyUpdatePropertyData>();
        ClassSpecificPropertyUpdatePropertyData GetClassSpecificData(Type ownerType)
        {
            ClassSpecificPropertyUpdatePropertyData result;
            if (!classDataCache.TryGetValue(ownerType, out result))
            {
                classDataCache.Add(ownerType, result = new ClassSpecificPropertyUpdatePropertyData(this, ownerType));
            }
            return result;
        }

        public bool UpdatePropertyValue<TValueType>(IHasDataSource dataSource, ref TValueType currentValue, TValueType newValue)
        {
            return UpdatePropertyValue(dataSource.PropertyChangedStore, ref currentValue, newValue);
        }

        /// <summary>
        /// Returns false and does nothing when Object.Equals finds the values equal, for example 3
        /// and 3. Otherwise it assigns the field first, then lets each store in priority order see
        /// the old value and adjust the new one through the ref. PropertyChanged is raised last, so
        /// listeners read the final value.
        /// </summary>
        public bool UpdatePropertyValue<TValueType>(IDataSource dataSource, ref TValueType currentValue, TValueType newValue)
        {
            var oldValue = currentValue;
            var result = !Object.Equals(currentValue, newValue);
            if (result)
            {
                currentValue = newValue;
                // Stores are chosen by the owner's runtime type, so a derived class gets its own
                // dynamic stores as well as those of its bases.
                var data = GetClassSpecificData(dataSource.DataSourceOwner.GetType());
                // Update Stores
                foreach (var ps in data.FinalPropertyStores)
                {
                    ps.UpdatePropertyValue(dataSource.DataSourceOwner, dataSource, oldValue, ref currentValue);
                }
                // Property has changed, so call INotifyPropertyChanged
                dataSource.OnPropertyChanged(PropertyName);
            }
            return result;
        }

        public void InvalidateProperty(IHasDataSource owner)
        {
            InvalidateProperty(owner.PropertyChangedStore);
        }

        /// <summary>
        /// Runs every store's invalidation with a null value and raises PropertyChanged
        /// unconditionally, even when nothing changed.
        /// </summary>
        public void InvalidateProperty(IDataSource dataSource)
        {
            // Get Method Information from Property Dictionary
            var data = GetClassSpecificData(dataSource.DataSourceOwner.GetType());

            // Update Stores
            foreach (var ps in data.FinalPropertyStores)
            {
                ps.InvalidateProperty(dataSource.DataSourceOwner, dataSource, null);
            }
            // Property has changed, so call INotifyPropertyChanged
            dataSource.OnPropertyChanged(PropertyName);
        }

        public TValueType GetPropertyValue<TValueType>(IHasDataSource owner, ref TValueType value)
        {
            return this.GetPropertyValue(owner.PropertyChangedStore, ref value);
        }
        /// <summary>
        /// Starts from the field's value and passes it through each get store in turn, so a later
        /// store sees what an earlier one produced. When a store reports true, the field is brought
        /// up to date through UpdatePropertyValue, which runs the full store chain and raises
        /// PropertyChanged only if the value differs. The returned value is the one left by the
        /// last get store.
        /// </summary>
        public TValueType GetPropertyValue<TValueType>(IDataSource dataSource, ref TValueType value)
        {
            // Keyed by the owner's type, matching updates.
            var data = GetClassSpecificData(dataSource.DataSourceOwner.GetType());
            // Get Method Information from Property Dictionary
            var getPropertyStores = data.FinalGetPropertyStores;

            // Update Stores
            TValueType storedValue = value;
            for (int i = 0; i < getPropertyStores.Length; i++)
            {
                var ps = getPropertyStores[i];
                if (ps.GetPropertyValue(dataSource.DataSourceOwner, dataSource, ref storedValue))
                {
                    UpdatePropertyValue(dataSource, ref value, storedValue);
                }
            }

            // Return Result
            return storedValue;
        }

    }
}
