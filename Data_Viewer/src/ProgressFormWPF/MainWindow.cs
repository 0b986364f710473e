using System.Windows;
using System.Windows.Controls;

namespace ProgressFormWPF
{
    /// <summary>
    /// A progress window: a line of text over a progress bar, and a Cancel button while cancelling
    /// is allowed. Cancel only sets IsCancelled; the caller decides when to stop.
    /// </summary>
    public class MainWindow : Window
    {
        private readonly TextBlock text = new TextBlock { Margin = new Thickness(12), TextTrimming = TextTrimming.CharacterEllipsis };
        private readonly ProgressBar bar = new ProgressBar { Height = 20, Margin = new Thickness(12, 0, 12, 12), Maximum = 100 };
        private readonly Button cancel = new Button { Content = "Cancel", Width = 80, Margin = new Thickness(12, 0, 12, 12), HorizontalAlignment = HorizontalAlignment.Right };

        public MainWindow()
        {
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            StackPanel panel = new StackPanel();
            panel.Children.Add(text);
            panel.Children.Add(bar);
            panel.Children.Add(cancel);
            Content = panel;
            cancel.Click += (sender, e) =>
            {
                IsCancelled = true;
                cancel.IsEnabled = false;
            };
        }

        public bool AllowCancel
        {
            set { cancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool Indeterminate
        {
            set { bar.IsIndeterminate = value; }
        }

        public bool IsCancelled { get; private set; }

        /// <summary>
        /// Shows the window with the text and title, above other windows when topmost is set.
        /// </summary>
        public void Initialize(string text, bool topmost, string title)
        {
            this.text.Text = text;
            Title = title;
            Topmost = topmost;
            Show();
        }

        public void UpdateProgress(int percent, string text)
        {
            bar.Value = percent;
            this.text.Text = text;
        }

        public void CloseProgressWindow()
        {
            Close();
        }
    }
}
