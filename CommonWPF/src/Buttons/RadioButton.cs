using System.Windows;

namespace CommonWPF.Views.Buttons
{
    /// <summary>
    /// A radio button drawn as a flat tab, underlined while checked.
    /// </summary>
    public class RadioButton : System.Windows.Controls.RadioButton
    {
        static RadioButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadioButton), new FrameworkPropertyMetadata(typeof(RadioButton)));
        }
    }
}
