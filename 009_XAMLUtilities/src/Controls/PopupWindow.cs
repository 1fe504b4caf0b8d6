/*
 * A chromeless popup window used to show a PopupView as a modal dialog, plus an attached
 * ResizeWindowMode property that turns any element into a resize grip. ShowDialog builds the
 * window and sizes it from the main window when the view sizes manually. It wires the Close
 * command to set the result and shows the window modally, or hands it to ShowDialogOverride. A
 * grip's mouse-down sends the system a size command through the window handle captured in
 * OnSourceInitialized.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using XAMLUtilities.ViewModel;
using System.Runtime.InteropServices;

namespace XAMLUtilities.Controls
{
    public class PopupWindow : Window
    {
        /// <summary>
        /// WM_SYSCOMMAND with SC_SIZE asks the system to start its own resize loop, so resizing
        /// needs no mouse tracking here.
        /// </summary>
        private const int WM_SYSCOMMAND = 274;
        private const int SC_SIZE = 61440;
        /// <summary>
        /// Null until OnSourceInitialized, so grips work only once the window has a native handle.
        /// </summary>
        private HwndSource hwndSource;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam,
            IntPtr lParam);

        public static readonly DependencyProperty ResizeWindowModeProperty =
            DependencyProperty.RegisterAttached("ResizeWindowMode", typeof(ResizeWindowMode),
            typeof(PopupWindow), new UIPropertyMetadata(ResizeWindowMode.None, ResizeWindowModeChanged));

        /// <summary>
        /// Indexed by the mode's integer value, so its order must match ResizeWindowMode; the first
        /// entry, null, leaves the element's cursor unset.
        /// </summary>
        private static Cursor[] ResizeCursors = new Cursor[] {
                null,
                Cursors.SizeWE,
                Cursors.SizeWE,
                Cursors.SizeNS,
                Cursors.SizeNWSE,
                Cursors.SizeNESW,
                Cursors.SizeNS,
                Cursors.SizeNESW,
                Cursors.SizeNWSE,
            };

        static PopupWindow()
        {
            // Makes the theme look up a default style keyed by PopupWindow itself.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupWindow), new FrameworkPropertyMetadata(typeof(PopupWindow)));
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            this.hwndSource = (HwndSource)PresentationSource.FromVisual(this);
        }

        /// <summary>
        /// When subscribed, the handlers get the prepared window instead of a modal display, and
        /// ShowDialog returns whatever result exists when they return.
        /// </summary>
        public static event Action<PopupWindow> ShowDialogOverride;

        public static bool? ShowDialog(PopupView view)
        {

            bool? result = null;
            var window = new PopupWindow()
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow,
                ShowInTaskbar = false
            };

            // For example, with a main window of 1200 by 800, a manually sized popup opens at 600
            // by 600.
            if (view.SizeToContent == SizeToContent.Manual)
            {
                window.Width = Application.Current.MainWindow.ActualWidth * .5;
                window.Height = Application.Current.MainWindow.ActualHeight * .75;
            }

            if (view.WindowStyleKey != null)
            {
                window.SetResourceReference(StyleProperty, view.WindowStyleKey);
            }



            window.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (sender, e) =>
            {
                // A null parameter closes with result null. An IConvertible parameter is
                // converted, so the string "False" gives false; any other object gives true.
                if (e.Parameter != null)
                    if (e.Parameter is IConvertible)
                        window.DialogResult = result = Convert.ToBoolean(e.Parameter);
                    else
                        window.DialogResult = result = true;

                window.Close();
            }));

            window.DataContext = view;

            if (ShowDialogOverride != null)
            {
                ShowDialogOverride(window);
            }
            else
            {
                window.ShowDialog();
            }

            // The result is taken from the closure rather than DialogResult, so it is still null
            // when the window closes by other means.
            return result;
        }

        /// <summary>
        /// Queues the modal call on the current dispatcher, so this returns at once and completed
        /// runs after the dialog closes.
        /// </summary>
        public static void ShowDialog(PopupView view, Action<bool?> completed)
        {


            Dispatcher.CurrentDispatcher.BeginInvoke(
                (Action)(() =>
                {
                    var result = ShowDialog(view);
                    if (completed != null)
                        completed(result);
                }));
        }

        public static ResizeWindowMode GetResizeWindowMode(DependencyObject obj)
        {
            return (ResizeWindowMode)obj.GetValue(ResizeWindowModeProperty);
        }

        public static void SetResizeWindowMode(DependencyObject obj, ResizeWindowMode value)
        {
            obj.SetValue(ResizeWindowModeProperty, value);
        }

        private static void ResizeWindowModeChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var mode = (ResizeWindowMode)e.NewValue;

            var fe = sender as FrameworkElement;

            // A mode outside the cursor table's range throws here.
            fe.Cursor = ResizeCursors[(int)mode];

            // Removing the handler first means repeated mode changes never attach it twice, and
            // None leaves it off.
            fe.MouseLeftButtonDown -= handle_MouseLeftButtonDown;

            if (mode == ResizeWindowMode.None) return;

            fe.MouseLeftButtonDown += handle_MouseLeftButtonDown;
        }

        /// <summary>
        /// The mode is read again at click time, and the element must sit inside an initialized
        /// PopupWindow. The mode value is ORed into SC_SIZE, so its integer value also selects the
        /// side being resized.
        /// </summary>
        private static void handle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var fe = sender as FrameworkElement;
            var mode = GetResizeWindowMode(fe);
            var win = Window.GetWindow(fe) as PopupWindow;
            SendMessage(win.hwndSource.Handle, WM_SYSCOMMAND,
                (IntPtr)(SC_SIZE | (int)mode), IntPtr.Zero);
        }
    }
}
