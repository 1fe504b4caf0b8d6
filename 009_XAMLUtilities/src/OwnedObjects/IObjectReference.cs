using System;
using System.Collections.Generic;
using System.ComponentModel;
using XAMLUtilities.ViewModel.Interfaces;
using System.Collections;

namespace XAMLUtilities.OwnedObjects
{
    /// <summary>
    /// Represents a reference to another object in the model using its <see cref="IDataItem.ID"/>.
    /// </summary>
    public interface IObjectReference : INotifyPropertyChanged
    {
        /// <summary>
        /// The identifying ID of the item in the model.
        /// </summary>
        string ReferencedID { get; set; }

        /// <summary>
        /// The reference object that this reference describes.
        /// </summary>
        object ReferencedObject { get; set; }

        /// <summary>
        /// The expected type of the reference.
        /// </summary>
        Type ReferencedObjectType { get; }

        /// <summary>
        /// The type of model root that contains the referenced object.
        /// </summary>
        Type ModelRootType { get; }

        /// <summary>
        /// A list of objects that can possibly be assigned to <see cref="ReferencedObject"/>.
        /// </summary>
        IEnumerable Choices { get; }
    }

    /// <summary>
    /// Represents a <see cref="IObjectReference"/> to a specific type of object.
    /// </summary>
    /// <typeparam name="TObjectType">The object type that this property may reference</typeparam>
    public interface IObjectReference<TObjectType> : IObjectReference, INotifyPropertyChanged
        where TObjectType : IDataItem
    {
        /// <summary>
        /// The instance of the object type that this item references.
        /// </summary>
        new TObjectType ReferencedObject { get; set; }
    }
}
