// Part of the OxyPlot.Wpf stand-in: draws what OxyPlot.Core renders onto a WPF DrawingContext.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// The drawing primitives OxyPlot.Core asks for, on one WPF drawing context. Ellipses and rectangles
    /// come through <see cref="DrawPolygon"/> (the base class builds them).
    /// </summary>
    internal sealed class WpfRenderContext : RenderContextBase
    {
        /// <summary>
        /// Turns each drawing call from OxyPlot.Core into calls on one WPF DrawingContext, building
        /// a new brush, pen and geometry for every call; PushClip and PopClip must come in pairs,
        /// and ClipCount is the number of clips still pushed.
        /// </summary>
        private const string DefaultFont = "Segoe UI";

        private readonly DrawingContext drawingContext;
        private readonly double pixelsPerDip;
        private int clipCount;

        public WpfRenderContext(DrawingContext drawingContext, Visual visual)
        {
            this.drawingContext = drawingContext;
            pixelsPerDip = VisualTreeHelper.GetDpi(visual).PixelsPerDip;
            RendersToScreen = true;
        }

        public override int ClipCount
        {
            get { return clipCount; }
        }

        /// <summary>
        /// In this stub the edgeRenderingMode argument is ignored here and in DrawPolygon, so edges
        /// are drawn with the context's default antialiasing, unlike OxyPlot.Wpf, which turns it
        /// off for aliased modes.
        /// </summary>
        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            if (points.Count < 2 || !stroke.IsVisible() || thickness <= 0)
                return;
            drawingContext.DrawGeometry(null, CreatePen(stroke, thickness, dashArray, lineJoin), CreateGeometry(points, false));
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            Brush brush = fill.IsVisible() ? CreateBrush(fill) : null;
            Pen pen = stroke.IsVisible() && thickness > 0 ? CreatePen(stroke, thickness, dashArray, lineJoin) : null;
            if (points.Count < 2 || (brush == null && pen == null))
                return;
            drawingContext.DrawGeometry(brush, pen, CreateGeometry(points, true));
        }

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotation, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            if (string.IsNullOrEmpty(text) || !fill.IsVisible())
                return;
            FormattedText formatted = Format(text, fontFamily, fontSize, fontWeight, CreateBrush(fill));
            if (maxSize.HasValue)
            {
                formatted.MaxTextWidth = System.Math.Max(1, maxSize.Value.Width);
                formatted.MaxTextHeight = System.Math.Max(1, maxSize.Value.Height);
                formatted.Trimming = TextTrimming.CharacterEllipsis;
            }
            double dx = halign == HorizontalAlignment.Center ? -formatted.Width / 2 : halign == HorizontalAlignment.Right ? -formatted.Width : 0;
            double dy = valign == VerticalAlignment.Middle ? -formatted.Height / 2 : valign == VerticalAlignment.Bottom ? -formatted.Height : 0;
            drawingContext.PushTransform(new TranslateTransform(p.X, p.Y));
            drawingContext.PushTransform(new RotateTransform(rotation));
            drawingContext.DrawText(formatted, new Point(dx, dy));
            drawingContext.Pop();
            drawingContext.Pop();
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text))
                return OxySize.Empty;
            FormattedText formatted = Format(text, fontFamily, fontSize, fontWeight, Brushes.Black);
            return new OxySize(formatted.WidthIncludingTrailingWhitespace, formatted.Height);
        }

        /// <summary>
        /// Draws the whole image into the destination rectangle (the plots here draw whole images).
        /// </summary>
        public override void DrawImage(OxyImage source, double srcX, double srcY, double srcWidth, double srcHeight, double destX, double destY, double destWidth, double destHeight, double opacity, bool interpolate)
        {
            // In this stub interpolate is ignored, so images scale with the context's default
            // mode, unlike OxyPlot.Wpf, which uses nearest-neighbour scaling when it is false.
            if (destWidth <= 0 || destHeight <= 0)
                return;
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = new MemoryStream(source.GetData());
            bitmap.EndInit();
            drawingContext.PushOpacity(opacity);
            drawingContext.DrawImage(bitmap, new Rect(destX, destY, destWidth, destHeight));
            drawingContext.Pop();
        }

        public override void PushClip(OxyRect clippingRectangle)
        {
            drawingContext.PushClip(new RectangleGeometry(new Rect(clippingRectangle.Left, clippingRectangle.Top, clippingRectangle.Width, clippingRectangle.Height)));
            clipCount++;
        }

        public override void PopClip()
        {
            drawingContext.Pop();
            clipCount--;
        }

        private FormattedText Format(string text, string fontFamily, double fontSize, double fontWeight, Brush brush)
        {
            Typeface typeface = new Typeface(new FontFamily(fontFamily ?? DefaultFont), FontStyles.Normal, fontWeight >= 700 ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal, FontStretches.Normal);
            return new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, fontSize, brush, pixelsPerDip);
        }

        private static Brush CreateBrush(OxyColor color)
        {
            return new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        private static Pen CreatePen(OxyColor color, double thickness, double[] dashArray, LineJoin lineJoin)
        {
            Pen pen = new Pen(CreateBrush(color), thickness);
            pen.LineJoin = lineJoin == LineJoin.Round ? PenLineJoin.Round : lineJoin == LineJoin.Bevel ? PenLineJoin.Bevel : PenLineJoin.Miter;
            if (dashArray != null)
                pen.DashStyle = new DashStyle(dashArray, 0);
            return pen;
        }

        private static StreamGeometry CreateGeometry(IList<ScreenPoint> points, bool closed)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(new Point(points[0].X, points[0].Y), closed, closed);
                context.PolyLineTo(points.Skip(1).Select(p => new Point(p.X, p.Y)).ToList(), true, false);
            }
            return geometry;
        }
    }
}
