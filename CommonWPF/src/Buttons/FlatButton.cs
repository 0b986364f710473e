using System.Windows;
using System.Windows.Controls;

namespace CommonWPF.Views.Buttons
{
    /// <summary>
    /// A button without border or gradient that lights up under the mouse.
    /// </summary>
    public class FlatButton : Button
    {
        static FlatButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlatButton), new FrameworkPropertyMetadata(typeof(FlatButton)));
        }
    }
}
