/*
 * A flow document viewer that lets mouse-wheel events bubble on to its parent once it has nothing
 * left to do with them. It keeps the template's PART_ContentHost scroll viewer from
 * OnApplyTemplate, and after the base handler has run it keeps the event handled only while
 * Ctrl+wheel can still zoom in that direction or a plain wheel can still scroll.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace XAMLUtilities.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class MouseFriendlyFlowDocumentScrollViewer : FlowDocumentScrollViewer
    {
        private ScrollViewer _contentHost = null;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Stays null when the template has no such part or it is not a ScrollViewer; in that
            // case every wheel event is passed on.
            _contentHost = this.GetTemplateChild("PART_ContentHost") as ScrollViewer;
        }
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            // If vertical scrolling or zooming is still possible keep the event handled, otherwise let it pass on to the parent
            if (_contentHost != null)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    // A positive Delta zooms in and a negative one zooms out, so only a limit
                    // reached in the current direction releases the event.
                    if (e.Delta > 0 && this.CanIncreaseZoom)
                        return;
                    if (e.Delta < 0 && this.CanDecreaseZoom)
                        return;
                }
                else if (e.Delta > 0)
                {
                    // At the top (offset 0), scrolling up can go no further, so control falls
                    // through to releasing the event.
                    if (_contentHost.VerticalOffset > 0)
                        return;
                }
                else
                {
                    // For example, with ScrollableHeight 500 and VerticalOffset 500, the bottom
                    // has been reached and the downward wheel goes to the parent.
                    if (_contentHost.VerticalOffset < _contentHost.ScrollableHeight)
                        return;
                }
            }

            e.Handled = false;
        }
    }
}
