/*
 * Writes and reads object references as XML for DataSerializer. A reference that has an ID is
 * written as an id attribute. Its target object follows only when the current context calls for
 * it, and it is then written in a nested session whose Mode is set on a cloned context. A
 * reference without an ID is written as a nested ReferencedObject element. Reading tries the id
 * attribute first, then reads a child element as the object or a text node as a name to look up
 * among the reference's choices.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.IO.Interfaces;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.IO
{
    public class ObjectReferenceSerializer : IDataSerializer
    {
        public void Serialize(XmlWriter writer, object data)
        {
            var reference = data as IObjectReference;
            if (reference.ReferencedID != null)
            {
                writer.WriteAttributeString("id", reference.ReferencedID);
                SerializationMode mode = SerializationMode.None;
                // Mode rule: outside official output the context's own mode applies, unless the
                // target implements IDoNotWriteReferenceInformation. In the opt-out or official
                // case an active Export mode still writes Information. Otherwise the mode stays
                // None and only the id attribute is written.
                if (!DataSerializer.CurrentContext.UseOfficial && !(reference.ReferencedObject is IDoNotWriteReferenceInformation))
                    mode = DataSerializer.CurrentContext.Mode;
                else if (DataSerializer.CurrentContext.IsModeActive(SerializationMode.Export))
                    mode = SerializationMode.Information;

                if (mode != SerializationMode.None)
                {
                    // The new Mode is set inside a session started with a clone, rather than on
                    // the context that was current on entry.
                    var currentContext = DataSerializer.CurrentContext.Clone();
                    DataSerializer.ExecuteSerializationSession(currentContext, () =>
                    {
                        DataSerializer.CurrentContext.Mode = mode;
                        DataSerializer.SerializeObject(writer, reference.ReferencedObject, "ReferencedObject", reference.ReferencedObjectType);
                    });
                }
            }
            else
                DataSerializer.SerializeObject(writer, reference.ReferencedObject, "ReferencedObject", reference.ReferencedObjectType);
        }

        public void Deserialize(XPathNavigator reader, object data)
        {
            var reference = data as IObjectReference;
            // Taken before any ID is assigned, so the inline element can be read into the object
            // the reference held on entry.
            var currentObject = reference.ReferencedObject;
            var referenceId = reader.GetAttribute("id", string.Empty);
            if (!string.IsNullOrEmpty(referenceId))
            {
                // If ReferencedObject is non-null once the ID is set, reading stops here.
                // Otherwise the ID is cleared and the element's own content is read.
                reference.ReferencedID = referenceId;
                if (reference.ReferencedObject != null)
                    return;
                reference.ReferencedID = null;
            }

            if (reader.MoveToFirstChild())
                if (reader.NodeType == XPathNodeType.Element)
                {
                    // An element child is deserialized into a full object, and any IOwnedObject
                    // result is attached to the model root for ModelRootType.
                    reference.ReferencedObject = DataSerializer.DeserializeObject(reader, currentObject, "ReferencedObject", reference.ReferencedObjectType);
                    var ownedObject = reference.ReferencedObject as IOwnedObject;
                    if (ownedObject != null)
                        ownedObject.Owner = ModelRoots.GetModelRoot(reference.ModelRootType);
                }
                else if (reader.NodeType == XPathNodeType.Text)
                {
                    // A text child is treated as a name: the trimmed text is matched against the
                    // INamedObject entries in Choices.
                    reference.ReferencedObject = reference.Choices.OfType<INamedObject>().FindByName(reader.Value.Trim());
                    if (reference.ReferencedObject == null)
                    {
                        // When no choice matches, a new instance of the referenced type gets the
                        // untrimmed text as its name. If that type is not an INamedObject, the
                        // reference stays null.
                        var namedObject = Activator.CreateInstance(reference.ReferencedObjectType) as INamedObject;
                        if (namedObject != null)
                        {
                            namedObject.Name = reader.Value;
                            reference.ReferencedObject = namedObject;
                        }
                    }
                }
        }
    }
}
