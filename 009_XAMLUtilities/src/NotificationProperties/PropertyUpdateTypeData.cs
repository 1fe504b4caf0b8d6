/*
 * Per-type reflection data used by PropertyUpdateData. It holds a name-keyed dictionary of
 * property data filled on demand, plus lazily cached lists of every non-indexed instance property
 * and of the serializer source attributes on the type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using XAMLUtilities.Attributes;
using XAMLUtilities.IO.Interfaces;

namespace XAMLUtilities.NotificationProperties
{
    public class PropertyUpdateTypeData
    {
        PropertyUpdatePropertyData[] allProperties;
        IDataSerializerSource[] dataSerializerSources;

        public PropertyUpdateTypeData(Type type)
        {
            Type = type;
            PropertyData = new Dictionary<string, PropertyUpdatePropertyData>();
        }

        /// <summary>
        /// Reads the type's PropertyStorageAttribute attributes, inherited ones included, anew on
        /// every access.
        /// </summary>
        public PropertyStorageAttribute[] TypePropertyStores { get { return PropertyUpdateData.GetAttributes(Type).ToArray(); } }

        public Dictionary<string, PropertyUpdatePropertyData> PropertyData { get; private set; }
        public PropertyUpdatePropertyData[] AllProperties
        {
            get
            {
                if (allProperties == null)
                {
                    // Indexers are excluded, and each property is resolved through its declaring
                    // type so that inherited properties share their base type's data.
                    allProperties = Type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Where(pi => pi.GetIndexParameters().Length == 0)
                        .Select(pi => PropertyUpdateData.GetPropertyUpdateData(pi.DeclaringType, pi.Name))
                        .ToArray();
                }
                return allProperties;
            }
        }

        public IDataSerializerSource[] DataSerializerSources
        {
            get
            {
                if (dataSerializerSources == null)
                {
                    // Collects the attributes implementing IDataSerializerSource, inherited ones
                    // included, once per type.
                    dataSerializerSources = (IDataSerializerSource[])Type.GetCustomAttributes(typeof(IDataSerializerSource), true);
                }
                return dataSerializerSources;
            }
        }
        public Type Type { get; set; }

    }
}
