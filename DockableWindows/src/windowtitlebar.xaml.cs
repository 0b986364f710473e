/*
 * A title bar control with content slots for buttons and a toolbar, a title string and a
 * panel-focus flag for its XAML to bind to. When IsPanelFocused changes, a shared callback copies
 * it into IsPanelFocused2 and stamps LastFocusedTime with the current time. LastFocusedTime uses
 * the same callback, which returns at once for it, so stamping the time does not recurse.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DockableWindows
{
	/// <summary>
	/// Interaction logic for WindowTitleBar.xaml
	/// </summary>
	public partial class WindowTitleBar : UserControl
	{
		public object ButtonsContent
		{
			get { return GetValue(ButtonsContentProperty); }
			set { SetValue(ButtonsContentProperty, value); }
		}

		public static readonly DependencyProperty ButtonsContentProperty = DependencyProperty.Register("ButtonsContent", typeof(object), typeof(WindowTitleBar), new PropertyMetadata(null));
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(WindowTitleBar), new PropertyMetadata(""));
		/// <summary>
		/// There is no default in the metadata, so the flag starts false, and the callback fires
		/// only on a real change, not when the control is created.
		/// </summary>
		public static readonly DependencyProperty IsPanelFocusedProperty = DependencyProperty.Register("IsPanelFocused", typeof(bool), typeof(WindowTitleBar), new PropertyMetadata(OnPanelFocusedChange));
		public static readonly DependencyProperty IsPanelFocused2Property = DependencyProperty.Register("IsPanelFocused2", typeof(bool), typeof(WindowTitleBar), new PropertyMetadata(false));
		/// <summary>
		/// Until the first focus change, this holds DateTime's default value, because nothing
		/// stamps it at construction.
		/// </summary>
		public static readonly DependencyProperty LastFocusedTimeProperty = DependencyProperty.Register("LastFocusedTime", typeof(DateTime), typeof(WindowTitleBar), new PropertyMetadata(OnPanelFocusedChange));

		static void OnPanelFocusedChange(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.Property == LastFocusedTimeProperty) return;
			(sender as WindowTitleBar).IsPanelFocused2 = (sender as WindowTitleBar).IsPanelFocused;
			(sender as WindowTitleBar).LastFocusedTime = DateTime.Now;
		}

		public bool IsPanelFocused2
		{
			get { return (bool)GetValue(IsPanelFocused2Property); }
			set { SetValue(IsPanelFocused2Property, value); }
		}

		public DateTime LastFocusedTime
		{
			get { return (DateTime)GetValue(LastFocusedTimeProperty); }
			set { SetValue(LastFocusedTimeProperty, value); }
		}

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}
		public bool IsPanelFocused
		{
			get { return (bool)GetValue(IsPanelFocusedProperty); }
			set { SetValue(IsPanelFocusedProperty, value); }
		}

		public object ToolbarContent
		{
			get { return GetValue(ToolbarContentProperty); }
			set { SetValue(ToolbarContentProperty, value); }
		}

		public static readonly DependencyProperty ToolbarContentProperty = DependencyProperty.Register("ToolbarContent", typeof(object), typeof(WindowTitleBar), new PropertyMetadata(null));

		public WindowTitleBar()
		{
			this.InitializeComponent();
		}
	}
}
