/*
 * Defines an attached bool property for selectors. When it is true, selection changes and focus
 * push the selected item's rules element to the builder's info viewer, followed by any extra
 * element. The builder is taken from the selector's DataContext, and the selected item must
 * implement IRulesElementWrapper for anything to show.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace RulesEngineCommon
{
    public static class DDIUIHelpers
    {
        public static readonly DependencyProperty TrackInInfoPanelProperty = DependencyProperty.RegisterAttached("TrackInInfoPanel", typeof(bool), typeof(DDIUIHelpers), new UIPropertyMetadata(false, TrackInInfoPanelChanged));

        public static bool GetTrackInInfoPanel(DependencyObject obj)
        {
            return (bool)obj.GetValue(TrackInInfoPanelProperty);
        }

        public static void SetTrackInInfoPanel(DependencyObject obj, bool value)
        {
            obj.SetValue(TrackInInfoPanelProperty, value);
        }

        static void TrackInInfoPanelChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Selector sel = sender as Selector;
            bool track = (bool)e.NewValue;
            if (track)
            {
                // Focus is tracked as well, so refocusing a list shows its selection again without
                // the selection changing; setting the property to false removes both handlers.
                sel.SelectionChanged += UpdateInfoViewer;
                sel.GotFocus += UpdateInfoViewer;
            }
            else
            {
                sel.SelectionChanged -= UpdateInfoViewer;
                sel.GotFocus -= UpdateInfoViewer;
            }
        }

        unsafe static void UpdateInfoViewer(object sender, RoutedEventArgs e)
        {
            Selector sel = sender as Selector;
            IRulesEnginePropertyWrapper item = sel.DataContext as IRulesEnginePropertyWrapper;
            IRulesElementWrapper element = sel.SelectedItem as IRulesElementWrapper;
            if (element != null)
            {
                item.Builder.InfoViewer(element.Element);
                // The extra element, such as an enchantment, is concatenated after the main
                // element rather than replacing it.
                if (element.ExtraInfoElement != null)
                    item.Builder.ConcatViewer(element.ExtraInfoElement);
            }
        }
    }
}
