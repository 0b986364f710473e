using System.Windows;
using System.Windows.Controls;

namespace CommonWPF.Views
{
    /// <summary>
    /// A clickable row of an OptionsList. It shows its Content, or, without Content, the
    /// ListOptionItem that is its DataContext (image and SearchID).
    /// </summary>
    public class ListOption : Button
    {
        static ListOption()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ListOption), new FrameworkPropertyMetadata(typeof(ListOption)));
        }
    }
}
