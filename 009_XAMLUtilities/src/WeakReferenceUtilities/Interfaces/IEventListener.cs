/*
 * Weak event listener that carries an EventKey and can also be called directly through FireEvent
 * as a normal handler.
 */
using System;

namespace XAMLUtilities.WeakReferenceUtilities.Interfaces
{
    public interface IEventListener : System.Windows.IWeakEventListener
    {
        XAMLUtilities.GeneralHelpers.EventKey Key { get; set; }

        void FireEvent(object sender, EventArgs e);
    }
}
