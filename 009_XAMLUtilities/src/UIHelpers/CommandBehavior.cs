namespace XAMLUtilities.UIHelpers
{
    using System;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    using XAMLUtilities.Commands.Interfaces;
    using XAMLUtilities.Controls;

    /// <summary>
    /// CommandBehavior.
    /// </summary>
    public static class CommandBehavior
    {
        /// <summary>
        /// The monitor command parameter value property
        /// </summary>
        public static readonly DependencyProperty MonitorCommandParameterValueProperty = 
            DependencyProperty.RegisterAttached(
                "MonitorCommandParameterValue", 
                typeof(BindableValue), 
                typeof(CommandBehavior), 
                new UIPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Gets the monitored command parameter value.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>BindableValue.</returns>
        public static BindableValue GetMonitorCommandParameterValue(DependencyObject obj)
        {
            // Holds the helper that mirrors the parameter; it is set by
            // EnableBoundPropertyChanged, not meant to be set from markup.
            return (BindableValue)obj.GetValue(MonitorCommandParameterValueProperty);
        }

        /// <summary>
        /// Sets the monitored command parameter value.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="value">The value.</param>
        public static void SetMonitorCommandParameterValue(DependencyObject obj, BindableValue value)
        {
            obj.SetValue(MonitorCommandParameterValueProperty, value);
        }

        /// <summary>
        /// The monitor command parameter property
        /// </summary>
        public static readonly DependencyProperty MonitorCommandParameterProperty = 
            DependencyProperty.RegisterAttached(
                "MonitorCommandParameter", 
                typeof(bool), 
                typeof(CommandBehavior), 
                new UIPropertyMetadata(false, MonitorCommandParameterChanged));

        /// <summary>
        /// Gets the monitor command parameter.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns><c>true</c> if [monitor command parameter] [the specified obj]; otherwise, <c>false</c>.</returns>
        public static bool GetMonitorCommandParameter(this DependencyObject obj)
        {
            return (bool)obj.GetValue(MonitorCommandParameterProperty);
        }

        /// <summary>
        /// Sets the monitor command parameter.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="value">The value.</param>
        public static void SetMonitorCommandParameter(this DependencyObject obj, bool value)
        {
            obj.SetValue(MonitorCommandParameterProperty, value);
        }

        /// <summary>
        /// Monitor command parameter changed
        /// </summary>
        /// <param name="obj">Object we are attaching value to.</param>
        /// <param name="e">Event args.</param>
        /// <remarks>
        /// Here we start or stop watching the command parameter for changes.
        /// </remarks>
        private static void MonitorCommandParameterChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // True starts watching the button's CommandParameter through the hidden value
            // property; false stops it, so the callback only fires while the flag is set.
            bool monitorCommandParameter = (bool)e.NewValue;
            // The bound parameter is mirrored into MonitorCommandParameterValueProperty, whose
            // change calls UpdateCanExecuteChanged; without this a button keeps the enabled state
            // computed for its old parameter.
            BindableValue.EnableBoundPropertyChanged(
                obj,
                monitorCommandParameter,
                ButtonBase.CommandParameterProperty,
                MonitorCommandParameterValueProperty,
                UpdateCanExecuteChanged);
        }


        /// <summary>
        /// Updates the can execute changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private static void UpdateCanExecuteChanged(object sender, EventArgs e)
        {
            // The sender is the element the behaviour was attached to; an element that is not an
            // ICommandSource makes commandSource null and the next line throws.
            var commandSource = sender as ICommandSource;
            // Routed commands have no per-command event to raise, so the only way to get their
            // CanExecute asked again is a global requery of all commands.
            if (commandSource.Command is RoutedCommand)
            {
                CommandManager.InvalidateRequerySuggested();
            }

            // Named commands are told directly, so only buttons bound to that command re-check;
            // other command types get no notification here.
            var namedCommand = commandSource.Command as INamedCommand;

            namedCommand?.FireCanExecuteChanged();
        }

  
    }
}
