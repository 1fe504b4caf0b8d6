/*
 * Converts primitive values to and from XML text. Byte arrays are written as base64 and other
 * values as invariant-culture text. Reading parses the node value into the type that
 * DataSerializer.ExtractXmlType resolves. Root-level writing is handed to
 * DataSerializer.DefaultRootSerializer. The inner Deserialize does nothing, because the root
 * Deserialize returns the parsed value directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using XAMLUtilities.IO.Interfaces;

namespace XAMLUtilities.IO
{
    public class PrimitiveDataSerializer : IRootDataSerializer, IDataSerializer
    {
        public void Serialize(XmlWriter writer, object data)
        {
            string value = null;
            if (data is byte[])
                value = Convert.ToBase64String(data as byte[]);
            else if (data != null)
                value = Convert.ToString(data, CultureInfo.InvariantCulture);
            // Convert.ToString yields True or False for booleans, so the text is lowercased to
            // true or false.
            if (data is bool)
                value = value.ToLowerInvariant();
            writer.WriteValue(value);
        }

        public void Deserialize(XPathNavigator reader, object data)
        {
        }

        public void Serialize(XmlWriter writer, object data, string name, Type expectedType, IEnumerable<IDataSerializer> innerSerializers)
        {
            DataSerializer.DefaultRootSerializer.Serialize(writer, data, name, expectedType, innerSerializers);
        }

        public object Deserialize(XPathNavigator reader, object existingObject, string name, Type expectedType, Func<Type, object, IEnumerable<IDataSerializer>> innerSerializers)
        {
            var type = DataSerializer.ExtractXmlType(reader, existingObject, name, expectedType);
            var data = reader.Value;
            if (type == typeof(byte[]))
                return Convert.FromBase64String(data);
            // Enum.Parse accepts either a member name or its numeric text.
            if (type.IsEnum)
                return Enum.Parse(type, data);
            try
            {
                // Invariant culture is tried first and the current culture second. Text written by
                // Serialize, such as 1.5, parses on any machine.
                return Convert.ChangeType(data, type, CultureInfo.InvariantCulture);
            }
            catch
            {
                try
                {
                    return Convert.ChangeType(data, type);
                }
                catch
                {
                    // If both conversions fail, a string becomes null and any other type becomes
                    // its default instance, for example 0 for int.
                    if (type == typeof(string))
                        return null;
                    return Activator.CreateInstance(type);
                }
            }
        }
    }
}
