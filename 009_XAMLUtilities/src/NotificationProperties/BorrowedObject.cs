/*
 * Keeps a cloned copy of an owned object in step with the original. The copy is owned by this
 * wrapper. A property-changed listener on the original re-clones the original into the same copy
 * instance on the dispatcher that was current at construction. Two timestamps throttle this: while
 * a queued refresh has not yet run, further changes queue nothing, because that refresh will read
 * the original's latest state.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using XAMLUtilities.Attributes;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.WeakReferenceUtilities;

namespace XAMLUtilities.NotificationProperties
{
    /// <summary>
    /// Object that contains a copy of another object that updates
    /// when the original object changes.
    /// </summary>
    /// <typeparam name="TObjectType">the type of object to copy</typeparam>
    public class BorrowedObject<TObjectType> : BaseOwnedObject
        where TObjectType : IOwnedObject
    {
        public BorrowedObject(TObjectType original)
        {
            CopiedObject = (TObjectType)ListHelpers.Clone(original);
            var ownedCopy = CopiedObject as IOwnedObject;
            ownedCopy.Owner = this;
            // lastUpdated starts at now and lastChanged at its default value, so the first change
            // passes the check in the handler.
            lastUpdated = DateTime.Now;
            WeakEventHelpers.AddPropertyChangedListener((INotifyPropertyChanged)original, new EventKey(true, this, original), string.Empty, OriginalObject_PropertyChanged);
        }

        private DateTime lastUpdated;
        private DateTime lastChanged;
        /// <summary>
        /// Captured on the constructing thread, so refreshes run there whichever thread raised the
        /// change.
        /// </summary>
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// Static, so the listener holds no delegate to an instance; the wrapper is taken from the
        /// key instead.
        /// </summary>
        private static void OriginalObject_PropertyChanged(object sender, EventKey key, System.ComponentModel.PropertyChangedEventArgs e)
        {
            BorrowedObject<TObjectType> borrowed = key.GetValue<BorrowedObject<TObjectType>>(0);
            // Example: a change at t1 sets lastChanged to t1 and queues a copy. A second change
            // before that copy runs finds lastUpdated older than t1 and is skipped. The queued
            // copy then reads the original as it is when it runs, including the second change.
            if (borrowed.lastUpdated >= borrowed.lastChanged)
            {
                borrowed.lastChanged = DateTime.Now;
                // Copies into the existing CopiedObject instance without calling the private
                // setter, so references to the copy remain the same object.
                borrowed.dispatcher.BeginInvoke((Action)delegate { ListHelpers.Clone(sender, borrowed.CopiedObject); borrowed.lastUpdated = DateTime.Now; });
            }
        }

        /// <summary>
        /// Reference to the updated copied object.
        /// </summary>
        [OwnedObject(Weak = true)]
        public TObjectType CopiedObject
        {
            get
            {
                return CopiedObjectProperty.GetPropertyValue<TObjectType>(this, ref _CopiedObject);
            }
            private set
            {
                CopiedObjectProperty.UpdatePropertyValue<TObjectType>(this, ref _CopiedObject, value);

            }
        }
        private TObjectType _CopiedObject;

        public static PropertyUpdatePropertyData CopiedObjectProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(BorrowedObject<TObjectType>), "CopiedObject");

    }
}
