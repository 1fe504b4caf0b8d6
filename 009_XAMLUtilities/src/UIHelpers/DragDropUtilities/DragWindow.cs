/*
 * A press handler records the press timestamp and attaches temporary move and button-up handlers
 * to the element. Those handlers detach on release, or on the first move outside the drag-distance
 * box, and that move starts DoDrag if the button is still down. DoDrag opens a borderless topmost
 * window showing the data's "Object" entry and keeps it beside the pointer on each GiveFeedback
 * event. It then runs the blocking DragDrop.DoDragDrop, and its finally block reverses every step.
 * pendingTimestamp and DraggedData are static, so all sources share them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace XAMLUtilities.UIHelpers.DragDropUtilities
{
    /// <summary>
    /// Starts a drag once the pressed mouse has moved past the system drag distance, shows the
    /// dragged object in a small window under the cursor while it runs, and raises
    /// DragAndDrop.ShouldShowDropCues on the source's window for its duration.
    /// </summary>
    public static class DragWindow
    {
        /// <summary>
        /// Only equality with a new press's timestamp is checked, and the value is kept after the
        /// drag ends.
        /// </summary>
        private static int pendingTimestamp;

        /// <summary>
        /// The data of the drag in progress; null when no drag runs.
        /// </summary>
        public static DataObject DraggedData { get; private set; }

        /// <summary>
        /// Handlers nested on one press share its timestamp; the first one to be called wins.
        /// </summary>
        public static void HandleMouseLeftButtonDown(DependencyObject sender, MouseEventArgs e, object styleKey, Func<DataObject> data, Action onEnd)
        {
            var element = sender as UIElement;
            if (element == null || e.Timestamp == pendingTimestamp)
                return;
            pendingTimestamp = e.Timestamp;
            Point start = e.GetPosition(element);
            // Both handlers are declared null first so that detach and each lambda can refer to
            // the other before it is assigned.
            MouseEventHandler move = null;
            MouseButtonEventHandler up = null;
            Action detach = () =>
            {
                element.PreviewMouseMove -= move;
                element.PreviewMouseLeftButtonUp -= up;
            };
            move = (s, me) =>
            {
                // For example, with minimum distances of 4, an offset of (3,-2) while pressed
                // keeps waiting, and (5,0) goes on to start the drag.
                Vector offset = me.GetPosition(element) - start;
                if (me.LeftButton == MouseButtonState.Pressed && Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance)
                    return;
                // Detaching first makes this handler act once per press; a move seen after the
                // button was released only detaches, without dragging.
                detach();
                if (me.LeftButton == MouseButtonState.Pressed)
                    DoDrag(element, styleKey, data(), onEnd);
            };
            up = (s, me) => detach();
            element.PreviewMouseMove += move;
            element.PreviewMouseLeftButtonUp += up;
        }

        private static void DoDrag(UIElement source, object styleKey, DataObject data, Action onEnd)
        {
            // The source's own effects win; the containing ItemsControl's are used only when the
            // source's are None and the source is an item container.
            var effects = DragAndDrop.GetAllowedDragEffects(source);
            var itemsControl = ItemsControl.ItemsControlFromItemContainer(source);
            if (effects == DragDropEffects.None && itemsControl != null)
                effects = DragAndDrop.GetAllowedDragEffects(itemsControl);

            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                IsHitTestVisible = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                Content = data.GetData("Object")
            };
            // The style applies only when the source is a FrameworkElement and the key resolves to
            // a Style through its resources.
            if (styleKey != null && (source as FrameworkElement)?.TryFindResource(styleKey) is Style style)
                window.Style = style;
            GiveFeedbackEventHandler follow = (s, fe) =>
            {
                var cursor = System.Windows.Forms.Control.MousePosition;
                // Places the window's corner 12 units right of and below the pointer; a pointer at
                // (100,200) gives (112,212).
                window.Left = cursor.X + 12;
                window.Top = cursor.Y + 12;
            };

            // The host is fetched once, so finally clears the cues on the same window that got
            // them; a source outside any window gets no cues.
            var host = Window.GetWindow(source);
            DraggedData = data;
            source.GiveFeedback += follow;
            window.Show();
            if (host != null)
                DragAndDrop.SetShouldShowDropCues(host, true);
            try
            {
                // Blocks until the drop or cancel, with DraggedData set the whole time.
                DragDrop.DoDragDrop(source, data, effects);
            }
            finally
            {
                if (host != null)
                    DragAndDrop.SetShouldShowDropCues(host, false);
                source.GiveFeedback -= follow;
                window.Close();
                DraggedData = null;
                // Runs last, after the window is closed and DraggedData is null again, and also
                // when the drag throws.
                onEnd?.Invoke();
            }
        }
    }
}
