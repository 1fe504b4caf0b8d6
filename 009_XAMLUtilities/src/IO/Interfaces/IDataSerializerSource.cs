/*
 * Supplies a root serializer and inner serializers for each data type and instance, and a flag for
 * skipping the default serializers.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace XAMLUtilities.IO.Interfaces
{
    public interface IDataSerializerSource
    {
        IRootDataSerializer GetRootSerializer(Type dataType, object data);

        IEnumerable<IDataSerializer> GetSerializers(Type dataType, object data);

        bool SkipDefaultSerializers { get; }
    }
}
