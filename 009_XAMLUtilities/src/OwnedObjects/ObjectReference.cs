using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using XAMLUtilities.Attributes;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.IO;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.OwnedObjects
{
  /// <summary>
  /// Contains a static method to find data items in a legacy way
  /// </summary>
  public static class ObjectReference
  {
    /// <summary>
    /// Retrieves the Model root type and list name for the given list type
    /// </summary>
    public static Type GetModelRootType(Type listType, out String listName)
    {
      // Passing true makes the attribute inherited from base list types too. The first match wins.
      var attribute = listType.GetCustomAttributes(typeof(ModelRootAttribute), true).FirstOrDefault() as ModelRootAttribute;
      if (attribute != null)
      {
        listName = attribute.ListName;
        return attribute.ModelRootType;
      }
      listName = null;
      return null;
    }
    /// <summary>
    /// Retrieves the object list for the given model root
    /// </summary>
    public static ObservableList<TListType> GetObjectList<TListType>()
    {
      String listName;
      Type ModelRootType = GetModelRootType(typeof(TListType), out listName);
      return GetObjectList<TListType>(listName, ModelRootType);
    }
    /// <summary>
    /// Returns the object list for the given list name and model root type
    /// </summary>
    public static ObservableList<TListType> GetObjectList<TListType>(string listName, Type modelRootType)
    {
      var root = ModelRoots.GetModelRoot(modelRootType);
      // With no list name in the attribute, the list type's own name is used, for example "Widget"
      // for a type named Widget.
      return root.GetData<TListType>(listName ?? typeof(TListType).Name);
    }
  }

  /// <summary>
  /// Holds a reference to either an object internally or to a model root object
  /// </summary>
  [DataSerializer(null, new Type[] { typeof(ObjectReferenceSerializer) })]
  [InvalidateOnPropertyChange(Weak=true)]
  public class ObjectReference<TObjectType, TListType> : BaseOwnedObject, IObjectReference<TListType>, IObjectReference, ICopyable, IComparable
    where TObjectType : class, TListType
    where TListType : class, IDataItem
  {
    static Type modelRootType;
    static String ObjectListName;

    // This runs once per closed generic type. It assumes TListType carries ModelRootAttribute,
    // because attribute is dereferenced with no null check.
    static ObjectReference()
    {
      ReferencedObjectProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ObjectReference<TObjectType, TListType>), "ReferencedObject");
      var attribute = typeof(TListType).GetCustomAttributes(typeof(ModelRootAttribute), true).FirstOrDefault() as ModelRootAttribute;
      modelRootType = attribute.ModelRootType;
      ObjectListName = attribute.ListName;
    }

    public ObjectReference()
    {
    }
    public ObjectReference(TObjectType referencedObject)
    {
      ReferencedObject = referencedObject;
    }

    /// <summary>
    /// What type of data model root this class of object references
    /// </summary>
    public Type ModelRootType { get { return modelRootType; } }
    public Type ReferencedObjectType { get { return typeof(TObjectType); } }
    /// <summary>
    /// Gets the possible values for this object reference 
    /// </summary>
    public IEnumerable<TObjectType> Choices { get { return GetObjectList().OfType<TObjectType>(); } }
    /// <summary>
    /// The ID of the item we are referencing
    /// </summary>
    public String ReferencedID // item ID
    {
      // A resolved object's own ID takes precedence over the stored ID, so renaming the target's
      // ID is reflected here.
      get
      {
        if (ReferencedObject != null)
          return ReferencedObject.ID;
        return referencedID;
      }
      // Setting an ID drops the current object, so the next read of ReferencedObject resolves the
      // target again from the new ID.
      set
      {
        referencedID = value;
        ReferencedObject = null;
      }
    }
    String referencedID;

    /// <summary>
    /// Called when we change the referenced object
    /// </summary>
    protected virtual void OnReferencedObjectChanged(TObjectType oldvalue) { }

    public static PropertyUpdatePropertyData ReferencedObjectProperty;

    /// <summary>
    /// The object we are referencing
    /// </summary>
    TObjectType _ReferencedObject;
    /// <summary>
    /// The object we are referencing
    /// </summary>
    [CallOnChangedMethod(PassOldValue=true),Lazy()]
    public TObjectType ReferencedObject
    {
      get { return ReferencedObjectProperty.GetPropertyValue(this, ref _ReferencedObject); }
      set { ReferencedObjectProperty.UpdatePropertyValue(this, ref _ReferencedObject, value); }
    }

    /// <summary>
    /// Creates the object we are referencing, searching the legacy root object
    /// </summary>
    protected TObjectType CreateReferencedObject()
    {
      // The field is read and not ReferencedID, because the property getter would read
      // ReferencedObject and recurse back into creation.
      String aReference = referencedID;
      if (aReference != null)
      {
        var MyList = GetObjectList();
        // The cast fails if the found list item is a TListType but not a TObjectType.
        return (TObjectType)MyList.FindByID(aReference);
      }
      return null;
    }

    /// <summary>
    /// Retrieves the model root this object references
    /// </summary>
    public static ModelRoot GetModelRoot()
    {
      return ModelRoots.GetModelRoot(modelRootType);
    }
    /// <summary>
    /// Retrieves the master list from the legacy root object
    /// </summary>
    public static ObservableList<TListType> GetObjectList()
    {
      return ObjectReference.GetObjectList<TListType>(ObjectListName, modelRootType);
    }

    // Setting through the interface with an object of the wrong type stores null.
    object IObjectReference.ReferencedObject { get { return ReferencedObject; } set { ReferencedObject = value as TObjectType; } }
    IEnumerable IObjectReference.Choices { get { return Choices; } }
    public virtual void Copy(Object other)
    {
      var aOtherReference = other as ObjectReference<TObjectType, TListType>;
      ReferencedObject = aOtherReference.ReferencedObject;
    }
    public int CompareTo(object obj)
    {
      var aOtherReference = obj as ObjectReference<TObjectType, TListType>;
      // References are ordered by their targets through the default comparer, and a null target
      // sorts first.
      return Comparer<TObjectType>.Default.Compare(ReferencedObject, aOtherReference.ReferencedObject);
    }
    TListType IObjectReference<TListType>.ReferencedObject
    {
      get
      {
        return ReferencedObject;
      }
      set
      {
        ReferencedObject = value as TObjectType;
      }
    }
  }
  /// <summary>
  /// An object reference of TObjectType -> TObjectType
  /// </summary>
  public class ObjectReference<TObjectType> : ObjectReference<TObjectType, TObjectType> where TObjectType : class, IDataItem
  {
    /// <summary>
    /// This is the same-type case, where the referenced type and the list type are one.
    /// </summary>
    public ObjectReference()
      : base()
    {
    }

    public ObjectReference(TObjectType referencedObject)
      : base(referencedObject)
    {
    }
  }
}
