namespace XAMLUtilities.Controls
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for ScalingTextBlock.xaml
	/// </summary>
	public partial class ScalingTextBlock : UserControl
	{
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register
			("Text", typeof(string), typeof(ScalingTextBlock));

		public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register
			("TextTrimming", typeof(TextTrimming), typeof(ScalingTextBlock));

		public static readonly DependencyProperty MinScaleProperty = DependencyProperty.Register
			("MinScale", typeof(float), typeof(ScalingTextBlock));

		public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register
			("TextAlignment", typeof(TextAlignment), typeof(ScalingTextBlock));

		private bool _loaded = false;
		private const int WIDTH_INCREMENT = 10;

		public string Text
		{
			get { return (string) GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public TextBlock TextBlock
		{
			get { return this.textBlock; }
		}

		public TextTrimming TextTrimming
		{
			get { return (TextTrimming) GetValue(TextTrimmingProperty); }
			set { SetValue(TextTrimmingProperty, value); }
		}

		public float MinScale
		{
			get { return (float) GetValue(MinScaleProperty); }
			set { SetValue(MinScaleProperty, value); }
		}

		public TextAlignment TextAlignment
		{
			get { return (TextAlignment) GetValue(TextAlignmentProperty); }
			set { SetValue(TextAlignmentProperty, value); }
		}

		/// <summary>
		/// Loaded can fire before the control has a size, so the handler returns early. The inner
		/// TextBlock's SizeChanged also runs ScalingTextBlockLoaded, so setup retries once a size
		/// appears.
		/// </summary>
		public ScalingTextBlock()
		{
			this.InitializeComponent();
			Loaded += this.ScalingTextBlockLoaded;
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			this.CalculateSize();
		}

		/// <summary>
		/// Catches changes to the Text property and adjusts size if already loaded.
		/// </summary>
		/// <param name="e">The event.</param>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			// Before loading, Text changes are not copied to the inner TextBlock.
			// ScalingTextBlockLoaded copies the current Text once.
			if (!this._loaded || e.Property != ScalingTextBlock.TextProperty)
			{
				return;
			}
			if (this.Text != null)
			{
				this.textBlock.Text = this.Text;
				this.CalculateSize();
			}
		}

		/// <summary>
		/// Widens the text block until its aspect ratio reaches the container's, down to the
		/// minimum scale, and sizes the alignment grid to the container's aspect ratio.
		/// </summary>
		public void CalculateSize()
		{
			// This is the container size less padding.
			var containerWidth = this.ActualWidth - (this.Padding.Left + this.Padding.Right);
			var containerHeight = this.ActualHeight - (this.Padding.Top + this.Padding.Bottom);
			if (containerHeight <= 0)
			{
				return;
			}

			// First, toggle TextTrimming to None.
			this.textBlock.TextTrimming = TextTrimming.None;
			// Then, set the width to the container size less Padding. The alignmentGrid will scale
			// the text with its width.
			this.textBlock.Width = containerWidth;
			// The Viewbox scales the grid, so the grid must track the text width.
			this.alignmentGrid.Width = this.textBlock.Width;
			this.textBlock.UpdateLayout();

			var aspectRatio = containerWidth / containerHeight;

			// If the TextBlock is still too large, we'll need to rescale.
			if (this.textBlock.ActualHeight > containerHeight)
			{
				// Update the layout so we can check if we need to rescale below.
				this.textBlock.UpdateLayout();
				double textAspect;
				do
				{
					// Limit: width may grow to containerWidth / MinScale, e.g. 200 / 0.5 = 400, so
					// the Viewbox scale stays at or above 0.5. With MinScale at its default 0 the
					// limit is infinite.
					if (this.textBlock.Width + WIDTH_INCREMENT > (containerWidth / this.MinScale))
					{
						// We want to restore Trimming before stopping.
						this.textBlock.TextTrimming = this.TextTrimming;
						break;
					}
					// A wider block wraps into fewer lines, raising its aspect ratio until the
					// Viewbox can fit it.
					this.textBlock.Width += WIDTH_INCREMENT;
					this.alignmentGrid.Width = this.textBlock.Width;
					// Then, update the layout and recheck. The loop exits once the text's aspect
					// ratio reaches the container's.
					this.textBlock.UpdateLayout();
					textAspect = this.textBlock.ActualWidth / this.textBlock.ActualHeight;
				} while (textAspect < aspectRatio);
			}
			// We now adjust the alignment grid height so it maintains the right container aspect ratio.
			this.alignmentGrid.Height = this.alignmentGrid.Width / aspectRatio;
		}

		private void ScalingTextBlockLoaded(object sender, RoutedEventArgs e)
		{
			// We only want to load once.
			if (this.ActualWidth == 0 || this.ActualHeight == 0 || this._loaded)
			{
				return;
			}
			// At this point, we can calculate the pixel width of the container.
			this.textBlock.Width = this.ActualWidth - (this.Padding.Left + this.Padding.Right);
			if (this.Text != null)
			{
				this.textBlock.Text = this.Text;
			}
			// Establish vertical size now that we know the width.
			this.CalculateSize();

			this._loaded = true;
		}
	}
}
