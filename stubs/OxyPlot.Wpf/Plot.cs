// Stands in for OxyPlot.Wpf's Plot control (OxyPlot.Wpf is not served here; the plot model, its layout and its
// hit testing come from the served OxyPlot.Core). It draws its PlotModel and opens SeriesContextMenu over
// the point that was right-clicked.
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using OxyPlot.Series;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Shows a <see cref="PlotModel"/>. A right click near a data point stores that point in
    /// <see cref="ContextMenuHitResult"/> and opens <see cref="SeriesContextMenu"/>.
    /// </summary>
    public class Plot : Control
    {
        /// <summary>
        /// How far, in device-independent pixels, a right click may lie from a point and still hit it.
        /// </summary>
        private const double HitTolerance = 10;

        private PlotModel model;

        public Plot()
        {
            SeriesContextMenu = new ContextMenu { PlacementTarget = this, Placement = PlacementMode.MousePoint };
            // A logical child, so the menu finds the styles and resources of the window it is in.
            AddLogicalChild(SeriesContextMenu);
        }

        /// <summary>
        /// The plot drawn, read again at each drawing.
        /// </summary>
        public PlotModel Model
        {
            get { return model; }
            set
            {
                model = value;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// The menu opened over a data point.
        /// </summary>
        public ContextMenu SeriesContextMenu { get; }

        /// <summary>
        /// The data point under the mouse when <see cref="SeriesContextMenu"/> last opened; its
        /// <c>HitResult.Item</c> is the point of the series (a <see cref="ScatterPoint"/> in a scatter series).
        /// </summary>
        public TrackerEventArgs ContextMenuHitResult { get; private set; }

        protected override IEnumerator LogicalChildren
        {
            get { return new object[] { SeriesContextMenu }.GetEnumerator(); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Filled everywhere, so a click anywhere on the plot reaches it.
            drawingContext.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(RenderSize));
            if (model == null || ActualWidth <= 0 || ActualHeight <= 0)
                return;
            IPlotModel plotModel = model;
            plotModel.Update(true);
            plotModel.Render(new WpfRenderContext(drawingContext, this), new OxyRect(0, 0, ActualWidth, ActualHeight));
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            TrackerHitResult hit = FindPoint(e.GetPosition(this));
            if (hit == null)
                return;
            ContextMenuHitResult = new TrackerEventArgs { HitResult = hit };
            SeriesContextMenu.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// The data point nearest to a position within <see cref="HitTolerance"/>, the topmost series first;
        /// null when none is that near. The model is laid out by the drawing.
        /// </summary>
        private TrackerHitResult FindPoint(Point position)
        {
            if (model == null)
                return null;
            ScreenPoint point = new ScreenPoint(position.X, position.Y);
            foreach (Series.Series series in model.Series.Reverse())
            {
                if (!series.IsVisible)
                    continue;
                TrackerHitResult hit = series.GetNearestPoint(point, false);
                if (hit != null && hit.Position.DistanceTo(point) <= HitTolerance)
                {
                    // A scatter series filled through Points gives no Item: the point at the index.
                    if (hit.Item == null && series is Series.ScatterSeries scatter)
                        hit.Item = scatter.Points[(int)hit.Index];
                    return hit;
                }
            }
            return null;
        }
    }
}
