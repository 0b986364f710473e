using System.Windows;
using System.Windows.Controls;

namespace CommonWPF.Views.Buttons
{
    /// <summary>
    /// A small round button; without content it shows a cross.
    /// </summary>
    public class CircularButton : Button
    {
        static CircularButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CircularButton), new FrameworkPropertyMetadata(typeof(CircularButton)));
        }
    }
}
