using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace RibbonBar
{
    /// <summary>
    /// Drop-down of a ribbon button: its Children are stacked in a bordered panel.
    /// </summary>
    public class RibbonMenuPopup : Popup
    {
        readonly StackPanel _panel = new StackPanel();

        public UIElementCollection Children { get { return _panel.Children; } }

        public RibbonMenuPopup()
        {
            Child = new Border() { Background = Brushes.White, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = _panel };
        }
    }
}
