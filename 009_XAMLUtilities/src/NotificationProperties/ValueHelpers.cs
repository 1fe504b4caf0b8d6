/*
 * Helpers for writing notifying properties and for binding two properties together.
 * UpdatePropertyValue resolves the property data from an explicit owner type and forwards to its
 * change pipeline. BoundTo keeps a view property and a source property in sync by reflection: it
 * copies source to view immediately, then copies whichever side raises a change to the other.
 */
using System;
using System.Windows;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.NotificationProperties.Interfaces;
using System.ComponentModel;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.WeakReferenceUtilities;
using System.Linq.Expressions;

namespace XAMLUtilities.NotificationProperties
{
    public static class ValueHelpers
    {
        // Extension::UpdateValue(Owner, currentValue, newValue)
        public static bool UpdatePropertyValue<TOwnerType, TValueType>(this IHasDataSource self, string propertyName, ref TValueType currentValue, TValueType newValue)
        {
            // Looks up the property by TOwnerType rather than the runtime type. A name with no
            // matching property gives null data, and the call then throws.
            var property = PropertyUpdateData.GetPropertyUpdateData(typeof(TOwnerType), propertyName);
            return property.UpdatePropertyValue(self, ref currentValue, newValue);
        }

        public static IDisposable BoundTo<TViewType>(this TViewType viewObject, PropertyUpdatePropertyData viewProperty, INotifyPropertyChanged sourceObject, PropertyUpdatePropertyData sourceProperty)
            where TViewType : INotifyPropertyChanged
        {
            // Both keys store the two property data and the two objects in an order where indexes
            // 0 and 2 describe the side that raises the event and indexes 1 and 3 describe the
            // side to write. BoundPropertyChanged relies on this order.
            var sourceKey = new EventKey(true, sourceProperty, viewProperty, sourceObject, viewObject);
            var viewKey = new EventKey(true, viewProperty, sourceProperty, viewObject, sourceObject);
            WeakEventHelpers.AddPropertyChangedListener(sourceObject, sourceKey, sourceProperty.PropertyName, (EventListenerHandler<PropertyChangedEventArgs>)BoundPropertyChanged);
            WeakEventHelpers.AddPropertyChangedListener(viewObject, viewKey, viewProperty.PropertyName, (EventListenerHandler<PropertyChangedEventArgs>)BoundPropertyChanged);
            // intial set value:
            PushValue(sourceProperty, sourceObject, viewProperty, viewObject);
            return new Disposable(() =>
            {
                // Index 2 of each key is the object that key's listener was attached to.
                var sourceTarget = sourceKey.GetValue<INotifyPropertyChanged>(2);
                var viewTarget = viewKey.GetValue<INotifyPropertyChanged>(2);
                WeakEventHelpers.RemovePropertyChangedListener(sourceTarget, sourceKey, sourceProperty.PropertyName);
                WeakEventHelpers.RemovePropertyChangedListener(viewTarget, viewKey, viewProperty.PropertyName);
            });
        }

        static void BoundPropertyChanged(object sender, EventKey key, PropertyChangedEventArgs e)
        {
            var sp = key.GetValue<PropertyUpdatePropertyData>(0);
            var vp = key.GetValue<PropertyUpdatePropertyData>(1);
            var so = key.GetValue<INotifyPropertyChanged>(2);
            var vo = key.GetValue<INotifyPropertyChanged>(3);
            PushValue(sp, so, vp, vo);
        }
        static void PushValue(PropertyUpdatePropertyData sourceProperty, INotifyPropertyChanged sourceObject, PropertyUpdatePropertyData targetProperty, INotifyPropertyChanged targetObject)
        {
            // Reads and writes through the PropertyInfo, so the target's own setter and its change
            // pipeline run.
            var value = sourceProperty.Property.GetValue(sourceObject, null);
            targetProperty.Property.SetValue(targetObject, value, null);
        }

    }
}
