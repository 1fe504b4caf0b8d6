/*
 * Fits text into the control's padded area by widening an inner text block in 10-unit steps until
 * its wrapped shape reaches the area's aspect ratio, then sizes an alignment grid to that width
 * and ratio. The fit reruns on every render size change and, once the control has loaded, on each
 * Text change; the Loaded handler copies Text in first and sets the flag that enables the second
 * case.
 */
using System.Windows;
using System.Windows.Controls;

namespace DataBinding
{
    public partial class ScalingTextBlock : UserControl
    {
        /// <summary>
        /// Set at the end of the Loaded handler; until then, Text changes are not copied to the
        /// inner text block.
        /// </summary>
        private bool _loaded;
        private const int WIDTH_INCREMENT = 10;
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ScalingTextBlock));
        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(ScalingTextBlock));
        /// <summary>
        /// When unset, MinScale is 0, so the width cap adjustedWidth / MinScale is infinite and
        /// only the aspect ratio ends the widening loop.
        /// </summary>
        public static readonly DependencyProperty MinScaleProperty = DependencyProperty.Register("MinScale", typeof(float), typeof(ScalingTextBlock));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(ScalingTextBlock));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }

        public float MinScale
        {
            get { return (float)GetValue(MinScaleProperty); }
            set { SetValue(MinScaleProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public ScalingTextBlock()
        {
            InitializeComponent();
            Loaded += ScalingTextBlockLoaded;
        }

        /// <summary>
        /// Any render size change reruns the fit, so resizing the control rescales the text.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            CalculateSize();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (_loaded)
            {
                if (e.Property == TextProperty)
                {
                    textBlock.Text = Text;
                    CalculateSize();
                }
            }
        }

        /// <summary>
        /// Widens the text block until its width-to-height ratio is at least the area's ratio, or
        /// it hits the MinScale cap and trimming is switched on, then gives the grid the area's
        /// ratio.
        /// </summary>
        private void CalculateSize()
        {
            // Calculate our working area
            var adjustedWidth = ActualWidth - (Padding.Left + Padding.Right);
            var adjustedHeight = ActualHeight - (Padding.Top + Padding.Bottom);
            // calculate size with no trimming
            textBlock.TextTrimming = TextTrimming.None;
            textBlock.Width = adjustedWidth;
            alignmentGrid.Width = textBlock.Width;
            // UpdateLayout forces a measure so that ActualHeight reflects the wrapped height at
            // this width.
            textBlock.UpdateLayout();
            // bring it down to our default aspect
            var aspectRatio = (adjustedWidth / adjustedHeight);
            // if the text is higher than our grid, battle against making it smaller
            if (adjustedHeight > 0 && textBlock.ActualHeight > adjustedHeight)
            {
                textBlock.UpdateLayout();
                // Add a bit of width to it, repeating with min scale as a fail safe
                double newActualRatio;
                // For a 200x50 area the ratio is 4; text that wraps to 200x100 is widened to 210,
                // 220 and so on until width over height reaches 4, or trimming starts once the
                // width would pass 200 / MinScale, which is 400 for a MinScale of 0.5.
                do
                {
                    // Allow trimming once min scale is reached
                    if (textBlock.Width + WIDTH_INCREMENT > adjustedWidth / MinScale)
                    {
                        textBlock.TextTrimming = TextTrimming;
                        break;
                    }
                    //Calculate
                    textBlock.Width += WIDTH_INCREMENT;
                    alignmentGrid.Width = textBlock.Width;
                    textBlock.UpdateLayout();
                    newActualRatio = textBlock.ActualWidth / textBlock.ActualHeight;
                    // Keep going until we reach our ratio
                } while (newActualRatio < aspectRatio);
            }
            // The grid keeps the area's ratio at the widened width; a width of 300 and a ratio of
            // 4 give a height of 75.
            alignmentGrid.Height = alignmentGrid.Width / aspectRatio;
        }

        /// <summary>
        /// Copies Text and fits once, then marks the control as loaded so that later Text changes
        /// refit.
        /// </summary>
        private void ScalingTextBlockLoaded(object sender, RoutedEventArgs e)
        {
            textBlock.Width = ActualWidth - (Padding.Left + Padding.Right);
            textBlock.Text = Text;
            CalculateSize();
            _loaded = true;
        }

    }
}
