using System;
using XAMLUtilities.Attributes;
using XAMLUtilities.IO;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.OwnedObjects;
using System.ComponentModel;
using XAMLUtilities.GeneralHelpers;

namespace XAMLUtilities.OwnedObjects
{
  /// <summary>
  /// A non-user object, with a name and description
  /// </summary>
  public class BaseDataObject<TOwnerType> : BaseOwnedObject<TOwnerType>, INamedObject, IDataItem
    where TOwnerType : class
  {
    public BaseDataObject()
    {
    }

    /// <summary>
    /// Static field initialisers run before any instance exists, so the property data is looked up
    /// once per closed generic type. Each TOwnerType gets its own IDProperty.
    /// </summary>
    public static PropertyUpdatePropertyData IDProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(BaseDataObject<TOwnerType>), "ID");
    /// <summary>
    /// The ID of this object
    /// </summary>
    string _ID;
    /// <summary>
    /// The ID of this object
    /// </summary>
    [Serialize()]
    public string ID
    {
      // Both accessors go through the property data rather than the field, so reads and writes
      // take the shared notification path.
      get { return IDProperty.GetPropertyValue(this, ref _ID); }
      set { IDProperty.UpdatePropertyValue(this, ref _ID, value); }
    }

    /// <summary>
    /// Name alone carries header, body and information modes, so it is written wherever any of
    /// those parts is serialized.
    /// </summary>
    public static PropertyUpdatePropertyData NameProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(BaseDataObject<TOwnerType>), "Name");
    /// <summary>
    /// The name of this object
    /// </summary>
    string _Name;
    /// <summary>
    /// The name of this object
    /// </summary>
    [Serialize(Modes = SerializationMode.HandleHeader | SerializationMode.HandleBody | SerializationMode.Information)]
    public string Name
    {
      get { return NameProperty.GetPropertyValue(this, ref _Name); }
      set { NameProperty.UpdatePropertyValue(this, ref _Name, value); }
    }

    public static PropertyUpdatePropertyData DescriptionProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(BaseDataObject<TOwnerType>), "Description");
    /// <summary>
    /// The description of this object
    /// </summary>
    string _Description;
    /// <summary>
    /// The description of this object
    /// </summary>
    [Serialize()]
    public string Description
    {
      get { return DescriptionProperty.GetPropertyValue(this, ref _Description); }
      set { DescriptionProperty.UpdatePropertyValue(this, ref _Description, value); }
    }
  }

  /// <summary>
  /// This is a shorthand for owners of any type, since Object meets the class constraint.
  /// </summary>
  public class BaseDataObject : BaseDataObject<Object>
  {
    public BaseDataObject()
    {
    }
  }
}
