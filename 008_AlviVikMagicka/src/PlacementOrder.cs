/*
 * Two placement orders, serialized by XmlSerializer under the namespace given in the XmlType
 * attribute.
 */
using System.Xml.Serialization;

namespace AlviVik.Magicka
{
    [XmlType(Namespace="http://www.wizards.com/magicka")]
    public enum PlacementOrder
    {
        TOP,
        BOTTOM
    }
}
