using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DatasetGrid
{
    /// <summary>
    /// The twelve cell colours that Cell.ColorCell shades, each executing SelectColorCommand with
    /// its colour name, and a clear entry executing ClearColorCommand with "Transparent".
    /// </summary>
    public partial class ColorsPanel : UserControl
    {
        public static readonly DependencyProperty SelectColorCommandProperty = DependencyProperty.Register(nameof(SelectColorCommand), typeof(ICommand), typeof(ColorsPanel));
        public static readonly DependencyProperty ClearColorCommandProperty = DependencyProperty.Register(nameof(ClearColorCommand), typeof(ICommand), typeof(ColorsPanel));

        public ICommand SelectColorCommand
        {
            get { return (ICommand)GetValue(SelectColorCommandProperty); }
            set { SetValue(SelectColorCommandProperty, value); }
        }

        public ICommand ClearColorCommand
        {
            get { return (ICommand)GetValue(ClearColorCommandProperty); }
            set { SetValue(ClearColorCommandProperty, value); }
        }

        public ColorsPanel()
        {
            InitializeComponent();
        }
    }
}
