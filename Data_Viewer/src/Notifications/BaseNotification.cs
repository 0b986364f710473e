/*
 * A toast control whose whole life runs through the IsOpen dependency property. The constructor
 * builds a dock panel with a close button docked right and starts collapsed, and subclasses add
 * their body through SetBody. Setting IsOpen to true shows the toast and starts an optional timer.
 * Setting it to false stops the timer and detaches the control from its parent, but only when that
 * parent is a Panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Notifications
{
    /// <summary>
    /// A toast of the main window's notifications panel. Setting IsOpen to true shows it; its close
    /// button or the end of its Duration (null: none) set IsOpen to false, which removes it from its
    /// panel.
    /// </summary>
    public class BaseNotification : UserControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            "IsOpen", typeof(bool), typeof(BaseNotification), new PropertyMetadata(false, IsOpenChanged));

        private readonly DockPanel _layout = new DockPanel();
        private DispatcherTimer _timer;

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public TimeSpan? Duration { get; set; }

        public BaseNotification()
        {
            // The control stays hidden until IsOpen turns true; IsOpen's metadata default is
            // false, so no change callback runs at construction.
            this.Visibility = Visibility.Collapsed;
            this.Margin = new Thickness(4);
            this.Padding = new Thickness(8);
            this.Background = Brushes.WhiteSmoke;
            this.BorderBrush = Brushes.Gray;
            this.BorderThickness = new Thickness(1);

            Button close = new Button { Content = "\u2715", Background = Brushes.Transparent, BorderThickness = new Thickness(0), VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(8, 0, 0, 0) };
            close.Click += (sender, e) => this.IsOpen = false;
            // The close button is added first and docked right, so the body added later by
            // SetBody, as the DockPanel's last child, fills the space that remains.
            DockPanel.SetDock(close, Dock.Right);
            _layout.Children.Add(close);
            this.Content = _layout;
        }

        /// <summary>
        /// Puts the body of the toast beside the close button.
        /// </summary>
        protected void SetBody(UIElement body)
        {
            _layout.Children.Add(body);
        }

        private static void IsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BaseNotification notification = (BaseNotification)d;

            if ((bool)e.NewValue)
            {
                notification.Visibility = Visibility.Visible;
                if (notification.Duration.HasValue)
                {
                    // Duration is read only when the toast opens, so it must be set before IsOpen
                    // is set to true; with 5 seconds, the tick sets IsOpen to false five seconds
                    // later, which runs the closing branch below.
                    notification._timer = new DispatcherTimer { Interval = notification.Duration.Value };
                    notification._timer.Tick += (sender, args) => notification.IsOpen = false;
                    notification._timer.Start();
                }
            }
            else
            {
                // When the close button closes the toast first, the timer is stopped here;
                // otherwise it would go on ticking at each interval after the toast is gone.
                if (notification._timer != null)
                    notification._timer.Stop();

                // Only a Panel parent is detached from; inside any other container the toast stays
                // in the tree.
                Panel panel = notification.Parent as Panel;
                if (panel != null)
                    panel.Children.Remove(notification);
            }
        }
    }
}
