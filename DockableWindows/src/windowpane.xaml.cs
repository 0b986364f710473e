/*
 * A pane that hosts content inside a dock panel and can be torn off by dragging its title bar into
 * a floating borderless window. TitleBar_MouseDown records an anchor. A move past the system drag
 * threshold removes the pane's DataContext item from the enclosing WindowDockPanel, wraps the pane
 * in a new Window at the same screen spot and starts DragMove. While dragging, location changes
 * tell the WindowManager which application window, topmost first, lies under the mouse, and on
 * release that window receives a drop. Close and DestroyWindow tear the floating window down or
 * hide or remove the docked pane, and command properties let a host react to drag start, stop,
 * moves and closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace DockableWindows
{
	/// <summary>
	/// Interaction logic for WindowPane.xaml
	/// </summary>
	public partial class WindowPane : UserControl, INotifyPropertyChanged
	{
		Window _window;
		/// <summary>
		/// The other application window the mouse was over at the last drag update or drop. It is
		/// kept so that a leave can be sent for it before an over is sent for a new one.
		/// </summary>
		Window _windowOver;
		/// <summary>
		/// Handle of the floating window, hooked with NativeMethods.WindowProc in Dettach.
		/// </summary>
		IntPtr _windowHandle;
		/// <summary>
		/// True only from just before DragMove until OnDraggingStop. It blocks a second drag, makes
		/// CanResize false, and tells LocationChanged to hit-test.
		/// </summary>
		bool _dragging;
		/// <summary>
		/// Press position in pane coordinates. Null means no press is pending, so mouse moves do
		/// nothing; OnDraggingStop clears it.
		/// </summary>
		Point? _anchorPoint;

		public event Action<object> Closing;

		public Window Window
		{ get { return _window; } private set { _window = value; OnPropertyChanged("Window"); } }

		/// <summary>
		/// Computed rather than stored, so every change to its inputs (drag start and stop, window
		/// state, window destroyed) raises PropertyChanged for it by hand.
		/// </summary>
		public bool CanResize
		{
			get
			{
				return _window != null && !_dragging && _window.WindowState == WindowState.Normal;
			}
		}

		public object WindowContent
		{
			get { return GetValue(WindowContentProperty); }
			set
			{
				SetValue(WindowContentProperty, value);
			}
		}

		public static readonly DependencyProperty WindowContentProperty = DependencyProperty.Register("WindowContent", typeof(object), typeof(WindowPane), new PropertyMetadata(null));
		public static readonly DependencyProperty TitleContentProperty = DependencyProperty.Register("TitleContent", typeof(FrameworkElement), typeof(WindowPane), new PropertyMetadata(null, TitleContentChanged));
		public static readonly DependencyProperty DockPanelFreezeProperty = DependencyProperty.Register("DockPanelFreeze", typeof(WindowDockPanel), typeof(WindowPane), new PropertyMetadata(null, DockPanelFreezePropertyChanged));
		public static readonly DependencyProperty StayOnTopProperty = DependencyProperty.Register("StayOnTop", typeof(bool), typeof(WindowPane), new PropertyMetadata(StayOnTopPropertyChanged));
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(WindowPane), new PropertyMetadata(string.Empty));
		public static readonly DependencyProperty WindowManagerProperty = DependencyProperty.Register("WindowManager", typeof(WindowManager), typeof(WindowPane), new PropertyMetadata(WindowManager.Default));
		public static readonly DependencyProperty ShowTitleBarProperty = DependencyProperty.Register("ShowTitleBar", typeof(bool), typeof(WindowPane), new PropertyMetadata(true));
		public static readonly DependencyProperty OnCloseCommandProperty = DependencyProperty.Register("OnCloseCommand", typeof(ICommand), typeof(WindowPane), new PropertyMetadata(null));
		public static readonly DependencyProperty OnDragStartCommandProperty = DependencyProperty.Register("OnDragStartCommand", typeof(ICommand), typeof(WindowPane), new PropertyMetadata(null));
		public static readonly DependencyProperty OnDragStopCommandProperty = DependencyProperty.Register("OnDragStopCommand", typeof(ICommand), typeof(WindowPane), new PropertyMetadata(null));
		public static readonly DependencyProperty LocationChangedCommandProperty = DependencyProperty.Register("LocationChangedCommand", typeof(ICommand), typeof(WindowPane), new PropertyMetadata(null));

		public FrameworkElement TitleContent
		{
			get { return (FrameworkElement)GetValue(TitleContentProperty); }
			set { SetValue(TitleContentProperty, value); TitleContent.DataContext = this; }
		}

		public WindowDockPanel DockPanelFreeze
		{
			get { return (WindowDockPanel)GetValue(DockPanelFreezeProperty); }
			set { SetValue(DockPanelFreezeProperty, value); }
		}

		public bool StayOnTop
		{
			get { return (bool)GetValue(StayOnTopProperty); }
			set { SetValue(StayOnTopProperty, value); }
		}

		/// <summary>
		/// The TitleContent setter also does this. Setting the DataContext to the pane lets
		/// bindings inside the title content resolve against WindowPane's properties.
		/// </summary>
		static void TitleContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
		{
			WindowPane wp = (WindowPane)d;
			if (args.NewValue != null)
				((FrameworkElement)args.NewValue).DataContext = wp;
		}

		/// <summary>
		/// Forwards the dependency-property change through INotifyPropertyChanged, so listeners on
		/// PropertyChanged also see it.
		/// </summary>
		static void DockPanelFreezePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
		{
			WindowPane wp = (WindowPane)d;
			if (wp.PropertyChanged != null)
				wp.PropertyChanged(wp, new PropertyChangedEventArgs("DockPanelFreeze"));
		}

		public bool IsAttaching { get; set; }
		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public WindowManager WindowManager
		{
			get { return (WindowManager)GetValue(WindowManagerProperty); }
			set { SetValue(WindowManagerProperty, value); }
		}

		public bool ShowTitleBar
		{
			get { return (bool)GetValue(ShowTitleBarProperty); }
			set { SetValue(ShowTitleBarProperty, value); }
		}

		/// <summary>
		/// Command to invoke when this dock panel window is to be removed
		/// </summary>
		public ICommand OnCloseCommand
		{
			get { return (ICommand)GetValue(OnCloseCommandProperty); }
			set { SetValue(OnCloseCommandProperty, value); }
		}

		/// <summary>
		/// Command to invoke when start dragging this dock panel window
		/// </summary>
		public ICommand OnDragStartCommand
		{
			get { return (ICommand)GetValue(OnDragStartCommandProperty); }
			set { SetValue(OnDragStartCommandProperty, value); }
		}

		/// <summary>
		/// Command to invoke when stop dragging this dock panel window
		/// </summary>
		public ICommand OnDragStopCommand
		{
			get { return (ICommand)GetValue(OnDragStopCommandProperty); }
			set { SetValue(OnDragStopCommandProperty, value); }
		}

		/// <summary>
		/// Command to invoke when this dock panel window position changes
		/// </summary>
		public ICommand LocationChangedCommand
		{
			get { return (ICommand)GetValue(LocationChangedCommandProperty); }
			set { SetValue(LocationChangedCommandProperty, value); }
		}

		public WindowPane()
		{
			InitializeComponent();
			Focusable = true;
			MouseLeftButtonDown += WindowPane_PreviewMouseLeftButtonDown;
			// _window is still null here, so CanResize is false.
			OnPropertyChanged("CanResize");
		}

		/// <summary>
		/// Focus is taken on a left press only when a title bar is shown; the constructor sets
		/// Focusable to true so that Focus can succeed.
		/// </summary>
		private void WindowPane_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (ShowTitleBar)
				Focus();
		}

		/// <summary>
		/// The order matters. The screen position is read while the pane is still laid out in the
		/// dock panel. The item is removed before the pane becomes the new window's Content, and
		/// the size copies the docked ActualWidth and ActualHeight. With no window style and no
		/// resize mode, the pane's own title bar is what the user drags. The handle exists only
		/// after Show, so the hook comes after it. The method returns silently when no
		/// WindowDockPanel ancestor exists.
		/// </summary>
		void Dettach()
		{
			WindowDockPanel dockPanel = FindParent<WindowDockPanel>(this);
			if (dockPanel == null)
				return;

			Point p = PointToScreen(new Point(0, 0));
			Window = new Window();
			dockPanel.Items.Remove(DataContext);
			_window.Width = ActualWidth;
			_window.Height = ActualHeight;
			_window.WindowStyle = WindowStyle.None;
			_window.ResizeMode = ResizeMode.NoResize;
			_window.StateChanged += _window_StateChanged;
			_window.Content = this;
			_window.Left = p.X;
			_window.Top = p.Y;
			_window.LocationChanged += _window_LocationChanged;
			_window.MinWidth = 145;
			_window.MinHeight = 50;
			_window.Show();
			Focus();

			_windowHandle = new WindowInteropHelper(_window).Handle;
			HwndSource.FromHwnd(_windowHandle).AddHook(NativeMethods.WindowProc);
			Application.Current.MainWindow.Closing += MainWindow_Closing;
		}

		void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (_window != null)
				DestroyWindow();
		}

		/// <summary>
		/// Scans the application's windows topmost first and returns the first one whose
		/// Left/Top/Width/Height rectangle contains the screen point, skipping this pane's own
		/// window, or null. For example, with an 800x600 window at (0,0) below a 300x200 window at
		/// (100,100), the point (150,150) returns the smaller window.
		/// </summary>
		Window FindWindowUnderThisAt(Point screenPoint)
		{
			var ourWindows = Application.Current.Windows.OfType<Window>();
			var order = SortWindowsTopToBottom(ourWindows);
			return order.Where(win => new Rect(win.Left, win.Top, win.Width, win.Height).Contains(screenPoint)
			&& !object.Equals(win, _window)).FirstOrDefault();
		}

		/// <summary>
		/// Walks the desktop's top-level windows from GetTopWindow down through GW_HWNDNEXT and
		/// yields only those in the given set. Unloaded windows are dropped before the lookup by
		/// HwndSource handle. The iterator is deferred, so the z-order is read when enumeration
		/// starts.
		/// </summary>
		public IEnumerable<Window> SortWindowsTopToBottom(IEnumerable<Window> unsorted)
		{
			var byHandle = unsorted.Where(win => win.IsLoaded).ToDictionary(win => ((HwndSource)PresentationSource.FromVisual(win)).Handle);
			for (IntPtr hWnd = NativeMethods.GetTopWindow(IntPtr.Zero); hWnd != IntPtr.Zero; hWnd = NativeMethods.GetWindow(hWnd, NativeMethods.GW_HWNDNEXT))
				if (byHandle.ContainsKey(hWnd))
					yield return byHandle[hWnd];
		}

		/// <summary>
		/// Climbs the visual tree recursively and returns the nearest ancestor of type T, never the
		/// child itself, or null at the root.
		/// </summary>
		private T FindParent<T>(DependencyObject child) where T : DependencyObject
		{
			DependencyObject parentObject = VisualTreeHelper.GetParent(child);
			if (parentObject == null)
				return null;
			var parent = parentObject as T;
			return parent ?? FindParent<T>(parentObject);
		}

		private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
		{
			_anchorPoint = e.GetPosition(this);
		}

		/// <summary>
		/// A docked pane detaches only when the move from the anchor exceeds the system minimum on
		/// either axis and no floating pane is already dragging. With a threshold of 4, a move of
		/// (5,1) detaches and (3,3) does not. A floating pane starts dragging on any move with the
		/// left button pressed; repeats are ignored while _dragging is set.
		/// </summary>
		private void TitleBar_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton != MouseButtonState.Pressed || !_anchorPoint.HasValue)
				return;
			if (_window == null)
			{
				var drag = e.GetPosition(this) - _anchorPoint.Value;
				if (Math.Abs(drag.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(drag.Y) > SystemParameters.MinimumVerticalDragDistance)
				{	// Detach
					if (GetDettachedPanes().Any(p2 => p2._dragging))	// Another one is dragging
						return;
					
					Dettach();
					StartDraggingWindow();
				}
			}
			else
				StartDraggingWindow();
		}

		/// <summary>
		/// DragMove runs a modal loop until the button is released, so OnDraggingStop runs right
		/// after the drop. _dragging is set before that loop so the LocationChanged events it
		/// raises do hit-testing.
		/// </summary>
		void StartDraggingWindow()
		{
			if (_dragging)
				return;

			if (_window.WindowState == WindowState.Maximized)
			{
				// The window is restored first, then its Left keeps the grab point at the same
				// fraction of the width. Anchor X 300 on a 1200-wide maximized window gives 0.25;
				// with a 400-wide restored window and the mouse at x=900, Left becomes
				// 900-100=800.
				var oldWidth = _window.ActualWidth;
				_window.WindowState = WindowState.Normal;
				// Reposition the window so the mouse remains on top of the title bar
				Point currMouse = NativeMethods.GetMousePosition();
				// The ratio of the point relative to the width
				double xRatio = _anchorPoint.Value.X / oldWidth;
				_window.Left = currMouse.X - _window.Width * xRatio; 
				_window.Top = currMouse.Y - _anchorPoint.Value.Y;
			}

			_dragging = true;
			OnPropertyChanged("CanResize");
			if (OnDragStartCommand != null && OnDragStartCommand.CanExecute(this))
				OnDragStartCommand.Execute(this);
			_window.DragMove();
			OnDraggingStop();
		}

		/// <summary>
		/// Outside a drag, only a leave is sent for the last window-over, and _windowOver is not
		/// cleared. During a drag, the move is reported first. Leave and over are sent only when
		/// the window under the mouse changes, so each over is preceded by a leave for the previous
		/// window. LocationChangedCommand runs only when a WindowManager is set.
		/// </summary>
		void _window_LocationChanged(object sender, EventArgs e)
		{
			if (!_dragging)
			{
				Dispatcher.Invoke(() =>
				{
					if (WindowManager != null)
					{
						if (_windowOver != null)
							WindowManager.OnWindowLeave(this, _windowOver);
					}
				});
				return;
			}
			Dispatcher.Invoke(() =>
			{
				if (WindowManager != null)
				{
					WindowManager.OnWindowLocChanged(this);
					Window newWindowOver = FindWindowUnderThisAt(NativeMethods.GetMousePosition());
					if (_windowOver != newWindowOver)
					{
						if (_windowOver != null)
							WindowManager.OnWindowLeave(this, _windowOver);
						if (newWindowOver != null)
							WindowManager.OnWindowOver(this, newWindowOver);
						_windowOver = newWindowOver;
					}
					if (LocationChangedCommand != null && LocationChangedCommand.CanExecute(this))
						LocationChangedCommand.Execute(this);
				}
			});
		}

		/// <summary>
		/// Drag state is cleared first so CanResize turns true again. The mouse position is then
		/// hit-tested once more, and a window under it receives WindowManager.OnWindowDrop. The
		/// stop command runs whether or not a drop happened.
		/// </summary>
		void OnDraggingStop()
		{
			_dragging = false;
			_anchorPoint = null;
			if (WindowManager != null && _window != null)
			{
				_windowOver = FindWindowUnderThisAt(NativeMethods.GetMousePosition());
				if (_windowOver != null)
				{
					WindowManager.WindowPaneDropArgs args = new WindowManager.WindowPaneDropArgs(this, _windowOver, false);
					WindowManager.OnWindowDrop(args);
				}
			}

			OnPropertyChanged("CanResize");
			if (OnDragStopCommand != null && OnDragStopCommand.CanExecute(this))
				OnDragStopCommand.Execute(this);
		}

		/// <summary>
		/// LocationChanged is unhooked and Content cleared before Closing is raised, so handlers
		/// see the pane with no host window. _window is checked again afterwards because a handler
		/// can reach DestroyWindow and null it. IsAttaching is reset even when no window exists.
		/// </summary>
		public void DestroyWindow()
		{
			if (_window != null)
			{
				_window.LocationChanged -= _window_LocationChanged;
				_window.Content = null;
				if (Closing != null)
					Closing(this);
				if (_window != null)
					_window.Close();
				Window = null;
				OnPropertyChanged("CanResize");
				Application.Current.MainWindow.Closing -= MainWindow_Closing;
			}
			IsAttaching = false;
		}

		/// <summary>
		/// Yields, lazily, each pane that is the direct Content of an application window other than
		/// the main window, which is how Dettach hosts panes; docked panes are not included.
		/// </summary>
		public static IEnumerable<WindowPane> GetDettachedPanes()
		{
			foreach (Window extWin in Application.Current.Windows)
			{
				if (extWin != Application.Current.MainWindow)
				{
					WindowPane wp = extWin.Content as WindowPane;
					if (wp != null)
						yield return wp;
				}
			}
		}

		/// <summary>
		/// A floating pane's window is destroyed. A docked pane with DockPanelFreeze set is only
		/// collapsed and its panel's grids are updated; otherwise its DataContext item is removed
		/// from the nearest dock panel. OnCloseCommand runs in every case.
		/// </summary>
		public void Close()
		{
			if (_window != null)
			{
				DestroyWindow();
			}
			else
			{
				if (DockPanelFreeze != null)
				{
					Visibility = System.Windows.Visibility.Collapsed;
					DockPanelFreeze.UpdateAllGrids();
				}
				else
				{
					// Remove it from its dock panel
					WindowDockPanel dockPanel = this.FindParent<WindowDockPanel>();
					dockPanel.Items.Remove(DataContext);
				}
			}

			if (OnCloseCommand != null && OnCloseCommand.CanExecute(this))
				OnCloseCommand.Execute(this);
		}

		void _window_StateChanged(object sender, EventArgs e)
		{
			OnPropertyChanged("CanResize");
		}

		/// <summary>
		/// Making the main window the Owner keeps the floating window above it, and clearing Owner
		/// releases it. This applies only to an existing window, because Dettach does not read
		/// StayOnTop.
		/// </summary>
		static void StayOnTopPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			WindowPane ctrl = (WindowPane)sender;

			if ((bool)args.NewValue)
			{
				if (ctrl.Window != null)
					ctrl.Window.Owner = Application.Current.MainWindow;
			}
			else
			{
				if (ctrl.Window != null)
					ctrl.Window.Owner = null;
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		void OnPropertyChanged(string PropName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(PropName));
		}

		/// <summary>
		/// Toggles between maximized and normal; StateChanged then refreshes CanResize.
		/// </summary>
		private void TitleBar_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if(Window != null)
				Window.WindowState = Window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
		}
	}
}
