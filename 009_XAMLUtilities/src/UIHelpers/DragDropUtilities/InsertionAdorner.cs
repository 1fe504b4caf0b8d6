using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace XAMLUtilities.UIHelpers.DragDropUtilities
{
    /// <summary>
    /// Draws the insertion line on the near or far edge of the item container the drop would land
    /// beside. IsSeparatorVertical carries the list's orientation as DragAndDrop passes it: for a
    /// vertical list the line runs across the container's top or bottom edge.
    /// </summary>
    public class InsertionAdorner : Adorner
    {
        private static readonly Pen pen = new Pen(Brushes.Gray, 2);
        private readonly AdornerLayer adornerLayer;

        public InsertionAdorner(bool isSeparatorVertical, bool isInFirstHalf, UIElement adornedElement, AdornerLayer adornerLayer)
            : base(adornedElement)
        {
            IsSeparatorVertical = isSeparatorVertical;
            IsInFirstHalf = isInFirstHalf;
            this.adornerLayer = adornerLayer;
            IsHitTestVisible = false;
            adornerLayer.Add(this);
        }

        public bool IsSeparatorVertical { get; private set; }

        public bool IsInFirstHalf { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = AdornedElement.RenderSize;
            if (IsSeparatorVertical)
            {
                double y = IsInFirstHalf ? 0 : size.Height;
                drawingContext.DrawLine(pen, new Point(0, y), new Point(size.Width, y));
            }
            else
            {
                double x = IsInFirstHalf ? 0 : size.Width;
                drawingContext.DrawLine(pen, new Point(x, 0), new Point(x, size.Height));
            }
        }

        public void Detach()
        {
            adornerLayer.Remove(this);
        }
    }
}
