using System;
using XAMLUtilities.GeneralHelpers;

namespace XAMLUtilities.WeakReferenceUtilities
{
    /// <summary>
    /// This delegate represents an event handler that handles the given event
    /// </summary>
    public delegate void EventListenerHandler<TEventArgs>(object sender, EventKey key, TEventArgs e)
        where TEventArgs : EventArgs;
}
