/*
 * Base for change-notifying objects. Property setters route through UpdatePropertyValue, which
 * fetches cached per-type data for the named property and lets it store the value, running that
 * property's storage attributes. OnPropertyChanged raises PropertyChanged with the instance as
 * sender.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.OwnedObjects.Interfaces;
using System.ComponentModel;
using XAMLUtilities.Attributes;

namespace XAMLUtilities.NotificationProperties
{
    [DataContract]
    [Serializable]
    public class NotifyPropertyChangedBase : IDataSource, INotifyPropertyChanged
    {
        #region constructors

        public NotifyPropertyChangedBase() { }

        public NotifyPropertyChangedBase(object dataSourceOwner)
        {
            DataSourceOwner = dataSourceOwner;
        }

        #endregion

        #region DataSourceOwner

        [NonSerialized]
        private object dataSourceOwner;
        [XmlIgnore]
        public object DataSourceOwner
        {
            // Falls back to the instance itself, so an object created without an owner is its own
            // data source owner.
            get { return dataSourceOwner ?? this; }
            private set
            {
                // Even this property goes through the attribute pipeline, keyed by
                // NotifyPropertyChangedBase and "DataSourceOwner".
                UpdatePropertyValue<NotifyPropertyChangedBase, object>("DataSourceOwner", ref dataSourceOwner, value);
            }
        }

        #endregion

        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Action Methods

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// TOwnerType must be the type that declares the property, for example
        /// BaseOwnedObject&lt;T&gt; for "Owner", because the attribute data is looked up on that
        /// type.
        /// </summary>
        public virtual bool UpdatePropertyValue<TOwnerType, TValueType>(string propertyName, ref TValueType currentValue,
                                                          TValueType newValue)
        {
            var pupd = PropertyUpdateData.GetPropertyUpdateData(typeof(TOwnerType), propertyName);
            return pupd.UpdatePropertyValue(this, ref currentValue, newValue);
        }

        #endregion
    }
}
