/*
 * Shows one pane of a dock panel as a tab that toggles the pane between visible and collapsed when
 * pressed, and keeps IsActive in step with that pane. Setting Pane moves the tab's event
 * subscriptions from the old pane to the new one. Each change of the pane's Window property moves
 * the Closed subscription to the new window. When that window closes, an unfrozen tab removes
 * itself from its container, while a frozen one docks its pane, collapsed, back at the tab's own
 * position.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DockableWindows.Stashing
{
    /// <summary>
    /// Interaction logic for StashedPanel.xaml
    /// </summary>
    public partial class StashedPanel : UserControl
    {
        /// <summary>
        /// The pane's window whose Closed event is currently handled, kept so the handler can be
        /// detached from it when the pane reports a different Window.
        /// </summary>
        private Window _window;

        #region DependencyProperties

        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(StashedPanel), new PropertyMetadata(false));

        public static readonly DependencyProperty PaneProperty = DependencyProperty.Register("Pane", typeof(WindowPane), typeof(StashedPanel), new PropertyMetadata(null, PanePropertyChanged));

        public static readonly DependencyProperty ContainerProperty = DependencyProperty.Register("Container", typeof(StashedPanelsContainer), typeof(StashedPanel), new PropertyMetadata());

        public bool IsActive
        {
            get
            {
                return (bool)GetValue(IsActiveProperty);
            }

            set
            {
                SetValue(IsActiveProperty, value);
            }
        }

        public WindowPane Pane
        {
            get
            {
                return (WindowPane)GetValue(PaneProperty);
            }

            set
            {
                SetValue(PaneProperty, value);
            }
        }

        public StashedPanelsContainer Container
        {
            get
            {
                return (StashedPanelsContainer)GetValue(ContainerProperty);
            }

            set
            {
                SetValue(ContainerProperty, value);
            }
        }

        #endregion DependencyProperties

        /// <summary>
        /// True only when a container is set, the pane's DockPanelFreeze is non-null, and it is
        /// this container's dock panel. A pane frozen to some other dock panel makes this tab count
        /// as unfrozen.
        /// </summary>
        public bool IsFrozen
        {
            get
            {
                return Container != null && Pane.DockPanelFreeze != null && Pane.DockPanelFreeze == Container.DockPanel;
            }
        }

        public StashedPanel()
        {
            InitializeComponent();
        }

        public StashedPanel(WindowPane Pane, StashedPanelsContainer Container)
            : this()
        {
            this.Pane = Pane;
            this.Container = Container;
        }

        #region Protected Methods

        /// <summary>
        /// A frozen pane that has a window counts as active whatever its visibility; otherwise
        /// IsActive mirrors the pane's IsVisible.
        /// </summary>
        protected virtual void UpdateState()
        {
            if (IsFrozen && Pane.Window != null)
            {
                IsActive = true;
            }
            else
            {
                IsActive = Pane.IsVisible;
            }
        }

        #endregion Protected Methods

        #region Event Handlers

        private void Pressed(object sender, MouseButtonEventArgs e)
        {
            // Only Collapsed turns into Visible; anything else, Hidden included, becomes
            // Collapsed.
            Pane.Visibility = Pane.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
            // For a frozen pane with a window, the window is destroyed on every press, whichever
            // way the toggle went.
            if (IsFrozen && Pane.Window != null)
            {
                Pane.DestroyWindow();
            }
            // The grids are refreshed last, so they see both the new visibility and any destroyed
            // window.
            Container.DockPanel.UpdateAllGrids();
        }

        private static void PanePropertyChanged(DependencyObject Sender, DependencyPropertyChangedEventArgs Args)
        {
            StashedPanel Self = (StashedPanel)Sender;
            WindowPane OldPane = Args.OldValue as WindowPane;
            WindowPane NewPane = Args.NewValue as WindowPane;
            if (OldPane != null)
            {
                // Detaching from the old pane stops it from updating this tab once the tab is
                // handed a replacement pane.
                OldPane.PropertyChanged -= Self.PanePropertyChanged;
                OldPane.IsVisibleChanged -= Self.PaneVisibilityChanged;
            }
            if (NewPane != null)
            {
                NewPane.PropertyChanged += Self.PanePropertyChanged;
                NewPane.IsVisibleChanged += Self.PaneVisibilityChanged;
            }
            // This also runs on the first assignment, so IsActive reflects the pane as soon as it
            // is set.
            Self.UpdateState();
        }

        private void PaneVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateState();
        }

        private void PaneWindowClosed(object sender, EventArgs e)
        {
            if (!IsFrozen)
            {
                Container.ItemsContainer.Children.Remove(this);
            }
            else 
            {
                // While the pane is attaching nothing happens; otherwise the pane is collapsed and
                // docked at this tab's index, so it returns to where its tab sits.
                if (!Pane.IsAttaching)
                {
                    int Index = Container.ItemsContainer.Children.IndexOf(this);
                    Pane.Visibility = Visibility.Collapsed;
                    Container.DockPanel.DockWindowPane(Index, Pane);
                    Container.DockPanel.UpdateAllGrids();
                }
            }
        }

        private void PanePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of Window matters here; other property names are ignored.
            if (e.PropertyName.Equals("Window"))
            {
                if (_window != null)
                {
                    _window.Closed -= PaneWindowClosed;
                }
                _window = Pane.Window;
                if (_window != null)
                {
                    _window.Closed += PaneWindowClosed;
                }
                UpdateState();
            }
        }

        #endregion Event Handlers
    }
}
