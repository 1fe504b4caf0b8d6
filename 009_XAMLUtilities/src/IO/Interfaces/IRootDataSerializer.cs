/*
 * Serializes or deserializes a named top-level object against an expected type. Reading may reuse
 * an existing object and returns the result, and inner serializers arrive per type and instance
 * through a callback.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml;

namespace XAMLUtilities.IO.Interfaces
{
    public interface IRootDataSerializer
    {
        void Serialize(XmlWriter writer, object data, string name, Type expectedType, IEnumerable<IDataSerializer> innerSerializers);

        object Deserialize(XPathNavigator reader, object existingObject, string name, Type expectedType, Func<Type, object, IEnumerable<IDataSerializer>> innerSerializers);
    }
}
