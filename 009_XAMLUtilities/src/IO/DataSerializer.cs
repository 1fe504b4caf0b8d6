/*
 * Converts model objects to XML streams and back. It picks a serializer for each object by its
 * type and by any custom sources registered for that type. Every read or write runs inside a
 * session: a DataSerializerContext is pushed on a static stack and becomes CurrentContext for the
 * serializers and stream helpers. When the action ends, the context is popped and disposed. A root
 * serializer receives each object together with a lazily built sequence of additional serializers
 * for primitives, dictionaries, collections or plain objects. Streams come from the context's
 * ListLoader chain, whose stream sources map names to files or to parts inside packages, and
 * indexable objects can write their body to a separate stream named by their ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using XAMLUtilities.IO.Interfaces;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.IO
{
    /// <summary>
    /// The default serializer instances below are single objects shared by every call and every
    /// session.
    /// </summary>
    public static class DataSerializer
    {
        private static IRootDataSerializer defaultRootSerializer = new RootDataSerializer();

        private static IDataSerializer defaultSerializer = new ContentDataSerializer();

        private static IDataSerializer defaultCollectionSerializer = new CollectionSerializer();

        private static IDataSerializer defaultDictionarySerializer = new DictionaryDataSerializer();

        private static PrimitiveDataSerializer defaultPrimitiveSerializer = new PrimitiveDataSerializer();

        public static IRootDataSerializer DefaultRootSerializer {
            get { return defaultRootSerializer; }
        }

        public static IDataSerializer DefaultSerializer {
            get { return defaultSerializer; }
        }

        public static IDataSerializer DefaultCollectionSerializer {
            get { return defaultCollectionSerializer; }
        }

        public static IDataSerializer DefaultDictionarySerializer {
            get { return defaultDictionarySerializer; }
        }

        public static PrimitiveDataSerializer DefaultPrimitiveSerializer {
            get { return defaultPrimitiveSerializer; }
        }

        /// <summary>
        /// Returns null for a null source; otherwise positions a new navigator the same way the
        /// navigator overload does.
        /// </summary>
        public static XPathNavigator OpenForDeserialization(this IXPathNavigable navigable)
        {
            if (navigable == null)
                return null;

            return navigable.CreateNavigator().OpenForDeserialization();
        }

        public static XPathNavigator OpenForDeserialization(this XPathNavigator navigator)
        {
            if (navigator == null)
                return null;

            // A navigator on the document root is moved to its first child node, so readers start
            // inside the document rather than above it; a navigator on any other node is returned
            // where it stands.
            if (navigator.NodeType == XPathNodeType.Root)
                navigator.MoveToFirstChild();

            return navigator;
        }

        /// <summary>
        /// Static, so all threads share one stack. Sessions nest by pushing and popping, and
        /// serializers always see the innermost context.
        /// </summary>
        private static Stack<DataSerializerContext> contexts = new Stack<DataSerializerContext>();

        /// <summary>
        /// Peek throws InvalidOperationException when no session is running, so every member that
        /// reads CurrentContext must be called from inside an ExecuteSerializationSession action.
        /// </summary>
        public static DataSerializerContext CurrentContext {
            get { return contexts.Peek(); }
        }
        public static void ExecuteSerializationSession(ModelRoot owner, ListLoader listLoader, string streamName, bool useOfficial, SerializationMode mode, Action action)
        {
            var context = new DataSerializerContext(owner, listLoader, streamName, useOfficial, mode);
            context.ExecuteSerializationSession(action);
        }

        /// <summary>
        /// The finally block pops and disposes the context even when the action throws, so the
        /// stack stays balanced. Nested sessions, such as the body session in
        /// IndexableDataSerializer, leave the outer context current again when they end.
        /// </summary>
        public static void ExecuteSerializationSession(this DataSerializerContext context, Action action)
        {
            contexts.Push(context);
            try
            {
                action();
            }
            finally
            {
                DataSerializerContext existing = contexts.Pop();
                existing.Dispose();
            }
        }

        /// <summary>
        /// Writes through this overload always run in HandleHeader mode, which
        /// IndexableDataSerializer checks to decide whether to write separate body streams.
        /// </summary>
        public static void Serialize(this ModelRoot owner, ListLoader listLoader, string streamName, bool useOfficial, object data, string name, Type expectedType)
        {
            ExecuteSerializationSession(owner, listLoader, streamName, useOfficial, SerializationMode.HandleHeader, () => SerializeObject(data, name, expectedType));

        }

        /// <summary>
        /// Runs in the given context's own mode, unlike the ModelRoot overload, which fixes
        /// HandleHeader.
        /// </summary>
        public static void Serialize(this DataSerializerContext context, object data, string name, Type expectedType)
        {
            context.ExecuteSerializationSession(() => SerializeObject(data, name, expectedType));
        }

        /// <summary>
        /// Opens the session's own stream with no sub-name and disposes the XML writer when done,
        /// so it only works inside a session.
        /// </summary>
        private static void SerializeObject(object data, string name, Type expectedType)
        {
            using (XmlWriter writer = CurrentContext.OpenWrite().OpenWriteXml(CurrentContext.UseText))
            {
                SerializeObject(writer, data, name, expectedType);
            }
        }

        /// <summary>
        /// Returns null when the loader chain yields no document for the stream name. The mode is
        /// passed through so serializers can test HandleBody or Export.
        /// </summary>
        public static object Deserialize(this ModelRoot owner, ListLoader listLoader, string streamName, bool useOfficial, SerializationMode mode, object existingObject, string name, Type expectedType)
        {
            object retVal = null;
            ExecuteSerializationSession(owner, listLoader, streamName, useOfficial, mode, () =>
            {
                XPathNavigator reader = CurrentContext.OpenReadXml();
                if (reader == null)
                    return;

                retVal = DeserializeObject(reader.CreateNavigator(), existingObject, name, expectedType);
            });
            return retVal;
        }

        /// <summary>
        /// The runtime type of non-null data replaces expectedType when picking serializers. The
        /// original expectedType is still passed on, so a writer can tell whether the declared and
        /// actual types differ.
        /// </summary>
        public static void SerializeObject(XmlWriter writer, object data, string name, Type expectedType)
        {
            Type dataType = expectedType;
            if (data != null)
                dataType = data.GetType();

            IRootDataSerializer serializer = GetRootSerializer(dataType, data, true);
            serializer.Serialize(writer, data, name, expectedType, GetAdditionalSerializers(dataType, data));
        }

        public static object DeserializeObject(XPathNavigator reader, object existingObject, string name = null, Type expectedType = null)
        {
            // The type named in the XML takes precedence, and an existing object's own type
            // overrides both, since data is read into that instance.
            expectedType = ExtractXmlType(reader, existingObject, name, expectedType) ?? expectedType;


            if (existingObject != null)
                expectedType = existingObject.GetType();

            IRootDataSerializer rootSerializer = GetRootSerializer(expectedType, existingObject, true);
            // The method group is handed over so the root serializer can request content
            // serializers once it knows the concrete type.
            return rootSerializer.Deserialize(reader, existingObject, name, expectedType, GetAdditionalSerializers);
        }

        /// <summary>
        /// Maps a type to its XML name. string is tested before IEnumerable because string is
        /// enumerable; every other enumerable, dictionaries included, becomes Array. For a generic
        /// non-enumerable type, a null element name is set to the part before the backtick:
        /// Wrapper`1 gives element Wrapper, while the type name stays Wrapper`1. The namespace is
        /// always empty.
        /// </summary>
        public static XmlQualifiedName GetTypeName(Type type, ref string elementName)
        {
            string xmlTypeName;
            if (type == typeof(string))
                xmlTypeName = "string";
            else if (type.Name == "KeyValuePair`2")
                xmlTypeName = "KeyValuePair";
            else if (typeof(IEnumerable).IsAssignableFrom(type))
                xmlTypeName = "Array";
            else
            {
                if (type.IsGenericType)
                    elementName = elementName ?? type.Name.Substring(0, type.Name.IndexOf('`'));
                xmlTypeName = type.Name;
            }

            return new XmlQualifiedName(xmlTypeName);
        }

        /// <summary>
        /// Writes only the local type name, since GetTypeName never sets a namespace; its
        /// element-name output is discarded.
        /// </summary>
        public static void WriteTypeAsString(XmlWriter writer, Type type)
        {
            string useless = null;
            XmlQualifiedName qualifiedName = GetTypeName(type, ref useless);
            writer.WriteQualifiedName(qualifiedName.Name, qualifiedName.Namespace);
        }

        /// <summary>
        /// Selection order: the object itself if it is an IDataSerializerSource, then the first
        /// non-null result from the type's registered sources, then the built-in primitive,
        /// KeyValuePair or default root serializer. With useCustom false, only the built-in choices
        /// are considered.
        /// </summary>
        public static IRootDataSerializer GetRootSerializer(Type dataType, object data, bool useCustom)
        {
            if (useCustom)
            {
                IDataSerializerSource source = data as IDataSerializerSource;
                if (source != null)
                    return source.GetRootSerializer(dataType, data);

                // dataType is preferred when given, whereas GetAdditionalSerializers looks sources
                // up by the runtime type of data.
                PropertyUpdateTypeData typeData = PropertyUpdateData.GetTypeData(dataType ?? data.GetType());
                foreach (IDataSerializerSource customSource in typeData.DataSerializerSources)
                {
                    IRootDataSerializer result = customSource.GetRootSerializer(dataType, data);
                    if (result != null)
                        return result;
                }
            }

            if (IsPrimitive(dataType))
                return DefaultPrimitiveSerializer;

            // KeyValuePair`2 matches any KeyValuePair<,> by simple name, and a new serializer is
            // created on each call.
            if (dataType.Name == "KeyValuePair`2")
                return new KeyValuePairSerializer();

            return DefaultRootSerializer;
        }

        /// <summary>
        /// CLR primitives such as int, bool and double count as primitive, as do string, enums and
        /// byte arrays. decimal and DateTime are not IsPrimitive, so they go to the other
        /// serializers.
        /// </summary>
        private static bool IsPrimitive(Type dataType)
        {
            return dataType.IsPrimitive || dataType == typeof(string) || dataType.IsEnum || dataType == typeof(byte[]);
        }

        public static IEnumerable<IDataSerializer> GetAdditionalSerializers(Type dataType, object data)
        {
            return GetAdditionalSerializers(dataType, data, true);
        }

        /// <summary>
        /// Lazy iterator: nothing is looked up until the caller enumerates. Custom sources yield
        /// their serializers in order, and a source with SkipDefaultSerializers ends the sequence,
        /// dropping later sources and the default. Otherwise one default follows:
        /// Dictionary&lt;string,int&gt; gives the dictionary serializer, List&lt;int&gt; the
        /// collection serializer and string the primitive one.
        /// </summary>
        public static IEnumerable<IDataSerializer> GetAdditionalSerializers(Type dataType, object data, bool useCustom)
        {
            if (data != null || dataType != null)
            {
                if (useCustom)
                {
                    // Custom sources are keyed by the runtime type when data exists, while the
                    // default below is chosen from dataType.
                    var typeData = PropertyUpdateData.GetTypeData(data != null ? data.GetType() : dataType);
                    foreach (IDataSerializerSource customSource in typeData.DataSerializerSources)
                    {
                        IEnumerable<IDataSerializer> serializers = customSource.GetSerializers(dataType, data);
                        foreach (IDataSerializer serializer in serializers)
                            yield return serializer;
                        if (customSource.SkipDefaultSerializers)
                            yield break;
                    }
                }

                if (IsPrimitive(dataType))
                    yield return DefaultPrimitiveSerializer;
                else if (typeof(IDictionary).IsAssignableFrom(dataType))
                    yield return DefaultDictionarySerializer;
                else if (typeof(IEnumerable).IsAssignableFrom(dataType))
                    yield return DefaultCollectionSerializer;
                else
                    yield return DefaultSerializer;
            }
        }

        /// <summary>
        /// Opens an element and leaves it open. On true, the caller writes the content and must
        /// call WriteEndElement; on false, for null data, nothing is written.
        /// </summary>
        public static bool WriteXmlType(XmlWriter writer, object data, string name, Type expectedType)
        {
            if (data == null)
                return false;

            Type actualType = null;
            if (data != null)
                actualType = data.GetType();

            // name may be filled in here for generic types. The element is therefore named by the
            // caller's name, then the generic base name, then the XML type name.
            XmlQualifiedName qualifiedName = GetTypeName(actualType, ref name);

            writer.WriteStartElement(name ?? qualifiedName.Name);

            // xsi:type is written whenever the declared type differs from the runtime type,
            // including when expectedType is null. For example, a List<int> declared as
            // IEnumerable gets xsi:type Array.
            if (expectedType != actualType)
            {
                writer.WriteStartAttribute("xsi", "type", "http://www.w3.org/2001/XMLSchema-instance");
                WriteTypeAsString(writer, actualType);
                writer.WriteEndAttribute();
            }
            // Declares the xsi prefix only when it is not already bound in scope, so nested
            // elements do not repeat the declaration.
            if (writer.LookupPrefix("http://www.w3.org/2001/XMLSchema-instance") == null)
                writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");

            return true;
        }

        /// <summary>
        /// Resolution order: the existing object's type, then xsi:type, then the element name when
        /// it differs from the expected element name (any element name when name is null). A found
        /// type is kept only if it is assignable to expectedType; otherwise expectedType is
        /// returned, so a given declared type is never contradicted.
        /// </summary>
        public static Type ExtractXmlType(XPathNavigator reader, object existingObject, string name, Type expectedType)
        {
            if (existingObject != null)
                return existingObject.GetType();

            Type dataType = null;
            

            string xsiType = reader.GetAttribute("type", "http://www.w3.org/2001/XMLSchema-instance");
            if (!string.IsNullOrEmpty(xsiType))
                dataType = ResolveXmlType(reader, xsiType);
            else if (reader.Name != name)
                dataType = ResolveXmlType(reader, reader.Name) ?? expectedType;

            if (dataType != null && expectedType != null)
                return expectedType.IsAssignableFrom(dataType) ? dataType : expectedType;

            return dataType ?? expectedType;
        }

        /// <summary>
        /// Built once when the class is first used. Keys are simple type names, so known types
        /// sharing a Name collide and the later one in enumeration order wins.
        /// </summary>
        private static Dictionary<string, Type> registeredTypes = LoadRegisteredTypes();

        private static Dictionary<string, Type> LoadRegisteredTypes()
        {
            var retVal = new Dictionary<string, Type>();
            foreach(var type in ModelRoots.GetAllKnownTypes().Distinct())
            {
                retVal[type.Name] = type;
            }
            // Add, unlike the indexer above, throws on a duplicate key, so no known type may use
            // these four names; the throw would surface from the static initializer. KeyValuePair
            // maps to the open generic type.
            retVal.Add("Array", typeof(List<object>));
            retVal.Add("string", typeof(string));
            retVal.Add("Int32", typeof(int));
            retVal.Add("KeyValuePair", typeof(KeyValuePair<,>));

            return retVal;
        }

        /// <summary>
        /// Only the part after the last colon is used, so q1:Int32 looks up Int32 and returns
        /// typeof(int); unknown names give null.
        /// </summary>
        public static Type ResolveXmlType(XPathNavigator reader, string xsiType)
        {
            string[] typeParts = xsiType.Split(':');
            string localTypeName = typeParts[typeParts.Length - 1];
            Type dataType;
            registeredTypes.TryGetValue(localTypeName, out dataType);
            return dataType;
        }
    }
    /// <summary>
    /// Per-session settings read by serializers through DataSerializer.CurrentContext; Mode and
    /// CurrentIndexable may change while a session runs.
    /// </summary>
    public class DataSerializerContext : IDisposable, ICloneable
    {
        public ModelRoot Owner { get; set; }
        public ListLoader ListLoader { get; set; }
        /// <summary>
        /// Name of root input folder or output folder.
        /// </summary>
        public string StreamName { get; set; }
        /// <summary>
        /// Passed to the stream source to choose official or custom storage, and to the
        /// configuration when UseText has no explicit value.
        /// </summary>
        public bool UseOfficial { get; set; }
        public SerializationMode Mode { get; set; }
        /// <summary>
        /// The outermost indexable being written or read; IndexableDataSerializer sets and clears
        /// it.
        /// </summary>
        public IIndexable CurrentIndexable { get; set; }

        public DataSerializerContext(ModelRoot owner, ListLoader listLoader, string streamName, bool useOfficial, SerializationMode mode)
            :this(listLoader, streamName, useOfficial, mode)
        {
            Owner = owner;
        }

        private DataSerializerContext(ListLoader listLoader, string streamName, bool useOfficial, SerializationMode mode)
        {
            this.ListLoader = listLoader;
            StreamName = streamName;
            UseOfficial = useOfficial;
            Mode = mode;
        }

        /// <summary>
        /// null means no explicit choice, so UseText asks the owner's configuration on every read.
        /// </summary>
        private bool? useText;

        public bool UseText {
            get { return useText ?? Owner.Config.ShouldExportText(UseOfficial); }
            set { useText = value; }
        }

        /// <summary>
        /// True when any bit of the given mode is set in Mode, so one context can have several
        /// modes active at once.
        /// </summary>
        public bool IsModeActive(SerializationMode mode)
        {
            return (Mode & mode) != 0;
        }

        public Stream OpenRead(string streamName)
        {
            return ListLoader.StreamSource.Open(BuildFullStreamName(streamName), UseOfficial, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Goes through the loader chain rather than the stream source; a null result means no
        /// document was found.
        /// </summary>
        public XPathNavigator OpenReadXml(string streamName = null)
        {            
            return ListLoader.LoadDocument(BuildFullStreamName(streamName));            
        }

        /// <summary>
        /// A sub-name is placed under the session's StreamName: StreamName Items with name 42 gives
        /// Items/42 with the platform separator. A null sub-name keeps StreamName itself.
        /// </summary>
        private string BuildFullStreamName(string streamName)
        {
            if(streamName != null)
                return Path.Combine(StreamName, streamName);
            return StreamName;
        }

        /// <summary>
        /// FileMode.Create replaces any existing stream of that name.
        /// </summary>
        public Stream OpenWrite(string streamName = null)
        {
            return ListLoader.StreamSource.Open(BuildFullStreamName(streamName), UseOfficial, FileMode.Create, FileAccess.ReadWrite);
        }

        /// <summary>
        /// Runs at the end of every session, nested ones included. It flushes the package pool but
        /// does not close streams the context opened.
        /// </summary>
        public void Dispose()
        {
            GeneralHelpers.PackagePool.FlushAll();
        }

         /// <summary>
         /// Shallow copy for a nested session. It keeps the same owner and loader, the private
         /// useText field (so an unset choice stays unset) and the current indexable. Changing Mode
         /// on the copy leaves the original untouched.
         /// </summary>
         public DataSerializerContext Clone()
        {
            return new DataSerializerContext(Owner, ListLoader, StreamName, UseOfficial, Mode)
            {
                useText = useText,
                CurrentIndexable = CurrentIndexable
            };
        }

         object ICloneable.Clone()
         {
             return Clone();
         }
    }

    /// <summary>
    /// Maps stream names to files under a base folder, and falls back to parts inside packages for
    /// missing files whose names contain a folder.
    /// </summary>
    public class FileStreamSourceWithBase : BaseStreamSource
    {
        public string BaseFilePath { get; set; }

        public string Extension { get; set; }

        /// <summary>
        /// Replaces the extension when one is configured, so Items/sword with Extension .xml
        /// becomes Items/sword.xml, then joins it to the folder from ResolveFilePath. Only that
        /// base folder is created, not any folder inside streamName.
        /// </summary>
        public virtual string GetFilePath(string streamName, bool useOfficial)
        {
            if(Extension != null)
                streamName = Path.ChangeExtension(streamName, Extension);
            string baseFilePath = ResolveFilePath(streamName, useOfficial);
            if (!Directory.Exists(baseFilePath))
                Directory.CreateDirectory(baseFilePath);
            return Path.Combine(baseFilePath, streamName);
        }

        public virtual string ResolveFilePath(string streamName, bool useOfficial)
        {
            return BaseFilePath;
        }

        /// <summary>
        /// An existing file is always opened directly. For a missing file whose name has a folder
        /// part, that folder is treated as a package and the file as a part in it, with null
        /// returned when no part is available. A missing file without a folder part gives null for
        /// FileMode.Open and is created otherwise.
        /// </summary>
        public override Stream Open(string streamName, bool useOfficial, FileMode fileMode, FileAccess fileAccess)
        {
            string filePath = GetFilePath(streamName, useOfficial);
            if(!File.Exists(filePath))
            {
                if (!string.IsNullOrEmpty(Path.GetDirectoryName(streamName)))
                {
                    System.IO.Packaging.PackagePart part = GetPackagePart(fileMode, filePath, Path.GetDirectoryName(filePath), fileAccess);
                    if (part != null)
                        return part.GetStream(fileMode);
                    return null;
                }
                else if (fileMode == FileMode.Open)
                    return null;
            }
            return File.Open(filePath, fileMode, fileAccess);
        }

        /// <summary>
        /// The part URI is the bare file name under the package root. An existing part is reused,
        /// Open mode never creates a part, and other modes add an uncompressed one; null comes back
        /// when the pool has no package for the folder.
        /// </summary>
        private static System.IO.Packaging.PackagePart GetPackagePart(FileMode fileMode, string filePath, string directoryName, FileAccess fileAccess)
        {
            System.IO.Packaging.Package package = GeneralHelpers.PackagePool.GetPackage(GeneralHelpers.PackagePool.GetPackagePath(directoryName), fileAccess);
            if (package == null)
                return null;
            Uri partUri = new Uri("/" + Path.GetFileName(filePath), UriKind.Relative);
            if (package.PartExists(partUri))
                return package.GetPart(partUri);
            else if (fileMode == FileMode.Open)
                return null;
            return package.CreatePart(partUri, "binary/data", System.IO.Packaging.CompressionOption.NotCompressed);
        }
    }
    /// <summary>
    /// Sends official data to BaseFilePath and user data to the same relative path under a fixed
    /// folder in the user's application-data folder.
    /// </summary>
    public class DataStoreFileStreamSource : FileStreamSourceWithBase
    {
        public string OfficialDataRoot { get { return BaseFilePath; } }

        /// <summary>
        /// Creates the folder if it is missing on every access, so callers can write without
        /// checking first.
        /// </summary>
        public string CustomStoreRoot {
            get {
                string customStoreRootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AdventureTools");
                if (!Directory.Exists(customStoreRootPath))
                    Directory.CreateDirectory(customStoreRootPath);
                return customStoreRootPath;
            }
        }

        /// <summary>
        /// If BaseFilePath is rooted, Path.Combine returns it unchanged and custom data shares the
        /// official root.
        /// </summary>
        public string CustomDataRoot { get { return Path.Combine(CustomStoreRoot, BaseFilePath); } }


        /// <summary>
        /// The choice depends only on useOfficial.
        /// </summary>
        public override string ResolveFilePath(string fileName, bool useOfficial)
        {
            if (!useOfficial)
                return CustomDataRoot;
            return OfficialDataRoot;
        }
    }
    /// <summary>
    /// Writes a dictionary as a flat run of sibling Key and Value elements and reads them back in
    /// pairs.
    /// </summary>
    public class DictionaryDataSerializer : IDataSerializer
    {
        public void Serialize(System.Xml.XmlWriter writer, object data)
        {
            IDictionary objDict = data as IDictionary;
            // Key and value types come from the IDictionary<,> interface, found by its full name.
            // For a non-generic dictionary both stay null, so no declared type is passed for the
            // entries.
            Type dictInterface = data.GetType().GetInterface(typeof(IDictionary<,>).FullName);
            Type objKeyType = null, objValueType = null;
            if (dictInterface != null)
            {
                objKeyType = dictInterface.GetGenericArguments()[0];
                objValueType = dictInterface.GetGenericArguments()[1];
            }

            foreach (DictionaryEntry entry in objDict)
            {
                DataSerializer.SerializeObject(writer, entry.Key, "Key", objKeyType);
                DataSerializer.SerializeObject(writer, entry.Value, "Value", objValueType);
            }
        }

        public void Deserialize(XPathNavigator reader, object data)
        {
            IDictionary objDict = data as IDictionary;
            Type dictInterface = data.GetType().GetInterface(typeof(IDictionary<,>).FullName);
            Type objKeyType = null, objValueType = null;
            if (dictInterface != null)
            {
                objKeyType = dictInterface.GetGenericArguments()[0];
                objValueType = dictInterface.GetGenericArguments()[1];
            }

            // An element with no children leaves the dictionary untouched.
            if (!reader.MoveToFirstChild())
                return;

            // Each pass reads a Key, then steps to its Value sibling: children Key, Value, Key,
            // Value add two entries. The clones keep nested reads from moving this navigator, and
            // a null key ends the loop.
            do
            {
                object key = DataSerializer.DeserializeObject(reader.Clone(), null, "Key", objKeyType);
                if (key == null)
                    break;
                reader.MoveToNext();
                object value = DataSerializer.DeserializeObject(reader.Clone(), null, "Value", objValueType);

                // A failing Add, such as a duplicate key in a Dictionary<,>, is swallowed, so the
                // first entry for a key is kept and reading goes on.
                try
                {
                    objDict.Add(key, value);
                }
                catch
                {
                }
            } while (reader.MoveToNext());
        }
    }
    /// <summary>
    /// Treats the stream name as a file path as it is; useOfficial has no effect.
    /// </summary>
    public class FileStreamSource : BaseStreamSource
    {
        public override Stream Open(string streamName, bool useOfficial, FileMode fileMode, FileAccess fileAccess)
        {
            return File.Open(streamName, fileMode, fileAccess);
        }
    }
    public class IndexableDataSerializer : ContentDataSerializer
    {
        /// <summary>
        /// Writes the content inline as usual. In HandleHeader mode, for the outermost indexable
        /// only, and when its body is loaded or official data is written, it also writes the body
        /// into its own stream named by the item's ID. That write runs in a nested session on a
        /// cloned context switched to HandleBody, so nested objects see HandleBody and write no
        /// further body streams.
        /// </summary>
        public override void Serialize(XmlWriter writer, object data)
        {
            DoWithCurrentIndexable(data, () =>
            {
                BaseSerialize(writer, data);
                // Exact equality, so a Mode that combines HandleHeader with other bits writes no
                // body stream.
                if (DataSerializer.CurrentContext.Mode == SerializationMode.HandleHeader)
                {
                    if (DataSerializer.CurrentContext.CurrentIndexable == data)
                    {
                        if (DataSerializer.CurrentContext.CurrentIndexable.IsBodyLoaded || DataSerializer.CurrentContext.UseOfficial)
                        {
                            DataSerializerContext context = DataSerializer.CurrentContext.Clone();
                            DataSerializer.ExecuteSerializationSession(context, () =>
                            {
                                IDataItem dataItem = DataSerializer.CurrentContext.CurrentIndexable as IDataItem;

                                DataSerializer.CurrentContext.Mode = SerializationMode.HandleBody;
                                // The indexable must also be an IDataItem to supply the ID. A null
                                // name and expected type make WriteXmlType name the element after
                                // the type and always add xsi:type.
                                using (XmlWriter bodyWriter = DataSerializer.CurrentContext.OpenWrite(dataItem.ID).OpenWriteXml(DataSerializer.CurrentContext.UseText))
                                {
                                    if (DataSerializer.WriteXmlType(bodyWriter, data, null, null))
                                    {
                                        BaseSerialize(bodyWriter, data);
                                        bodyWriter.WriteEndElement();
                                    }
                                }
                            });
                        }
                    }
                }
            });
        }

        private void BaseSerialize(XmlWriter bodyWriter, object data)
        {
            base.Serialize(bodyWriter, data);
        }

        /// <summary>
        /// The first indexable reached becomes CurrentIndexable while the action runs and is
        /// cleared afterwards. Every indexable, the first included, receives it as OwningIndexable:
        /// for A holding B, both get A. data must implement IIndexable.
        /// </summary>
        private static void DoWithCurrentIndexable(object data, Action action)
        {
            IIndexable indexable = data as IIndexable;
            bool pushedIndexable = false;
            if (DataSerializer.CurrentContext.CurrentIndexable == null)
            {
                DataSerializer.CurrentContext.CurrentIndexable = indexable;
                pushedIndexable = true;
            }

            indexable.OwningIndexable = DataSerializer.CurrentContext.CurrentIndexable;

            try
            {
                action();
            }
            finally
            {
                if (pushedIndexable)
                    DataSerializer.CurrentContext.CurrentIndexable = null;
            }
        }

        private void BaseDeserialize(XPathNavigator reader, object data)
        {
            base.Deserialize(reader, data);
        }

        /// <summary>
        /// Body loading is detected by a bit test, unlike the exact equality in Serialize, and the
        /// flag is set before the content is read.
        /// </summary>
        public override void Deserialize(XPathNavigator reader, object data)
        {
            IIndexable indexable = data as IIndexable;
            if (DataSerializer.CurrentContext.IsModeActive(SerializationMode.HandleBody))
                indexable.IsBodyLoaded = true;

            DoWithCurrentIndexable(data, () => BaseDeserialize(reader, data));
        }
    }
    /// <summary>
    /// Output-only: writes information only when the Export mode bit is set and reads nothing back.
    /// Data of another type reaches WriteInformation as null.
    /// </summary>
    public abstract class InformationalDataSerializer<TDataType> : IDataSerializer
        where TDataType : class
    {

        #region IDataSerializer Members

        public void Serialize(XmlWriter writer, object data)
        {
            if (DataSerializer.CurrentContext.IsModeActive(SerializationMode.Export))
                WriteInformation(writer, data as TDataType);
        }

        protected abstract void WriteInformation(XmlWriter writer, TDataType data);

        public void Deserialize(XPathNavigator reader, object data)
        {            
        }

        #endregion
    }
    /// <summary>
    /// Writes a KeyValuePair element with KeyType and ValueType attributes holding XML type names,
    /// so KeyValuePair&lt;string,int&gt; gives KeyType string and ValueType Int32, followed by the
    /// Key and Value properties. The name, expected type and inner serializers are not used.
    /// </summary>
    public class KeyValuePairSerializer : IRootDataSerializer
    {
        #region IRootDataSerializer Members

        public void Serialize(XmlWriter writer, object data, string name, Type expectedType, IEnumerable<IDataSerializer> innerSerializers)
        {
            writer.WriteStartElement("KeyValuePair");
            Type actualType = data.GetType();
            Type keyType = actualType.GetGenericArguments()[0];
            Type valueType = actualType.GetGenericArguments()[1];
            writer.WriteStartAttribute("KeyType");
            DataSerializer.WriteTypeAsString(writer, keyType);
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("ValueType");
            DataSerializer.WriteTypeAsString(writer, valueType);
            writer.WriteEndAttribute();

            ContentDataSerializer.SerializeProperty(writer, data, actualType.GetProperty("Key"));
            ContentDataSerializer.SerializeProperty(writer, data, actualType.GetProperty("Value"));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the children in place without cloning: the navigator passed in is moved to the
        /// first child for the key and then to the next sibling for the value.
        /// </summary>
        public object Deserialize(XPathNavigator reader, object existingObject, string name, Type expectedType, Func<Type, object, IEnumerable<IDataSerializer>> innerSerializers)
        {
            Type keyType = ResolvePairType(reader, reader.GetAttribute("KeyType", string.Empty));
            Type valueType = ResolvePairType(reader, reader.GetAttribute("ValueType", string.Empty));
            reader.MoveToFirstChild();
            object key = DataSerializer.DeserializeObject(reader, null, "Key", keyType);
            reader.MoveToNext();
            object value = DataSerializer.DeserializeObject(reader, null, "Value", valueType);

            // Both type attributes must resolve to registered names or System types; a null type
            // makes MakeGenericType throw.
            Type actualType = typeof(KeyValuePair<,>).MakeGenericType(keyType, valueType);
            return Activator.CreateInstance(actualType, key, value);
        }

        /// <summary>
        /// Registered names are tried first, then a System type of that name, so Boolean resolves
        /// to System.Boolean when no known type claims that name.
        /// </summary>
        private static Type ResolvePairType(XPathNavigator reader, string typeName)
        {
            return DataSerializer.ResolveXmlType(reader, typeName) ?? Type.GetType("System." + typeName);
        }
        #endregion
    }
    /// <summary>
    /// Chain of loaders: each base method hands the call to NextLoader and returns null at the end
    /// of the chain, so a subclass overrides only what it handles.
    /// </summary>
    public abstract class ListLoader
    {
        private IStreamSource streamSource;

        public ListLoader() { }

        public ListLoader(ListLoader nextLoader)
        {
            NextLoader = nextLoader;
        }

        /// <summary>
        /// Read through CurrentContext, so these are valid only while a session runs.
        /// </summary>
        protected ListLoader RootListLoader {
            get { return DataSerializer.CurrentContext.Owner.Config.ListLoader; }
        }

        protected ModelRoot Owner {
            get { return DataSerializer.CurrentContext.Owner; }
        }

        /// <summary>
        /// Falls back along the chain, so a StreamSource must be set on this loader or on one after
        /// it.
        /// </summary>
        public IStreamSource StreamSource {
            get { return streamSource ?? NextLoader.StreamSource; }
            set { streamSource = value; }
        }

        public ListLoader NextLoader { get; set; }

        /// <summary>
        /// Runs a session whose stream name is the list name and whose loader is listLoader, which
        /// may differ from this one. It then calls the protected overload on this loader.
        /// </summary>
        public TElementType[] DeserializeList<TElementType>(ModelRoot owner, ListLoader listLoader, string name, bool useOfficial, SerializationMode mode)
        {
            TElementType[] retVal = null;

            DataSerializer.ExecuteSerializationSession(owner, listLoader, name, useOfficial, mode, () => retVal = DeserializeList<TElementType>(name));

            return retVal;
        }

        protected internal virtual TElementType[] DeserializeList<TElementType>(string name)
        {
            if(NextLoader != null)
                return NextLoader.DeserializeList<TElementType>(name);
            return null;
        }

        protected internal virtual XPathNavigator LoadDocument(string name)
        {
            if (NextLoader != null)
                return NextLoader.LoadDocument(name);
            return null;
        }

        protected internal virtual TElementType[] PostProcessList<TElementType>(TElementType[] list)
        {
            return list;
        }
    }
}
