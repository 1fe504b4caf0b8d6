/*
 * Lets a panel be dragged from its header and dropped into any StackPanel tagged
 * "MobilePanelHolder". A left press, unless the display has panels locked, lifts the panel out of
 * its holder into the nearest enclosing Grid. It then hooks MouseMove and MouseLeftButtonUp on the
 * ancestor Window and captures the mouse. On each move the panel follows the pointer, HitTest
 * finds the target holder and insertion index, and ChangeHighlight tints that holder and opens a
 * gap above the panel it would go before. On release the panel is inserted and slides into place,
 * panels that overflow the column are pushed to the next column, and the layout is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CharTracker
{
    public class MobilePanel : HeaderedContentControl
    {
        /// <summary>
        /// The PageLayout holding the panel. It is replaced on drop when the new holder sits inside
        /// another PageLayout, and its ParentDisplay supplies the lock flag, MovePanel and
        /// SaveLayoutData.
        /// </summary>
        public PageLayout m_parent;
        protected ContextMenu m_cm = new ContextMenu();
        private Window m_ancestorWindow;
        /// <summary>
        /// After a successful search this is the ancestor Grid named "PageGrid". It is used for hit
        /// testing and coordinate conversion.
        /// </summary>
        private Grid m_pageGrid;
        /// <summary>
        /// The nearest ancestor Grid. The panel is reparented into it for the length of the drag.
        /// </summary>
        private Grid m_origGrid;
        /// <summary>
        /// The panel the drop would be inserted before, as found by HitTest. It is null when the
        /// pointer is below every child.
        /// </summary>
        private MobilePanel m_beforeMobilePanel;
        /// <summary>
        /// The panel that currently has the opened top-margin gap.
        /// </summary>
        private MobilePanel m_currHighlightMobilePanel;
        /// <summary>
        /// The holder the drag started from. The panel returns here when it is dropped outside any
        /// holder.
        /// </summary>
        private StackPanel m_previousStackPanel;
        private StackPanel m_currHighlightStackPanel;
        private StackPanel _targetSP;
        /// <summary>
        /// The pointer's position relative to the panel's top-left corner at press time, so the
        /// panel keeps the same grab point while it moves.
        /// </summary>
        private Point m_offsetForDrag;
        /// <summary>
        /// The insertion index into _targetSP. HitTest counts it as the number of children passed
        /// above the pointer.
        /// </summary>
        private int m_beforeMobilePanelIndex;

        /// <summary>
        /// Dragging starts only from the header element, so the press handler is attached once the
        /// template has created it.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var header = this.Header as FrameworkElement;

            header.MouseLeftButtonDown += Header_MouseLeftButtonDown;
        }

        /// <summary>
        /// Sets the Z index on this panel and on each logical parent up the tree, stopping at a
        /// null or non-FrameworkElement parent. This makes the panel draw above its siblings at
        /// every level: 100 while dragging and 0 after the drop.
        /// </summary>
        private void SetZIndexRecursively(int value)
        {
            UIElement element = this as UIElement;
            while (element != null)
            {
                Panel.SetZIndex(element, value);
                if (!(element is FrameworkElement))
                {
                    break;
                }
                element = (element as FrameworkElement).Parent as UIElement;
            }
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs eventArgs)
        {
            //this is the first thing on the code we need to check :)
            if (m_parent.ParentDisplay.MobilePanelsLocked) 
            {
                return;
            }

            m_previousStackPanel = this.Parent as StackPanel;
            if (m_previousStackPanel == null) { return; }
            // Only panels placed directly inside a tagged holder can be dragged.
            if (m_previousStackPanel.Tag as string != "MobilePanelHolder") { return; }

            var tmpElement = this as FrameworkElement;
            this.m_origGrid = null;
            //Go up the list until we find a grid and keep a track of it until we find one called "PageGrid"
            while ((tmpElement = (tmpElement.Parent as FrameworkElement)) != null)
            {
                // Every ancestor is cast, so m_pageGrid ends non-null only if the loop stops on
                // "PageGrid". m_origGrid keeps the first Grid met.
                this.m_pageGrid = tmpElement as Grid;
                if (this.m_pageGrid != null)
                {
                    if (this.m_origGrid == null)
                    {
                        this.m_origGrid = this.m_pageGrid;
                    }

                    if (this.m_pageGrid.Name.ToString().Equals("PageGrid"))
                    {
                        break;
                    }
                }
            }


            if (this.m_pageGrid == null) 
            {
                return;
            }
            //While we haven't discovered if it's a window, it's not a window AND we can still go up the family tree
            while (!(tmpElement is Window) && (tmpElement = (tmpElement.Parent as FrameworkElement)) != null)
            {
            }


            if (tmpElement is Window)
            {
                m_ancestorWindow = tmpElement as Window;

                m_ancestorWindow.MouseMove += Parent_MouseMove;
                m_ancestorWindow.MouseLeftButtonUp += Parent_MouseLeftButtonUp;

                // Capture keeps mouse events routed through the panel, and they bubble up to the
                // window handlers, even when the pointer moves fast or leaves the panel.
                eventArgs.MouseDevice.Capture(this);
            }
            else
            {
                m_ancestorWindow = null;
                return;
            }

            // Fixes the current size as explicit values, so the panel keeps its shape once it is
            // out of the StackPanel and left-aligned in the Grid. The drop resets them to NaN.
            this.Height = this.ActualHeight;
            this.Width = this.ActualWidth;

            var idx = m_previousStackPanel.Children.IndexOf(this);
            FrameworkElement elem;
            // The next sibling gets a top margin equal to this panel's height, so the column does
            // not jump when the panel is removed. Any running margin animation is cleared first,
            // because it would override the local value.
            if (m_previousStackPanel.Children.Count > idx + 1 && (elem = m_previousStackPanel.Children[idx + 1] as FrameworkElement) != null)
            {
                elem.BeginAnimation(FrameworkElement.MarginProperty, null);
                elem.Margin = new Thickness(0, this.ActualHeight, 0, 0);
            }

            // The position is taken before removal, then reapplied as a translation inside the
            // grid. For example, a panel at (10, 240) gets TranslateTransform(10, 240) and appears
            // not to move.
            var origPos = this.TranslatePoint(new Point(0, 0), m_origGrid);
            m_previousStackPanel.Children.Remove(this);
            this.RenderTransform = new TranslateTransform(origPos.X, origPos.Y);
            m_origGrid.Children.Add(this);

            // Spanning every row and column keeps the panel out of any cell's limits, so its
            // translation is measured from the grid's top-left.
            Grid.SetColumnSpan(this, m_pageGrid.ColumnDefinitions.Count);
            Grid.SetRowSpan(this, m_pageGrid.RowDefinitions.Count);

            this.HorizontalAlignment = HorizontalAlignment.Left;

            // Example: pointer at (50, 260) with origPos (10, 240) gives an offset of (40, 20).
            m_offsetForDrag = eventArgs.MouseDevice.GetPosition(m_origGrid);
            m_offsetForDrag.X -= origPos.X;
            m_offsetForDrag.Y -= origPos.Y;

            SetZIndexRecursively(100);
            this.Opacity = 0.8;

            var windowPos = eventArgs.MouseDevice.GetPosition(m_ancestorWindow);
            // The first hit test and highlight run right away, so the gap and tint show before the
            // mouse moves.
            HitTest(windowPos);
            ChangeHighlight(false);
        }

        /// <summary>
        /// Acts only on changes since the last call. The old holder's background is cleared and the
        /// new one turns turquoise. The old gap closes, instantly when instantDeanimate is true and
        /// otherwise over 150 ms, and the new gap opens to this panel's height over 150 ms.
        /// </summary>
        private void ChangeHighlight(bool instantDeanimate)
        {
            if (_targetSP != m_currHighlightStackPanel)
            {
                if (m_currHighlightStackPanel != null) 
                {
                    m_currHighlightStackPanel.Background = Brushes.Transparent;                    
                }

                if (_targetSP != null) {
                    _targetSP.Background = Brushes.Turquoise;                    
                }

                m_currHighlightStackPanel = _targetSP;
            }

            if (m_beforeMobilePanel != m_currHighlightMobilePanel)
            {
                if (m_currHighlightMobilePanel != null)
                {
                    if (instantDeanimate)
                    {
                        m_currHighlightMobilePanel.BeginAnimation(FrameworkElement.MarginProperty, null);
                        m_currHighlightMobilePanel.Margin = new Thickness(0);
                    }
                    else
                    {
                        var da1 = new ThicknessAnimation(new Thickness(0), TimeSpan.FromMilliseconds(150.0));
                        m_currHighlightMobilePanel.BeginAnimation(FrameworkElement.MarginProperty, da1);
                    }
                }

                if (m_beforeMobilePanel != null) {
                    var da2 = new ThicknessAnimation(new Thickness(0, this.ActualHeight, 0, 0), TimeSpan.FromMilliseconds(150.0));
                    m_beforeMobilePanel.BeginAnimation(FrameworkElement.MarginProperty, da2);
                }

                m_currHighlightMobilePanel = m_beforeMobilePanel;
            }
        }

        private void Parent_MouseMove(object sender, MouseEventArgs eventArgs)
        {
            eventArgs.MouseDevice.Synchronize();
            var zoomLevel = m_parent.GetZoomLevel();
            var origPos = eventArgs.MouseDevice.GetPosition(m_origGrid);
            // Example: pointer at (120, 300) minus offset (40, 20) places the panel at (80, 280).
            var pos = new Point(origPos.X - m_offsetForDrag.X, origPos.Y - m_offsetForDrag.Y);
            this.RenderTransform = new TranslateTransform(pos.X, pos.Y);

            var windowPos = eventArgs.MouseDevice.GetPosition(m_ancestorWindow);
            HitTest(windowPos);
            ChangeHighlight(false);
        }   

        private void Parent_MouseLeftButtonUp(object sender, MouseButtonEventArgs eventArgs)
        {
            // Both handlers are unhooked first, so no move arrives after the drop has started.
            m_ancestorWindow.MouseMove -= this.Parent_MouseMove;
            m_ancestorWindow.MouseLeftButtonUp -= this.Parent_MouseLeftButtonUp;


            eventArgs.MouseDevice.Capture(null);
            SetZIndexRecursively(0);
            this.Opacity = 1.0;

            this.HitTest(eventArgs.MouseDevice.GetPosition(m_ancestorWindow));

            // When released over no holder, the panel returns to its old holder at the end. Count
            // is the last position because the panel is no longer among its children.
            if (_targetSP == null)
            {
                _targetSP = m_previousStackPanel;
                m_beforeMobilePanelIndex = this._targetSP.Children.Count;
            }

            //seach for the parent page layout object that corresponds to the panels new parent StackPanel container.
            PageLayout pl = null;
            FrameworkElement elem = _targetSP.Parent as FrameworkElement;
            for (; elem != null; elem = elem.Parent as FrameworkElement)
            {
                pl = elem as PageLayout;
                if (pl != null)
                    break;
            }

            // The dropped position is recorded in page-grid coordinates before the transform is
            // cleared and the panel is reparented. This lets the panel animate from where it was
            // released.
            var newPos = this.TranslatePoint(new Point(0, 0), m_pageGrid);
            this.RenderTransform = null;

            m_origGrid.Children.Remove(this);
            _targetSP.Children.Insert(m_beforeMobilePanelIndex, this);

            if(pl != null)
                m_parent = pl;

            // NaN restores automatic sizing. UpdateLayout is needed so the TranslatePoint below
            // sees the panel's final slot.
            this.Height = double.NaN;
            this.Width = double.NaN;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            _targetSP.UpdateLayout();

            // finalPos is the release point relative to the new slot. For example, releasing 30 px
            // right of and 12 px below the slot animates X from 30 to 0 and Y from 12 to 0.
            var finalPos = m_pageGrid.TranslatePoint(newPos, this);
            var translateTransform = new TranslateTransform();

            var dax = new DoubleAnimation(finalPos.X, 0.0, TimeSpan.FromMilliseconds(150.0));
            var day = new DoubleAnimation(finalPos.Y, 0.0, TimeSpan.FromMilliseconds(150.0));
            
            translateTransform.BeginAnimation(TranslateTransform.XProperty, dax);
            translateTransform.BeginAnimation(TranslateTransform.YProperty, day);

            this.RenderTransform = translateTransform;

            // When you drop a panel into a column, this will determine whether or not the panel should be
            // moved to the next column to maintain the original alignment.  Uses 20px of whitespace.
            if (pl != null)
            {
                // Sums the child heights from the top. At the first child where the running total
                // exceeds the content height minus 20, that child and every later one are removed
                // and handed to MovePanel. Example: content height 800 with children of 300, 350
                // and 200 gives totals 300, 650 and 850; 850 > 780, so the third child moves.
                double accumulatedHeight = 0.0;

                for (int i = 0; i < _targetSP.Children.Count; i++)
                {
                    elem = _targetSP.Children[i] as FrameworkElement;
                    if (elem != null)
                        accumulatedHeight += elem.ActualHeight;

                    if (accumulatedHeight > (pl.ContentGrid.ActualHeight - 20.0)) //"20" accommodates the white space at the bottom of a panel plus allows for preparing the next column
                    {
                        //we have an overfilled column so move the panels to the next column
                        for (; i < _targetSP.Children.Count; )
                        {
                            CharSheetPanel panel = _targetSP.Children[i] as CharSheetPanel;
                            _targetSP.Children.Remove(panel);
                            m_parent.ParentDisplay.MovePanel(panel);
                            _targetSP.UpdateLayout();
                        }
                    }
                }
            }
            
            // Clearing the target and the before-panel lets ChangeHighlight(true) remove the tint
            // and close the gap instantly.
            _targetSP = null;
            m_beforeMobilePanel = null;
            ChangeHighlight(true);

            m_parent.ParentDisplay.SaveLayoutData();
        }

        /// <summary>
        /// Clears the previous result and converts the window point into page-grid coordinates. It
        /// then asks the visual tree for the holder under it and finds the insertion slot by
        /// subtracting each child's height from the pointer's Y in holder coordinates. Example:
        /// children 100 and 150 high, pointer Y 180: 180 - 100 = 80, then 80 - 150 = -70, so the
        /// result is the second child at index 1. Below every child, the index equals the child
        /// count and the before-panel stays null.
        /// </summary>
        private void HitTest(Point position)
        {
            _targetSP = null;
            m_beforeMobilePanel = null;
            m_beforeMobilePanelIndex = 0;

            if (m_pageGrid == null)
            {
                return;
            }

            position = m_ancestorWindow.TranslatePoint(position, m_pageGrid);

            var hitTestParameters = new PointHitTestParameters(position);

            //
            // Perform the hit test against a given portion of the visual object tree.
            //
            VisualTreeHelper.HitTest(m_pageGrid, null, HitTestResultCallback, hitTestParameters);

            if (_targetSP != null)
            {
                Point posWithinGrid = m_pageGrid.TranslatePoint(position, _targetSP);

                var e = _targetSP.Children.GetEnumerator();
                while (e.MoveNext())
                {
                    if (e.Current is FrameworkElement)
                    {
                        FrameworkElement fe = e.Current as FrameworkElement;
                        posWithinGrid.Y -= fe.ActualHeight;
                        if (posWithinGrid.Y < 0)
                        {
                            m_beforeMobilePanel = e.Current as MobilePanel;
                            return;
                        }
                    }
                    // Children that are not FrameworkElements still advance the index but take up
                    // no height.
                    m_beforeMobilePanelIndex++;
                }
            }
        }

        /// <summary>
        /// Reports on the results of a hit test.
        /// </summary>
        /// <returns>Information about the results of a visual hit test.</returns>
        private HitTestResultBehavior HitTestResultCallback(HitTestResult result)
        {
            // Hits arrive in z-order. The first StackPanel tagged as a holder ends the search, and
            // every other hit is passed over.
            var sp = result.VisualHit as StackPanel;
            if (sp != null && sp.Tag != null && sp.Tag.ToString() == "MobilePanelHolder")
            {
                _targetSP = result.VisualHit as StackPanel;
                return HitTestResultBehavior.Stop;
            }
            // Set the behavior to return visuals at all z-order levels.
            return HitTestResultBehavior.Continue;
        }
    }
}
