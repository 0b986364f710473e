/*
 * A window that follows another window. The constructor copies the main window's rendered size and
 * position, then subscribes to the main window's size, location, state and closing events. Each
 * handler copies the matching value, and the overlay closes when the main window starts closing.
 * The Canvas property gives access to the canvas element declared in XAML.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CommonWPF.Views.Windows
{
    /// <summary>
    /// Interaction logic for OverlayWindow.xaml
    /// </summary>
    public partial class OverlayWindow : Window
    {
        public Canvas Canvas { get { return this.canvas; } }

        private Window _mainWindow;

        public OverlayWindow(Window MainWindow)
        {
            InitializeComponent();

            this._mainWindow = MainWindow;
            
            // The size and position are synced once here. After that, the event handlers keep them
            // in step.
            UpdateSize();
            UpdateLocation();

            this._mainWindow.SizeChanged += mainWindow_SizeChanged;
            this._mainWindow.LocationChanged += mainWindow_LocationChanged;
            this._mainWindow.Closing += _mainWindow_Closing;
            this._mainWindow.StateChanged += _mainWindow_StateChanged;
        }

        private void _mainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Close();
        }

        private void mainWindow_LocationChanged(object sender, EventArgs e)
        {
            UpdateLocation();
        }

        private void mainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSize();
        }

        private void _mainWindow_StateChanged(object sender, EventArgs e)
        {
            // On a state change, the position is reset to 0,0 and the size is copied again before
            // the main window's WindowState is applied.
            this.Top = 0;
            this.Left = 0;

            this.UpdateSize();

            this.WindowState = _mainWindow.WindowState;
        }

        private void UpdateSize()
        {
            // ActualWidth and ActualHeight give the rendered size, not the requested Width and
            // Height.
            this.Width = _mainWindow.ActualWidth;
            this.Height = _mainWindow.ActualHeight;
        }

        private void UpdateLocation()
        {
            Top = _mainWindow.Top;
            Left = _mainWindow.Left;
        }
    }
}
