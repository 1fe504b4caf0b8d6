/*
 * Serializes an object as one child element per property, using the property metadata that
 * PropertyUpdateData keeps for the runtime type. Only properties with a serialize attribute whose
 * modes are active in DataSerializer.CurrentContext take part, in ascending attribute Order.
 * Deserialize walks the child elements, finds the property whose name matches each element, and
 * stores the result of DataSerializer.DeserializeObject in it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

using XAMLUtilities.IO.Interfaces;
using XAMLUtilities.NotificationProperties;
using System.Reflection;

namespace XAMLUtilities.IO
{
    public class ContentDataSerializer : IDataSerializer
    {
        public virtual void Serialize(XmlWriter writer, object data)
        {
            foreach (var pud in GetProperties(data, true))
            {
                SerializeProperty(writer, data, pud.Property);
            }
        }

        protected IEnumerable<PropertyUpdatePropertyData> GetProperties(object data, bool serializing)
        {
            // Where runs before OrderBy, so properties without a SerializeAttribute are dropped
            // before their Order would be read.
            return PropertyUpdateData.GetTypeData(data.GetType()).AllProperties
                .Where(pud => FilterProperty(data, pud, serializing))
                .OrderBy(pud => pud.SerializeAttribute.Order);
        }

        protected virtual bool FilterProperty(object data, PropertyUpdatePropertyData property, bool serializing)
        {
            if (property.SerializeAttribute == null)
                return false;
            if(!DataSerializer.CurrentContext.IsModeActive(property.SerializeAttribute.Modes))
                return false;
            // A ShouldSerialize method is consulted only when writing; on reading, a property with
            // an attribute in an active mode is always eligible.
            return !serializing || property.ShouldSerializeMethod == null || property.ShouldSerializeMethod(data);
        }

        public static void SerializeProperty(XmlWriter writer, object data, PropertyInfo property)
        {
            object innerValue = property.GetValue(data, null);
            // The element is named after the property, and the declared property type is passed
            // along with the runtime value.
            DataSerializer.SerializeObject(writer, innerValue, property.Name, property.PropertyType);
        }

        public virtual void Deserialize(XPathNavigator reader, object data)
        {
            if (!reader.MoveToFirstChild())
                return;
            var typeData = PropertyUpdateData.GetTypeData(data.GetType());
            do
            {
                // Elements that match no known property, or whose property fails the filter or has
                // no setter, are skipped silently.
                var property = PropertyUpdateData.GetPropertyUpdateData(typeData, reader.Name);
                if ((null != property) && FilterProperty(data, property, false) && property.Property.CanWrite)
                {
                    if (property.Property.CanRead)
                    {
                        // The current value is passed in so DataSerializer can fill the existing
                        // object, and whatever it returns is written back.
                        object innerData = property.Property.GetValue(data, null);
                        innerData = DataSerializer.DeserializeObject(reader, innerData, reader.Name, property.Property.PropertyType);
                        property.Property.SetValue(data, innerData, null);
                    }
                    else
                    {
                        // A write-only property has no current value to reuse, so it is always
                        // deserialized from null.
                        var innerData = DataSerializer.DeserializeObject(reader, null, reader.Name, property.Property.PropertyType);
                        property.Property.SetValue(data, innerData, null);
                    }
                }
            } while (reader.MoveToNext());
        }
    }
}
