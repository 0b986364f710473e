/*
 * Draws a small filled orange triangle in the top-right corner of the adorned element as a comment
 * marker.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DatasetGrid {
    public class CommentAdorner : Adorner {
        public CommentAdorner(UIElement adornedElement) : base(adornedElement) { }

        protected override void OnRender(DrawingContext drawingContext) {
            base.OnRender(drawingContext);
            Rect adornedElementRect = new Rect(AdornedElement.RenderSize);
            double right = adornedElementRect.Right;
            // The triangle starts 10 units left of the right edge on the top, runs down to 10
            // units below the top-right corner and closes back. For a width of 80 the points are
            // (70,0), (80,10) and (80,0).
            double x = right - 10;
            double top = adornedElementRect.Top;
            int size = 10;

            var start = new LineSegment(new Point(x, top), true);
            var diagonal = new LineSegment(new Point(right, size), true);
            var rightEdge = new LineSegment(new Point(right, top), true);
            var segments = new LineSegment[] { start, diagonal, rightEdge };
            PathFigure figure = new PathFigure(new Point(x, top), segments, true);
            PathGeometry geometry = new PathGeometry(new PathFigure[] { figure });

            // With a null pen the triangle is filled and has no outline.
            drawingContext.DrawGeometry(Brushes.Orange, null, geometry);
        }
    }
}
