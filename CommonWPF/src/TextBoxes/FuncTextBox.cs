using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CommonWPF.Views.TextBoxes
{
    /// <summary>
    /// A text box with two optional commands, both given the text: Enter runs SubmitCommand,
    /// Escape and the clear button run ClearCommand. The keys stay unhandled, so KeyDown
    /// handlers of the box still see them.
    /// </summary>
    public class FuncTextBox : TextBox
    {
        public static readonly DependencyProperty ClearCommandProperty = DependencyProperty.Register("ClearCommand", typeof(ICommand), typeof(FuncTextBox), new PropertyMetadata(null));
        public static readonly DependencyProperty SubmitCommandProperty = DependencyProperty.Register("SubmitCommand", typeof(ICommand), typeof(FuncTextBox), new PropertyMetadata(null));

        public ICommand ClearCommand
        {
            get { return (ICommand)GetValue(ClearCommandProperty); }
            set { SetValue(ClearCommandProperty, value); }
        }

        public ICommand SubmitCommand
        {
            get { return (ICommand)GetValue(SubmitCommandProperty); }
            set { SetValue(SubmitCommandProperty, value); }
        }

        static FuncTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FuncTextBox), new FrameworkPropertyMetadata(typeof(FuncTextBox)));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Key == Key.Return)
            {
                Run(SubmitCommand);
            }
            else if (e.Key == Key.Escape)
            {
                Run(ClearCommand);
            }
        }

        private void Run(ICommand command)
        {
            if (command != null && command.CanExecute(Text))
            {
                command.Execute(Text);
            }
        }
    }
}
