/*
 * Writes and reads collections as sequences of child XML elements, passing each element to
 * DataSerializer with the collection's element type. Serialize sends every item of an enumerable
 * out in enumeration order. Deserialize matches child nodes to list slots by position: it
 * deserializes into existing items while there are any, and appends new items after that.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.IO.Interfaces;

namespace XAMLUtilities.IO
{
    public class CollectionSerializer : IDataSerializer
    {
        public void Serialize(XmlWriter writer, object data)
        {
            var items = data as System.Collections.IEnumerable;
            var itemType = ListHelpers.GetElementType(data as System.Collections.IEnumerable);
            if(items != null) 
            {
                foreach (var item in items)
                {
                    DataSerializer.SerializeObject(writer, item, null, itemType);
                }
            }
        }

        public void Deserialize(XPathNavigator reader, object data)
        {
            // With no child nodes the collection is left exactly as it was.
            if(!reader.MoveToFirstChild())
                return;
            var collection = data as System.Collections.IList;
            var itemType = ListHelpers.GetElementType(collection);
            var collectionEnumerator = collection.GetEnumerator();
            int itemIndex = 0;
            do
            {
                object dataItem = null;
                // Once this is null it stays null, so after the first append every later node is
                // appended too. For example, with a 2-item list and 3 child nodes, nodes 1 and 2
                // update indexes 0 and 1, and node 3 is added.
                if(collectionEnumerator != null && itemIndex < collection.Count)
                {
                    dataItem = collection[itemIndex];
                }
                else 
                {
                    collectionEnumerator = null;
                }
                object newDataItem = DataSerializer.DeserializeObject(reader, dataItem, null, itemType);
                if(dataItem == null)
                {
                    collection.Add(newDataItem);
                    collectionEnumerator = null; // the enumerator is invalid once the list has been modified
                }
                else if(!ReferenceEquals(newDataItem, dataItem))
                {
                    // The slot is written only when DataSerializer returned a different object
                    // than the one it was given.
                    collection[itemIndex] = newDataItem;
                }
                itemIndex++;
            } while(reader.MoveToNext());
        }
    }
}
