using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace DockableWindows
{
    public class FloatingWindow : Window
    {
        private Point _anchorPoint;

        // Used to hold the window handle.
        private IntPtr _windowHandle;

        /// <summary>
        /// TitleBar DependencyProperty.
        /// A property for the title bar (the given UI element which would be used to drag the window).
        /// </summary>
        public static readonly DependencyProperty TitleBarProperty =
            DependencyProperty.Register("TitleBar", typeof(FrameworkElement), typeof(FloatingWindow), new PropertyMetadata(null, TitleBarPropertyChanged));

        /// <summary>
        /// CanResize Dependency Property.
        /// </summary>
        public static readonly DependencyProperty CanResizeProperty =
            DependencyProperty.Register("CanResize", typeof(bool), typeof(FloatingWindow), new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets an indication whether the window could be resized or not.
        /// </summary>
        public bool CanResize
        {
            get { return (bool)GetValue(CanResizeProperty); }
            set { SetValue(CanResizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the title bar (the UI element that will serve as the element for draging the window).
        /// Must be connected to a window through the 'TitleBar' property.
        /// </summary>
        public FrameworkElement TitleBar
        {
            get { return (FrameworkElement)GetValue(TitleBarProperty); }
            set { SetValue(TitleBarProperty, value); }
        }

        /// <summary>
        /// Moving the drag handlers from the old element to the new one means replacing TitleBar
        /// never leaves the window dragged by two elements.
        /// </summary>
        private static void TitleBarPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var window = (FloatingWindow)d;
            if (args.OldValue != null)
            {
                var titleBar = (FrameworkElement)args.OldValue;
                titleBar.MouseMove -= window.TitleBar_MouseMove;
                titleBar.MouseDown -= window.TitleBar_MouseDown;
            }
            if (args.NewValue != null)
            {
                var newTitleBar = (FrameworkElement)args.NewValue;
                newTitleBar.MouseMove += window.TitleBar_MouseMove;
                newTitleBar.MouseDown += window.TitleBar_MouseDown;
            }
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _anchorPoint = e.GetPosition(this);
        }

        /// <summary>
        /// Drag only starts while the left button is held; DragMove accepts only a left-button
        /// drag.
        /// </summary>
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            Drag();
        }

        public FloatingWindow()
        {
            Loaded += FloatingWindow_Loaded;
        }

        /// <summary>
        /// The handle and the hook exist only once the window is loaded, so the frame is removed
        /// here rather than in the constructor.
        /// </summary>
        private void FloatingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Attach to the window procedure.
            _windowHandle = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(_windowHandle).AddHook(NativeMethods.WindowProc);

            // The built-in frame and resize border are turned off; resizing is left to the Resizer
            // handles.
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.None;
        }

        private void Drag()
        {
            // A maximized window is restored before DragMove, so dragging from a maximized state
            // moves a normal-size window.
            if (WindowState == WindowState.Maximized)
                WindowState = WindowState.Normal;

            DragMove();
        }
    }
}
