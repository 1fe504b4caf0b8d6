/*
 * Default root serializer. It writes an element for an object and lets a sequence of inner
 * serializers fill in its content, then reads the element back the same way. WriteXmlType decides
 * whether an element is opened, and only then do the inner serializers run and the element get
 * closed. On reading, the innerSerializers factory is given the resolved type and the target
 * object. Arrays are first collected into a List<object> and copied into a typed array at the end.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using XAMLUtilities.IO.Interfaces;

namespace XAMLUtilities.IO
{
    public class RootDataSerializer : IRootDataSerializer
    {
        public void Serialize(XmlWriter writer, object data, string name, Type expectedType, IEnumerable<IDataSerializer> innerSerializers)
        {
            // WriteEndElement is called only in this branch, so it pairs with the element that
            // WriteXmlType opened.
            if (DataSerializer.WriteXmlType(writer, data, name, expectedType))
            {
                foreach (var serializer in innerSerializers)
                    serializer.Serialize(writer, data);
                writer.WriteEndElement();
            }
        }

        public object Deserialize(XPathNavigator reader, object existingObject, string name, Type expectedType, Func<Type, object, IEnumerable<IDataSerializer>> innerSerializers)
        {
            var type = DataSerializer.ExtractXmlType(reader, existingObject, name, expectedType);

            // An existing object is filled in place, so its identity survives loading. An array
            // cannot grow, so it is always gathered anew.
            if (existingObject == null || type.IsArray)
                if (type.IsArray)
                    existingObject = new List<object>();
                else
                    existingObject = Activator.CreateInstance(type);

            foreach (var serializer in innerSerializers(type, existingObject))
            {
                // Each serializer gets its own clone, so a serializer that moves its navigator
                // does not change where the next one starts.
                var clonedReader = reader.Clone();
                serializer.Deserialize(clonedReader, existingObject);
            }
            
            if (type.IsArray)
            {
                var enumerable = existingObject as List<object>;
                var sourceArray = enumerable.ToArray();
                // Example: for int[] with three collected items, an int array of length 3 is
                // created and Array.CopyTo unboxes each item into it.
                var outputArray = Array.CreateInstance(type.GetElementType(), sourceArray.Length);
                sourceArray.CopyTo(outputArray, 0);
                return outputArray;
            }

            return existingObject;
        }
    }
}
