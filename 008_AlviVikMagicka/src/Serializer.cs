/*
 * Converts objects to and from XML and keeps pairs of values in sync through change events. The
 * generic Serializer<T> wraps one cached XmlSerializer per type for files, strings and readers.
 * The non-generic Serializer writes each value in its own element with a TypeName attribute and
 * reads it back through ReadElement, which resolves the type, passes it to a callback and then
 * consumes the end tag. CachedDictionary uses that scheme with DictionaryItem, Key and Value
 * elements. The adapter classes pair an IValueModel with a view, subscribe one cached handler per
 * event, and copy a value across only when the two sides differ, so a change cannot echo back and
 * forth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO.Compression;
using System.IO;
using System.Reflection;
using System.Data;
using System.Reflection.Emit;

namespace AlviVik.Magicka
{
    /// <summary>
    /// T needs a parameterless constructor because loading from a file falls back to new T() on any
    /// error.
    /// </summary>
    public static class Serializer<T> where T : new()
    {
        #region write serialized entity to xml

        /// <summary>
        /// Default settings for all Xml message serialization:
        /// omit xml declaration line.
        /// </summary>
        public static readonly XmlWriterSettings DefaultWriterSettings =
            CreateDefaultWriterSettings();

        private static XmlWriterSettings CreateDefaultWriterSettings()
        {
            return new XmlWriterSettings() {
                OmitXmlDeclaration = true
            };
        }
        /// <summary>
        /// Saves an XmlSerializable object to to a specified xml file.
        /// </summary>
        public static void SaveXml(string fileName, T serializableObject)
        {
            // FileMode.Create truncates an existing file, and the writer is disposed before the
            // stream, so buffered XML is flushed before the file closes.
            using (var fileStream = File.Open(fileName, FileMode.Create))
            using (var writer = XmlWriter.Create(fileStream, DefaultWriterSettings))
                SaveXml(writer, serializableObject);
        }
        /// <summary>
        /// Saves an XmlSerializable object to a specified xml writer.
        /// </summary>
        public static void SaveXml(XmlWriter writer, T serializableObject)
        {
            // Uses the static serializer built for typeof(T). If building it throws, every member
            // of Serializer<T> fails with a TypeInitializationException.
            serializer.Serialize(writer, serializableObject);
        }
        /// <summary>
        /// Saves an XmlSerializable object to a string and returns that string.
        /// </summary>
        public static string GetXml(T serializableObject)
        {
            var tw = new System.IO.StringWriter();
            using (var writer = XmlWriter.Create(tw, DefaultWriterSettings)) {
                serializer.Serialize(writer, serializableObject);
                return tw.ToString();
            }
        }
        /// <summary>
        /// Sets the reader's XmlResolver to null, so external DTDs or entities that the text refers
        /// to are not fetched.
        /// </summary>
        public static T GetFromXml(string xml)
        {
            using (var text = new XmlTextReader(new StringReader(xml)) { XmlResolver = null })
                return LoadXml(text);
        }
        #endregion
        #region read deserialized entity from xml
        /// <summary>
        /// Loads an XmlSerializable object from a specified xml file
        /// </summary>
        public static T LoadXml(string fileName)
        {
            // Any failure, such as a missing file, malformed XML or a deserialization error, is
            // swallowed and a new T is returned, so a caller cannot tell a default object from a
            // loaded one.
            try {
                using (var text = new XmlTextReader(new StreamReader(File.OpenRead(fileName))) { XmlResolver = null })
                    return LoadXml(text);
            } catch {
                return new T();
            }
        }
        /// <summary>
        /// Loads an XmlSerializable object from a specified xml input stream
        /// </summary>
        public static T LoadXml(XmlReader reader)
        {
            // MoveToContent skips the declaration, comments and whitespace, so Deserialize starts
            // at the root element.
            reader.MoveToContent();            
            return (T) serializer.Deserialize(reader);
        }
        #endregion

        /// <summary>
        /// Static initializers run in textual order, so DefaultWriterSettings is set before this
        /// field. Each is created once for each closed type T.
        /// </summary>
        private static XmlSerializer serializer = new XmlSerializer(typeof(T));
    }

    /// <summary>
    /// Frames each value in an element carrying a TypeName attribute, so a reader can rebuild the
    /// value without knowing its type in advance. DataRows are written as references made of the
    /// table name and key values.
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// Must hold every table whose rows are read back, because ExtractDataRow looks tables up
        /// here by the serialized TableName.
        /// </summary>
        public static DataSet SerializationDataSet = null;
        
        /// <summary>
        /// Guid.Parse method but with support for "serialized guid"
        /// format, which is a 64-bit integer written in decimal digits.
        /// A value of -1 stands for the empty guid.
        /// </summary>
        public unsafe static Guid ParseGuid(string value)
        {
            try
            {
                // A string that the Guid constructor accepts is returned as parsed. The decimal
                // fallback runs only when that constructor throws, and text in neither form makes
                // long.Parse throw to the caller.
                return new Guid(value);
            }
            catch
            {
                long x = long.Parse(value);
                if (x == -1)
                    return Guid.Empty;
                // The eight bytes of x are copied in the machine's memory order into the last
                // eight bytes of the Guid, whose first three fields are zero. For example, on a
                // little-endian machine "1" gives 00000000-0000-0000-0100-000000000000.
                byte[] bytearray = new byte[8];
                byte* bytes = (byte*)&x;
                for(int i = 0; i < 8; ++i) {
                    bytearray[i] = *bytes;
                    ++bytes;
                }
                return new Guid(0,
                    0,
                    0,
                    bytearray);
            }
        }

        /// <summary>
        /// Copies an input stream to an output stream
        /// </summary>
        public static void CopyStream(Stream source, Stream target) {
            // Reads 256 bytes at a time from the source's current position until Read returns
            // zero. Neither stream is rewound or closed.
            byte[] bytes = new byte[256];
            int numbytes = 0;
            while((numbytes = source.Read(bytes,0,bytes.Length)) > 0)
                target.Write(bytes,0,numbytes);
        }

        /// <summary>
        /// Loads the remainder of the stream's input into a byte array.
        /// </summary>
        public static byte[] ReadEntireStream(this Stream stream)
        {
            // Reads from the stream's current position to its end. An exhausted stream gives an
            // empty array.
            using(var memstream = new MemoryStream()) {
                CopyStream(stream,memstream);
                return memstream.ToArray();
            }
        }

        public static Stream Compress(this Stream stream)
        {
            var targetstream = new MemoryStream();
            // The GZipStream must be disposed before ToArray so that its final block reaches
            // targetstream. Disposing it also closes targetstream.
            using(var cstream = new GZipStream(targetstream,CompressionMode.Compress))
                CopyStream(stream,cstream);

            // ToArray still works on a closed MemoryStream. Its bytes go into a new readable
            // stream positioned at zero.
            return new MemoryStream(targetstream.ToArray());
        }

        public static void WriteObject(XmlWriter writer, string name, object value)
        {
            WriteObject(
                writer,
                name,
                value,
                null);
        }
        /// <summary>
        /// Writes one element named name. beforeBody runs inside the open element before
        /// SerializeObject, so it can still add attributes.
        /// </summary>
        public static void WriteObject(XmlWriter writer, string name, object value, Block0 beforeBody)
        {
            Type valueType;
            // A value model is unwrapped: its generic argument becomes the declared type and its
            // current Value is written, so a ValueModel<int> records System.Int32. Any other value
            // must be non-null, because its type is taken from GetType.
            var vm = value as IValueModel;
            if (vm != null) {
                valueType = vm.GetType().GetGenericArguments()[0];
                value = vm.Value;
            } else
                valueType = value.GetType();

            WriteElement(writer, name, () => {
                if(beforeBody != null)
                    beforeBody();
                SerializeObject(writer, value, valueType, valueType);
            });
        }

        /// <summary>
        /// Writes one Item child per entry. ReadArray reads this layout back into an array that
        /// already holds the target objects.
        /// </summary>
        public static void WriteArray<T>(XmlWriter writer, string name, T[] values)
            where T : IXmlSerializable
        {
            WriteElement(writer,name,
                () => {
                    foreach(var value in values)
                        WriteObject(writer,"Item",value);
                });
        }

        /// <summary>
        /// The open generic ProcessNullableObject, looked up once by name. SerializeObject closes
        /// it over a nullable's underlying type.
        /// </summary>
        static MethodInfo processNullableObjectMethod = typeof(Serializer).GetMethod("ProcessNullableObject", BindingFlags.Static|BindingFlags.NonPublic);

        /// <summary>
        /// Writes a reference, not the row's data: the table name plus one attribute per
        /// primary-key column holding that key's string form.
        /// </summary>
        public static void WriteDataRow(XmlWriter writer, DataRow dataRow) {
            writer.WriteAttributeString("TableName",dataRow.Table.TableName);
            foreach(DataColumn column in dataRow.Table.PrimaryKey)
                writer.WriteAttributeString(column.ColumnName, dataRow[column].ToString());
        }

        public static void WriteElement(XmlWriter writer, string name, Block0 block) {
            writer.WriteStartElement(name);
            block();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Invoked through reflection with a boxed argument. The boxed nullable arrives as null or
        /// as its underlying value, and this returns that value or null.
        /// </summary>
        static object ProcessNullableObject<T>(XmlWriter writer, T? value) where T : struct {
            if(value.HasValue) return value.Value;
            return null;
        }

        private static void SerializeObject(XmlWriter writer, object value, Type valueType, Type realType)
        {
            // For a declared Nullable<T>, the value is unwrapped and written again with its
            // runtime type, while realType keeps the nullable so that TypeName records it. An int?
            // holding 3 gives a Nullable<Int32> TypeName and the text 3. An empty one gets only
            // IsNull="true".
            if(valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(Nullable<>)) {
                var method = processNullableObjectMethod.MakeGenericMethod(valueType.GetGenericArguments()[0]);
                value = method.Invoke(null,new object[]{writer,value});
                if(value != null)
                    SerializeObject(writer,value,value.GetType(),valueType);
                else
                    writer.WriteAttributeString("IsNull","true");

                return;
            }

            // TypeName must come before any body content, because attributes can no longer be
            // added once WriteXml or WriteString has started the body.
            writer.WriteAttributeString("TypeName",realType.AssemblyQualifiedName);
            // The body is chosen in this order: IXmlSerializable values write themselves, DataRows
            // become key references, and anything else is written as its ToString text, which
            // ExtractObject parses back with Convert.ChangeType.
            var xs = value as IXmlSerializable;
            if (xs != null)
                xs.WriteXml(writer);
            else
            {
                var dr = value as DataRow;
                if (dr != null)
                    WriteDataRow(writer, dr);
                else
                    writer.WriteString(value.ToString());
            }
        }

        /// <summary>
        /// Acts only when the reader is on a node named localName. An end tag is consumed with
        /// ReadEndElement; any other node, such as an empty element, is stepped over with Read.
        /// </summary>
        private static void ConsumeEndElement(XmlReader reader, string localName)
        {
            if (reader.LocalName != localName)
                return;

            if (reader.NodeType == XmlNodeType.EndElement)
                reader.ReadEndElement();
            else
                reader.Read();
        }

        /// <summary>
        /// If no element follows once whitespace and comments are skipped, the callback is not
        /// invoked and nothing is consumed.
        /// </summary>
        public static void ReadElement(XmlReader reader, string name, Type expectedType, Action<Type> action)
        {
            if (reader.MoveToContent() != XmlNodeType.Element)
                return;

            var typeName = reader.GetAttribute("TypeName");
            // A caller-supplied expectedType takes precedence over the TypeName attribute. If
            // neither applies, or Type.GetType cannot load the name, the callback receives null.
            var type = expectedType;
            if(type == null && typeName != null)
                type = Type.GetType(typeName);

            // The callback reads the element's content. ConsumeEndElement then steps past the end
            // tag if the reader is on it.
            action(type);

            ConsumeEndElement(reader, name);
        }

        /// <summary>
        /// values must already hold one object per Item element. Each is filled in place through
        /// its ReadXml, and nothing is created or resized.
        /// </summary>
        public static void ReadArray<T>(XmlReader reader, String name, T[] values)
        {
            ReadElement(reader,name, typeof(T),
                type => {
                    reader.Read();   // move to contents (required to parse all items in array)
                    foreach(T value in values)
                        ReadObject(reader,"Item",value);
                });
            // A second end-tag check. It acts only if the reader is still on a node named name.
            ConsumeEndElement(reader, name);
        }

        /// <summary>
        /// Calls action for each child element of the current element, and stops once the reader
        /// returns to a node with the parent's local name, normally its end tag. An empty parent
        /// has no children to visit.
        /// </summary>
        public static void ReadAllElements(XmlReader reader, string parentName, Action<Type> action) {
            string originalName = reader.LocalName;
            ReadElement(reader, parentName, null, type => {
                if (!reader.IsEmptyElement) {
                    reader.Read();
                    do ReadElement(reader, reader.LocalName, null, action);
                    while (reader.LocalName != originalName);
                }
            });
        }
        
        /// <summary>
        /// Only an IXmlSerializable object reads the content. For any other object the callback
        /// does nothing.
        /// </summary>
        public static void ReadObject(XmlReader reader, string elementName, object existingObject) {
            ReadElement(reader, elementName, null, type => {
                var xs = existingObject as IXmlSerializable;
                if(xs != null)
                    xs.ReadXml(reader);
            });
        }
        /// <summary>
        /// The ref parameters return the element name actually found and the type used, with the
        /// caller's realType taking precedence over TypeName. If no element is present, the method
        /// returns null and leaves both refs unchanged.
        /// </summary>
        public static object ReadObject(XmlReader reader, ref string name, ref Type realType)
        {
            var resolvedType = realType;
            object value = null;
            var localName = name;
            ReadElement(reader, name, realType, type => {
                resolvedType = resolvedType ?? type;
                localName = reader.LocalName;
                value = ExtractObject(reader,null,type);
            });
            name = localName;
            realType = resolvedType;

            return value;
        }
        public static object ReadObject(XmlReader reader, string name)
        {
            Type t = null;
            return ReadObject(reader, ref name, ref t);
        }
        /// <summary>
        /// A TableName attribute marks a DataRow reference. An IXmlSerializable type is created and
        /// reads itself, and any other type is parsed from the element text.
        /// </summary>
        private static object ExtractObject(XmlReader reader, object value, Type type)
        {
            bool isNullable = false;
            // A nullable type is parsed as its underlying type and wrapped afterwards. Boxing a
            // Nullable with a value yields the boxed underlying value, so Nullable<int> with 42
            // ends up as a boxed 42.
            if(type != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>)) {
                isNullable = true;
                type = type.GetGenericArguments()[0];
            }

            if(reader.GetAttribute("TableName") != null) {
                value = ExtractDataRow(reader);
                reader.Read();
            } else if(typeof(IXmlSerializable).IsAssignableFrom(type)) {
                // Requires a public parameterless constructor on type.
                var xs = Activator.CreateInstance(type) as IXmlSerializable;
                xs.ReadXml(reader);
                value = xs;
            } else {
                // ReadString returns the element's text, for example "42", which ChangeType turns
                // into a boxed int 42 for Int32. The following Read moves past the end tag.
                value = Convert.ChangeType(reader.ReadString(),type);
                reader.Read();
            }

            if(isNullable) {
                Type nullable = typeof(Nullable<>).MakeGenericType(type);
                value = Activator.CreateInstance(nullable,value);
            }

            return value;
        }
        
        /// <summary>
        /// The key attributes are gathered in PrimaryKey column order and passed to Find as their
        /// attribute strings.
        /// </summary>
        private static object ExtractDataRow(XmlReader reader) {
            string tableName = reader.GetAttribute("TableName");
            var table = SerializationDataSet.Tables[tableName];
            var keyValues = new object[table.PrimaryKey.Length];
            for(int i = 0;i < keyValues.Length;++i)
                keyValues[i] = reader.GetAttribute(table.PrimaryKey[i].ColumnName);

            // A key with no matching row gets a new detached row from SynthesizeDataRow, which
            // carries only the key values.
            return table.Rows.Find(keyValues) ?? SynthesizeDataRow(table,keyValues);
        }

        private static object SynthesizeDataRow(DataTable table, object[] keyValues)
        {
            // NewRow gives a row with the table's schema and default values that is not added to
            // Rows.
            var row = table.NewRow();
            for(int i = 0;i < table.PrimaryKey.Length;++i)
                row[table.PrimaryKey[i]] = keyValues[i];

            return row;
        }
    }
    /// <summary>
    /// LinkedList has no public Add, and collection initializers need one. This Add appends at the
    /// end.
    /// </summary>
    public class CustomLinkedList<T> : LinkedList<T> {
        public void Add(T value) { base.AddLast(value); }
    }
    /// <summary>
    /// Creates missing values on demand. It writes itself as DictionaryItem elements, each holding
    /// a Key element and a Value element.
    /// </summary>
    public class CachedDictionary<TKey,TValue> : Dictionary<TKey,TValue>, IXmlSerializable
        where TValue : class
    {
        public CachedDictionary() { }
        public CachedDictionary(Converter<TKey,TValue> creator) {
            this.creator = creator;
        }
        /// <summary>
        /// Creation happens only for a missing key, and the new value is stored before it is
        /// returned, so later calls with that key get the same instance.
        /// </summary>
        public TValue GetOrCreate(TKey key) {
            TValue value;
            if (!TryGetValue(key, out value))
                this[key] = value = CreateNewValue(key);
            return value;
        }
        /// <summary>
        /// Without a creator, Activator.CreateInstance&lt;TValue&gt; is used, which throws if
        /// TValue has no public parameterless constructor.
        /// </summary>
        private TValue CreateNewValue(TKey key) {
            if(creator != null)
                return creator(key);
            else
                return Activator.CreateInstance<TValue>();
        }
        private Converter<TKey, TValue> creator;
        public System.Xml.Schema.XmlSchema GetSchema() {
            return null;
        }

        public void ReadXml(XmlReader reader) {
            if (reader.IsEmptyElement)
                return;     // don't pass a reader with no contents (we'll get an error)

            // For each DictionaryItem, Read moves onto the Key element and the key is read with
            // TKey as the expected type. The value for that key is then fetched or created and
            // filled from the Value element, so existing entries are updated in place. An item
            // whose key reads as null is skipped.
            Serializer.ReadAllElements(reader, reader.LocalName, (type) => {
                reader.Read();
                string node = "Key";
                Type keyType = typeof(TKey);
                var key = Serializer.ReadObject(reader, ref node, ref keyType);
                if (key == null)
                    return;

                var value = GetOrCreate((TKey) key);
                
                Serializer.ReadObject(reader,"Value",value);
            });
        }

        /// <summary>
        /// Keys and values go through WriteObject, so each carries a TypeName attribute.
        /// </summary>
        public void WriteXml(XmlWriter writer) {
            foreach(KeyValuePair<TKey,TValue> pair in this) {
                Serializer.WriteElement(writer, "DictionaryItem", () => {
                    Serializer.WriteObject(writer, "Key", pair.Key);
                    Serializer.WriteObject(writer, "Value", pair.Value);
                });
            }
        }
    }
    /// <summary>
    /// Wraps a parameterless handler as a ValueChangedEvent&lt;T&gt; and caches the wrapper per
    /// handler. Repeated calls with the same Block0 therefore return the same delegate, so -= can
    /// remove what += added.
    /// </summary>
    public static class ValueChangedEventGenericizer<T>
    {
        public static ValueChangedEvent<T> GetHandler(Block0 genericHandler)
        {
            ValueChangedEvent<T> handler;
            if (staticHandlers.TryGetValue(genericHandler, out handler))
                return handler;
            else
                return staticHandlers[genericHandler] = (oldValue, newValue) => genericHandler();
        }

        /// <summary>
        /// Shared by all callers for one T. Delegates compare by target and method, so two equal
        /// Block0 delegates share one entry.
        /// </summary>
        private static Dictionary<Block0, ValueChangedEvent<T>> staticHandlers = new Dictionary<Block0, ValueChangedEvent<T>>();
    }

    public static class ValueModelHelpers
    {
        public static void BindModelToViewByNonNotifyingProperty<PropertyType,ViewType>(IValueModel<PropertyType> model, ViewType view, string viewPropertyName)
            where ViewType : class {
            new ByNonNotifyingPropertyViewAdapter<PropertyType,ViewType>(viewPropertyName,view) {
                Model = model
            };
        }
        public static void BindModelToViewByProperty<PropertyType,ViewType>(IValueModel<PropertyType> model, ViewType view, string viewPropertyName)
            where ViewType : class, IPropertiedAdaptable {
            new ByPropertyViewAdapter<PropertyType,ViewType>(viewPropertyName,view) {
                Model = model
            };
        }
        public static void BindModelToViewByCastProperty<PropertyType, ViewType>(IValueModel<PropertyType> model, ViewType view, string viewPropertyName) 
            where PropertyType : class
            where ViewType : class, IPropertiedAdaptable {
                var translator = new CastTranslator<object, PropertyType>();
                new ByPropertyViewAdapter<object, ViewType>(viewPropertyName, view) {
                        Model = translator
                };
                translator.Model = model;
        }
        public static IValueModel<T> Cast<T, U>(IValueModel<U> model)
            where T : class
            where U : class {
            return new CastTranslator<T,U>() {
                Model = model
            };
        }
        /// <summary>
        /// Setting View and Model subscribes handlers that capture the adapter to both sides'
        /// ValueChanged events, so those subscriptions keep it reachable. View is set first, so the
        /// view briefly takes a null model's default before it takes model's value.
        /// </summary>
        public static void BindValueToValue<T>(IValueModel<T> view, IValueModel<T> model) {
            new ValueToValueAdapter<T>() {
                View = view,
                Model = model
            };
        }

        /// <summary>
        /// Stores the new value and raises the event only when the two differ by Object.Equals. For
        /// example, field 3 with newValue 5 stores 5 and raises (3, 5), while newValue 3 returns
        /// false and raises nothing.
        /// </summary>
        public static bool UpdateCachedProperty<T>(ref T field, ref T newValue, ValueChangedEvent<T> valueChangedEvent) {
            if (Object.Equals(field, newValue))
                return false;

            T oldValue = field;
            field = newValue;
            if (valueChangedEvent != null)
                valueChangedEvent(oldValue, newValue);
            return true;
        }

        /// <summary>
        /// If the request was accepted unchanged, the event reports the old and new field values.
        /// If it was altered, the request is reported as the old value. Field 5, request 12, actual
        /// 10 stores 10 and raises (12, 10); request 7, actual 7 raises (5, 7).
        /// </summary>
        public static bool UpdateRestrictedCachedValue<T>(ref T field, ref T requestedNewValue, ref T actualNewValue, ValueChangedEvent<T> valueChangedEvent) {
            if (Object.Equals(field, requestedNewValue))
                return false;

            T oldValue = Object.Equals(requestedNewValue, actualNewValue) ? field : requestedNewValue;
            field = actualNewValue;
            if (valueChangedEvent != null)
                valueChangedEvent(oldValue, field);
            return true;
        }

        /// <summary>
        /// As an extension method it can be called on a null model, and then returns
        /// default(TValueType).
        /// </summary>
        public static TValueType ValueOrDefault<TValueType>(this IValueModel<TValueType> value) {
            return value == null ? default(TValueType) : value.Value;
        }
    }

    /// <summary>
    /// Keeps view T and a model of U in step. Model changes are copied into the view, and view
    /// changes reported through handleViewValueChanged are copied into the model, only when the
    /// values differ.
    /// </summary>
    public abstract class DataPresentationViewAdapter<T,U> 
    {
        private T view;
        private ValueChangedEvent<U> modelValueChangedHandler;
        private IValueModel<U> model;

        public T View {
            get { return view; }
            // Detaches from the old view first. A new view is attached and then shown the model's
            // current value.
            set {
                if (view != null) detachFromView();
                view = value;
                if (view != null) {
                    attachToView();
                    ViewValue = ModelValue;
                }
            }
        }

        protected abstract void detachFromView();
        protected abstract void attachToView();

        public U ViewValue {
            get { return GetViewValue(); }
            // Values set while no view is attached are dropped.
            set { if (View != null) SetViewValue(value); }
        }

        protected abstract U GetViewValue();
        protected abstract void SetViewValue(U newViewValue);

        /// <summary>
        /// Subclasses call this from their view-change notifications.
        /// </summary>
        protected void handleViewValueChanged() {
            if (!Object.Equals(ModelValue, ViewValue))
                ModelValue = ViewValue;
        }

        public IValueModel<U> Model {
            get { return model; }
            set { 
                // Removal works because GetModelValueChangedHandler always returns the same cached
                // delegate that was added.
                if (model != null) model.ValueChanged -= this.modelValueChangedHandler;
                model = value;
                if(model != null) model.ValueChanged += GetModelValueChangedHandler();
                // A new model's value is pushed to the view at once. With a null model, the view
                // gets ValueWithNullModel's value.
                if (View != null && !Object.Equals(ModelValue, ViewValue))
                    ViewValue = ModelValue;
            }
        }

        private ValueChangedEvent<U> GetModelValueChangedHandler()
        {
            if (modelValueChangedHandler == null)
                modelValueChangedHandler = (U oldValue, U newValue) => {
                    if (View != null && !Object.Equals(ViewValue, newValue))
                        ViewValue = newValue;
                };

            return modelValueChangedHandler;
        }
        private U ModelValue {
            get {
                // Without a model, reads return ValueWithNullModel and writes are ignored.
                if (Model == null) return ValueWithNullModel();
                return Model.Value;
            }
            set {
                if(Model != null) Model.Value = value;
            }
        }
        protected virtual U ValueWithNullModel() {
            return default(U);
        }
    }

    /// <summary>
    /// View is a second IValueModel whose changes feed handleViewValueChanged.
    /// </summary>
    public class ValueToValueAdapter<T> : DataPresentationViewAdapter<IValueModel<T>,T>
    {
        private ValueChangedEvent<T> viewChangeHandler;

        /// <summary>
        /// Created once and reused, so detachFromView removes exactly the delegate that
        /// attachToView added.
        /// </summary>
        private ValueChangedEvent<T> ViewChangeHandler {
            get {
                if (viewChangeHandler == null)
                    viewChangeHandler = (oldValue, newValue) => handleViewValueChanged();

                return viewChangeHandler;
            }
        }
        protected override void detachFromView() {
            View.ValueChanged -= ViewChangeHandler;
        }

        protected override void attachToView() {
            View.ValueChanged += ViewChangeHandler;
        }

        protected override T GetViewValue() {
            return View.Value;
        }

        protected override void SetViewValue(T newViewValue) {
            View.Value = newViewValue;
        }
    }

    /// <summary>
    /// Presents leftEnd's value and change events as its own, and passes Model reads and writes
    /// through to rightEnd.
    /// </summary>
    public class CompositeValueChannel<T,U> : IValueChannel<T,U>
    {
        public CompositeValueChannel(IValueModel<T> leftEnd, IHasValueModel<U> rightEnd)
        {
            this.leftEnd = leftEnd;
            this.rightEnd = rightEnd;
            leftEnd.ValueChanged += GetForwardValueChanged();
        }

        private ValueChangedEvent<T> GetForwardValueChanged() 
        {
            if (forwardValueChanged == null)
                forwardValueChanged = (oldValue, newValue) => {
                    // ValueChanged is read when each change arrives, so handlers added after
                    // construction also receive leftEnd's changes.
                    if (ValueChanged != null)
                        ValueChanged(oldValue, newValue);
                };

            return forwardValueChanged;
        }
        #region IValueChannel<T,U> Members

        public T Value {
            get {
                return leftEnd.Value;
            }
            set {
                leftEnd.Value = value;
            }
        }

        public event ValueChangedEvent<T> ValueChanged;

        #endregion

        private IValueModel<T>    leftEnd;
        private IHasValueModel<U> rightEnd;
        private ValueChangedEvent<T> forwardValueChanged;

        #region IHasValueModel<U> Members

        public IValueModel<U> Model
        {
            get {
                return rightEnd.Model;
            }
            set {
                rightEnd.Model = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// WriteObject reaches the stored value through the non-generic IValueModel interface to unwrap
    /// it.
    /// </summary>
    public class ValueModel<T> : IValueModel<T>, IValueModel
    {
        private T cachedValue;

        public ValueModel() { }
        /// <summary>
        /// Goes through the setter, so a value equal to default(T) leaves the field untouched.
        /// </summary>
        public ValueModel(T value) {
            Value = value;
        }
        #region IValueModel<T> Members

        public T Value {
            get {
                return cachedValue;
            }
            set {
                // Values equal by Object.Equals are ignored, so setting 5 over 5 raises nothing.
                if (Object.Equals(value,cachedValue))
                    return;

                OnValueChanged(cachedValue, ref value);
            }
        }
        /// <summary>
        /// Handlers receive the value as stored.
        /// </summary>
        protected void OnValueChanged(T oldValue, ref T newValue)
        {
            cachedValue = newValue;
            if (ValueChanged != null)
                ValueChanged(oldValue, cachedValue);
        }

        public event ValueChangedEvent<T> ValueChanged;
        #endregion

        object IValueModel.Value { 
            get {
                return Value;
            }
            set {
                // The object must be a T for the cast to succeed.
                Value = (T)value;
            }
        }
    }
}
