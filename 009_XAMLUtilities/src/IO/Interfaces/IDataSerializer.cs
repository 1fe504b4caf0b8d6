/*
 * Writes an object's data to XML and reads XML back into an existing object.
 */
using System.Xml.XPath;
using System.Xml;

namespace XAMLUtilities.IO.Interfaces
{
    public interface IDataSerializer
    {
        void Serialize(XmlWriter writer, object data);

        void Deserialize(XPathNavigator reader, object data);
    }
}
