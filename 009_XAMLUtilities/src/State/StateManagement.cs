namespace XAMLUtilities.State
{
    using System.Windows;

    using XAMLUtilities.OwnedObjects;
    using XAMLUtilities.State.Interfaces;

    /// <summary>
    /// Provides attached properties for state hosting and selection tracking.
    /// </summary>
    public static class StateManagement
    {
        /// <summary>
        /// Gets the state host.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>IHaveState.</returns>
        public static IHaveState GetStateHost(DependencyObject obj)
        {
            // The cast is safe only because coercion keeps the stored value an IHaveState or null.
            return (IHaveState)obj.GetValue(StateHostProperty);
        }

        /// <summary>
        /// Sets the state host.
        /// </summary>
        /// <param name="obj">The D.</param>
        /// <param name="value">The value.</param>
        public static void SetStateHost(DependencyObject obj, IHaveState value)
        {
            obj.SetValue(StateHostProperty, value);
        }

        /// <summary>
        /// Coerces the state host.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="newValue">The new value.</param>
        /// <returns>IHaveState.</returns>
        private static IHaveState CoerceStateHost(DependencyObject d, object newValue)
        {
            // A value that does not implement IHaveState coerces to null rather than failing, so
            // the inherited host is cleared for this subtree.
            var state = newValue as IHaveState;

            // A state that does not host is replaced by its nearest owner whose HostState is true;
            // because the property inherits, descendants see that hosting owner, not the inner
            // state.
            return state != null
                       ? state.HostState ? state : OwnershipHelpers.GetOwner<IHaveState>(state, hs => hs.HostState)
                       : null;
        }

        /// <summary>
        /// Identifies the <see cref="StateHostProperty"/> attached property.
        /// </summary>
        public static readonly DependencyProperty StateHostProperty =
            DependencyProperty.RegisterAttached(
                "StateHost",
                typeof (IHaveState),
                typeof (StateManagement),
                new FrameworkPropertyMetadata(
                    default(IHaveState),
                    FrameworkPropertyMetadataOptions.Inherits,
                    null,
                    CoerceStateHost));

        /// <summary>
        /// Gets the is inside current selection.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns><c>true</c> if [is inside current selection] [the specified obj]; otherwise, <c>false</c>.</returns>
        public static bool GetIsInsideSelection(DependencyObject obj)
        {
            // The property inherits, so marking one element true marks every descendant that has
            // no value of its own; setting false on a child only hides the flag below that child.
            return (bool)obj.GetValue(IsInsideSelectionProperty);
        }

        /// <summary>
        /// Sets the is inside current selection.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="value">The value.</param>
        public static void SetIsInsideSelection(DependencyObject obj, bool value)
        {
            obj.SetValue(IsInsideSelectionProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="IsInsideSelectionProperty"/> attached property.
        /// </summary>
        public static readonly DependencyProperty IsInsideSelectionProperty =
            DependencyProperty.RegisterAttached(
                "IsInsideSelection",
                typeof (bool),
                typeof (StateManagement),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.Inherits));
    }
}
