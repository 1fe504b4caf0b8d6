/*
 * Loads a named list through the stream source and DataSerializer and returns a typed array, or
 * null. Enum element types read no document: official mode returns every enum value, and other
 * modes return null. For other types, the named XML document is deserialized and post-processed by
 * RootListLoader.PostProcessList. Any exception while loading or converting gives null.
 */
using System;
using System.Linq;
using XAMLUtilities.IO;
using XAMLUtilities.IO.Interfaces;

namespace XAMLUtilities.IO
{
    public class SimpleListLoader : ListLoader
    {
        protected internal override TElementType[] DeserializeList<TElementType>(string name)
        {
            if (typeof(TElementType).IsEnum)
            {
                if (DataSerializer.CurrentContext.UseOfficial)
                    return (TElementType[])Enum.GetValues(typeof(TElementType));
            }
            else
                try
                {
                    var navigator = LoadDocument(name);
                    if (navigator != null)
                    {
                        var result = DataSerializer.DeserializeObject(DataSerializer.OpenForDeserialization(navigator), null);
                        // OfType drops entries of other types and nulls, so only TElementType
                        // items reach PostProcessList.
                        return RootListLoader.PostProcessList((result as System.Collections.IEnumerable).OfType<TElementType>().ToArray());
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            return null;
        }

        protected internal override System.Xml.XPath.XPathNavigator LoadDocument(string name)
        {
            return XAMLUtilities.IO.StreamSource.OpenReadXml(this.StreamSource, name, DataSerializer.CurrentContext.UseOfficial, DataSerializer.CurrentContext.UseText);
        }
    }
}
