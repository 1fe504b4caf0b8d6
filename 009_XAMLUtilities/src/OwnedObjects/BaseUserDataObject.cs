using System;
using System.Linq;
using XAMLUtilities.Attributes;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.IO;
using XAMLUtilities.IO.Interfaces;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.OwnedObjects;

namespace XAMLUtilities.OwnedObjects
{
  /// <summary>
  /// A user object, with a name and description, what the user usually tends to interact with
  /// Are also be only this type to be exportable indivudually 
  /// </summary>
  [DataSerializer(null, new Type[] { typeof(IndexableDataSerializer) }, SkipDefaultSerializers = true)]
  public abstract class BaseUserDataObject<TModelRootType> : BaseOwnedObject<TModelRootType>, INamedObject, IDataItem, IStoredModelObject, ICopyable
    where TModelRootType : ModelRoot, new()
  {
    // Derived types supply the file extension that goes with DefaultFilename when the object is
    // exported.
    public abstract string DefaultExtension { get; }

    public static PropertyUpdatePropertyData IDProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(BaseUserDataObject<TModelRootType>), "ID");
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
      get { return IDProperty.GetPropertyValue(this, ref _ID); }
      set { IDProperty.UpdatePropertyValue(this, ref _ID, value); }
    }

    public static PropertyUpdatePropertyData NameProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(BaseUserDataObject<TModelRootType>), "Name");
    /// <summary>
    /// The name of this object
    /// </summary>
    string _Name;
    // Name is serialized only with the header, so it is readable before the body has been loaded.
    [Serialize(Modes = SerializationMode.HandleHeader)]
    public string Name
    {
      get { return NameProperty.GetPropertyValue(this, ref _Name); }
      set { NameProperty.UpdatePropertyValue(this, ref _Name, value); }
    }

    public static PropertyUpdatePropertyData IsOfficialProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(BaseUserDataObject<TModelRootType>), "IsOfficial");
    /// <summary>
    /// Is this object one that is official, sent out with the program
    /// </summary>
    bool _IsOfficial;
    /// <summary>
    /// Is this object one that is official, sent out with the program
    /// </summary>
    [CallOnChangedMethod()]
    public bool IsOfficial
    {
      get { return IsOfficialProperty.GetPropertyValue(this, ref _IsOfficial); }
      set { IsOfficialProperty.UpdatePropertyValue(this, ref _IsOfficial, value); }
    }
    /// <summary>
    /// Called when we change if we are official
    /// </summary>
    public virtual void OnIsOfficialChanged()
    {
    }
    /// <summary>
    /// Copys from the other object
    /// </summary>
    public virtual void Copy(Object other)
    {
      // The cast gives null when other is not the same closed type.
      BaseUserDataObject<TModelRootType> aOtherObject = other as BaseUserDataObject<TModelRootType>;
      // An existing owner is kept, and the other object's owner is adopted only when this one has
      // none.
      if (Owner == null)
        Owner = aOtherObject.Owner;
      // OwningIndexable is excluded, so the copy stays tied to its own ref file and not the
      // source's.
      this.CopyProperties(other, "OwningIndexable");
    }
    /// <summary>
    /// Exports this object to the given file
    /// </summary>
    public void Export(String filename)
    {
      // Export is delegated to the owner, so it needs an Owner to be set first.
      Owner.Export(this, filename);
    }
    /// <summary>
    /// Our default filename for ourselves
    /// </summary>
    public String DefaultFilename
    {
      get
      {
        return Name;
      }
    }
    /// <summary>
    /// Ensure that we have our body loaded
    /// </summary>
    public void EnsureBody()
    {
      // The body is loaded at most once, until something clears IsBodyLoaded. Loading also needs
      // an Owner.
      if (!IsBodyLoaded)
        Owner.LoadBody(this);
    }
    /// <summary>
    /// Whether or not the body of this object has been loaded or saved yet
    /// </summary>
    public bool IsBodyLoaded { get; set; }
    /// <summary>
    /// The ref of the ref file we came from
    /// </summary>
    public IIndexable OwningIndexable { get; set; }
  }
}
