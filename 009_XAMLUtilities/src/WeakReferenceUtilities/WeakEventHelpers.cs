/*
 * Keeps one shared listener per EventKey with a reference count and subscribes it to
 * PropertyChanged or CollectionChanged. Weak keys subscribe through the WPF event managers, other
 * keys through an ordinary handler. Each add raises the key's count and reuses the stored
 * listener; each remove lowers the count and drops the entry at one. A one-second DispatcherTimer
 * purges entries whose key is no longer alive unless purging is suspended, and EventListener skips
 * delivery once its key dies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using XAMLUtilities.WeakReferenceUtilities.Interfaces;
using System.Windows.Threading;

namespace XAMLUtilities.WeakReferenceUtilities
{
    public static class WeakEventHelpers
    {
        /// <summary>
        /// Maps each key to its subscription count and to the listener shared by all of its
        /// subscriptions.
        /// </summary>
        static Dictionary<XAMLUtilities.GeneralHelpers.EventKey, KeyValuePair<int, IEventListener>> activeListeners = new Dictionary<GeneralHelpers.EventKey, KeyValuePair<int, IEventListener>>();

        static KeyValuePair<int, IEventListener>? GetExistingListener<TEventArgs>(XAMLUtilities.GeneralHelpers.EventKey key)
        {
            KeyValuePair<int, IEventListener> value;
            if (activeListeners.TryGetValue(key, out value))
            {
                return new KeyValuePair<int,IEventListener>(value.Key, value.Value);
            }
            return null;
        }

        static IEventListener RegisterListener<TEventArgs>(XAMLUtilities.GeneralHelpers.EventKey key, EventListenerHandler<TEventArgs> handler) where TEventArgs:EventArgs
        {
            var value = GetExistingListener<TEventArgs>( key);
            IEventListener listener;
            if (value == null)
            {
                listener = new EventListener<TEventArgs>(handler) { Key = key };
                value = new KeyValuePair<int, IEventListener>(0, listener);
            }
            else
            {
                listener = value.Value.Value;
            }
            // Count example: the first call stores 0+1=1 with a new listener. A second call with
            // the same key stores 2 and returns the first listener, so the second handler is not
            // attached.
            activeListeners[key] = new KeyValuePair<int, IEventListener>(value.Value.Key + 1, listener);

            return listener;
        }

        static IEventListener UnregisterListener(XAMLUtilities.GeneralHelpers.EventKey key)
        {
            KeyValuePair<int, IEventListener> value;
            if (activeListeners.TryGetValue(key, out value))
            {
                // A count of 1 marks the last subscription, so the entry is removed. The listener
                // is returned either way so the caller can unsubscribe it, and an unknown key
                // returns null.
                if (value.Key == 1)
                {
                    activeListeners.Remove(key);
                }
                else
                {
                    activeListeners[key] = new KeyValuePair<int, IEventListener>(value.Key - 1, value.Value);
                }
                return value.Value;
            }
            return null;
        }


        #region Listen to PropertyChanged/CollectionChanged

        public static void AddPropertyChangedListener(this INotifyPropertyChanged dataSource, XAMLUtilities.GeneralHelpers.EventKey key, string propertyName, EventListenerHandler<PropertyChangedEventArgs> handler)
        {
            // Strong subscriptions see every property change, so the handler is wrapped to pass
            // only the named property; weak subscriptions leave that filtering to
            // PropertyChangedEventManager.
            if (!key.Weak && !string.IsNullOrEmpty(propertyName))
            {
                EventListenerHandler<PropertyChangedEventArgs> oldHandler = handler;
                handler = (s, k, e) => { if (e.PropertyName==propertyName) { oldHandler(s,k,e); } };
            }

            IEventListener listener = RegisterListener<PropertyChangedEventArgs>(key, handler);
            if (key.Weak)
            {
                PropertyChangedEventManager.AddListener(dataSource, listener, propertyName);
            }
            else
            {
                // Each strong add attaches another delegate to the same listener, which matches
                // the count kept in RegisterListener.
                dataSource.PropertyChanged += new PropertyChangedEventHandler(listener.FireEvent);
            }
        }

        public static void RemovePropertyChangedListener(this INotifyPropertyChanged dataSource, XAMLUtilities.GeneralHelpers.EventKey key, string propertyName)
        {
            IEventListener listener = UnregisterListener(key);
            if (key.Weak)
            {
                PropertyChangedEventManager.RemoveListener(dataSource, listener, propertyName);
            }
            else
            {
                if (listener != null)
                {
                    // A new delegate over the same listener and method compares equal, so this
                    // detaches one of the attached copies.
                    dataSource.PropertyChanged -= new PropertyChangedEventHandler(listener.FireEvent);
                }
            }
        }

        public static void AddCollectionChangedListener(this INotifyCollectionChanged collection, XAMLUtilities.GeneralHelpers.EventKey key, EventListenerHandler<NotifyCollectionChangedEventArgs> handler)
        {
            IEventListener listener = RegisterListener<NotifyCollectionChangedEventArgs>(key, handler);
            if (key.Weak)
            {
                CollectionChangedEventManager.AddListener(collection, listener);
            }
            else
            {
                collection.CollectionChanged += new NotifyCollectionChangedEventHandler(listener.FireEvent);
            }
        }

        public static void RemoveCollectionChangedListener(this INotifyCollectionChanged collection, XAMLUtilities.GeneralHelpers.EventKey key)
        {
            IEventListener listener = UnregisterListener(key);
            if (listener != null)
            {
                if (key.Weak)
                {
                    CollectionChangedEventManager.RemoveListener(collection, listener);
                }
                else
                {
                    collection.CollectionChanged -= new NotifyCollectionChangedEventHandler(listener.FireEvent);
                }
            }
        }
        #endregion

        /// <summary>
        /// The timer is created before the static constructor body runs and is bound to the
        /// dispatcher of the thread that first touches this class; it ticks at DataBind priority.
        /// </summary>
        static DispatcherTimer timer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.DataBind, new EventHandler(PurgeList), Dispatcher.CurrentDispatcher);

        static WeakEventHelpers()
        {
            timer.Start();
        }

        /// <summary>
        /// The method is empty, but calling it triggers the static constructor, which starts the
        /// timer.
        /// </summary>
        public static void StartTimer()
        {

        }

        static int suspendPurgeCount;

        /// <summary>
        /// Acts as a nesting counter, so each true must be matched by a false. Example: true, true,
        /// false leaves the count at 1, and purging stays suspended.
        /// </summary>
        public static bool SuspendPurge
        {
            get
            {
                return suspendPurgeCount != 0;
            }
            set
            {
                if (value)
                {
                    suspendPurgeCount++;
                }
                else
                {
                    suspendPurgeCount--;
                }
            }
        }

        public static void PurgeList(object sender, EventArgs e)
        {
            if (SuspendPurge)
            {
                return;
            }

            // Keys are copied to an array first because removing entries while enumerating the
            // dictionary's Keys would throw. Dead keys are removed whatever their count.
            XAMLUtilities.GeneralHelpers.EventKey[] keysForRemoval = activeListeners.Keys.Where(key => !key.IsAlive).ToArray();
            foreach (XAMLUtilities.GeneralHelpers.EventKey key in keysForRemoval)
            {
                activeListeners.Remove(key);
            }
        }
    }
    public class EventListener<TEventArgs> : IEventListener where TEventArgs : EventArgs
    {
        /// <summary>
        /// event that will called on a weak event invokation
        /// </summary>
        public event EventListenerHandler<TEventArgs> EventReceived;

        public XAMLUtilities.GeneralHelpers.EventKey Key
        {
            get;
            set;
        }

        public EventListener(EventListenerHandler<TEventArgs> eventReceived)
        {
            EventReceived += eventReceived;
        }

        #region IWeakEventListener Members

        /// <summary>
        /// Events that arrive after the key's target is gone are dropped, yet the method still
        /// returns true and reports them as handled. An argument of another type reaches the
        /// handler as null.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (Key.IsAlive)
            {
                EventReceived(sender, Key, e as TEventArgs);
            }
            return true;
        }

        #endregion

        public void FireEvent(object sender, EventArgs e)
        {
            if (Key.IsAlive)
            {
                EventReceived(sender, Key, e as TEventArgs);
            }
        }

    }

}
