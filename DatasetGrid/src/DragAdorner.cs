using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DatasetGrid
{
    /// <summary>
    /// Draws a dragged column header as a ghost at a point given in the adorned header's
    /// coordinates; the ghost is drawn at the ghost element's opacity and takes no mouse input.
    /// </summary>
    public class DragAdorner : Adorner
    {
        private readonly Brush _ghost;
        private Point _position;

        public DragAdorner(UIElement adornedElement, UIElement ghost) : base(adornedElement)
        {
            _ghost = new VisualBrush(adornedElement) { Opacity = ghost.Opacity };
            IsHitTestVisible = false;
        }

        /// <summary>
        /// Moves the ghost's top-left corner to the point.
        /// </summary>
        public void UpdatePosition(Point position)
        {
            _position = position;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(_ghost, null, new Rect(_position, AdornedElement.RenderSize));
        }
    }
}
