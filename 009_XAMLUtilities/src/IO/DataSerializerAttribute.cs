/*
 * Attribute that names the serializer types to use for a data type. GetRootSerializer and
 * GetSerializers build instances of those types through Activator on each call, so each type needs
 * a public parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using XAMLUtilities.IO.Interfaces;

namespace XAMLUtilities.IO
{
    public abstract class BaseDataSerializerAttribute : Attribute, IDataSerializerSource
    {
        public bool SkipDefaultSerializers { get; set; }

        public abstract IRootDataSerializer GetRootSerializer(Type dataType, object data);

        public abstract IEnumerable<IDataSerializer> GetSerializers(Type dataType, object data);
    }

    public class DataSerializerAttribute : BaseDataSerializerAttribute
    {
        public Type RootDataSerializerType { get; set; }

        public Type[] AdditionalSerializerTypes { get; set; }

        public DataSerializerAttribute(Type rootDataSerializerType, params Type[] additionalSerializerTypes)
        {
            RootDataSerializerType = rootDataSerializerType;
            AdditionalSerializerTypes = additionalSerializerTypes;
        }

        public override IRootDataSerializer GetRootSerializer(Type dataType, object data)
        {
            // A null root type means the attribute supplies no root serializer.
            if (RootDataSerializerType != null)
                return Activator.CreateInstance(this.RootDataSerializerType) as IRootDataSerializer;
            else 
                return null;
        }

        public override IEnumerable<IDataSerializer> GetSerializers(Type dataType, object data)
        {
            // The Select is lazy, so each enumeration creates new instances. A type that does not
            // implement IDataSerializer yields null through the as cast. If no additional types
            // were given, params makes this an empty sequence.
            return AdditionalSerializerTypes.Select(t => Activator.CreateInstance(t) as IDataSerializer);
        }
    }
}
