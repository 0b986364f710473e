using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DockableWindows
{
    /// <summary>
    /// Five drop indicators that WindowManager shows over a dock panel while a pane is dragged.
    /// </summary>
    public partial class WindowDockIndicatorOverlay : UserControl
    {
        public enum DockLocation { Top, Bottom, Left, Right, Center }

        public WindowDockIndicatorOverlay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The visible indicator under the cursor, or null. DragMove keeps mouse input from this
        /// overlay, so the cursor is tested against each indicator's screen bounds on every read;
        /// nothing is visible while the overlay is hidden.
        /// </summary>
        public DockIndicator DockIndicatorOver
        {
            get
            {
                Point mouse = NativeMethods.GetMousePosition();
                return new[] { TopIndicator, BottomIndicator, LeftIndicator, RightIndicator, CenterIndicator }
                    .FirstOrDefault(i => i.IsVisible && PresentationSource.FromVisual(i) != null
                        && new Rect(i.PointToScreen(new Point(0, 0)), i.PointToScreen(new Point(i.ActualWidth, i.ActualHeight))).Contains(mouse));
            }
        }

        /// <summary>
        /// Left and Right indicators.
        /// </summary>
        public Visibility HorizontalDocksVisibility
        {
            get { return LeftIndicator.Visibility; }
            set { LeftIndicator.Visibility = RightIndicator.Visibility = value; }
        }

        /// <summary>
        /// Top and Bottom indicators.
        /// </summary>
        public Visibility VerticalDocksVisibility
        {
            get { return TopIndicator.Visibility; }
            set { TopIndicator.Visibility = BottomIndicator.Visibility = value; }
        }

        public Visibility CenterDockVisibility
        {
            get { return CenterIndicator.Visibility; }
            set { CenterIndicator.Visibility = value; }
        }
    }

    /// <summary>
    /// One drop indicator of a WindowDockIndicatorOverlay.
    /// </summary>
    public class DockIndicator : Border
    {
        public WindowDockIndicatorOverlay.DockLocation DockLocation { get; set; }
    }
}
