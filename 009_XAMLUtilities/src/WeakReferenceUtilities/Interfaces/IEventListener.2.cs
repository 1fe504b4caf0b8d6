using System;
using System.Windows;

namespace XAMLUtilities.WeakReferenceUtilities.Interfaces
{
    /// <summary>
    /// This interface represents an event listener that can respond to a weak event
    /// </summary>
    public interface IEventListener : IWeakEventListener
    {
        /// <summary>
        /// Called when the event fires
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e">Arguments associated with the event</param>
        void FireEvent(object sender, EventArgs e);
    }
}
