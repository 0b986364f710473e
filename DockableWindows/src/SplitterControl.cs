/*
 * A Thumb that picks its resize cursor from its own HorizontalAlignment and VerticalAlignment
 * dependency properties, which hide the inherited ones with new. Left or Right gives a west–east
 * cursor and Top or Bottom a north–south one. Each change callback falls back to the other axis
 * before it clears the cursor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Automation.Provider;

namespace DockableWindows
{
	class SplitterControl : System.Windows.Controls.Primitives.Thumb
	{
		/// <summary>
		/// The metadata gives no default value, so each property starts at its enum's default.
		/// Because the callbacks run only on changes, the cursor stays unset until a value is
		/// assigned.
		/// </summary>
		public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(SplitterControl), new PropertyMetadata(OnHorizontalAlignmentChange));
		public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(SplitterControl), new PropertyMetadata(OnVerticalAlignmentChange));
		public new HorizontalAlignment HorizontalAlignment
		{
			get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); }
			set { SetValue(HorizontalAlignmentProperty, value); }
		}
		public new VerticalAlignment VerticalAlignment
		{
			get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); }
			set { SetValue(VerticalAlignmentProperty, value); }
		}

		/// <summary>
		/// Left and Right edges resize sideways. For Center or Stretch, the vertical setting
		/// decides: Center horizontally with Top vertically gives SizeNS, and Center on both axes
		/// gives no cursor.
		/// </summary>
		static void OnHorizontalAlignmentChange(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			SplitterControl ctrl = sender as SplitterControl;
			switch ((HorizontalAlignment)e.NewValue)
			{
				case HorizontalAlignment.Left:
					ctrl.Cursor = Cursors.SizeWE;
					break;

				case HorizontalAlignment.Right:
					ctrl.Cursor = Cursors.SizeWE;
					break;

				default:
					if (ctrl.VerticalAlignment == System.Windows.VerticalAlignment.Bottom
						|| ctrl.VerticalAlignment == System.Windows.VerticalAlignment.Top)
						ctrl.Cursor = Cursors.SizeNS;
					else
						ctrl.Cursor = null;
					break;
			}
		}

		/// <summary>
		/// Mirror of the horizontal callback. When both axes sit at an edge, whichever property was
		/// set last decides the cursor: setting Left and then Top ends with SizeNS.
		/// </summary>
		static void OnVerticalAlignmentChange(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			SplitterControl ctrl = sender as SplitterControl;
			switch ((VerticalAlignment)e.NewValue)
			{
				case VerticalAlignment.Bottom:
					ctrl.Cursor = Cursors.SizeNS;
					break;

				case VerticalAlignment.Top:
					ctrl.Cursor = Cursors.SizeNS;
					break;

				default:
					if (ctrl.HorizontalAlignment == System.Windows.HorizontalAlignment.Left
						|| ctrl.HorizontalAlignment == System.Windows.HorizontalAlignment.Right)
						ctrl.Cursor = Cursors.SizeWE;
					else
						ctrl.Cursor = null;
					break;
			}
		}
	}
}
