using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CommonWPF.Behaviours;
using CommonWPF.Views.Buttons;
using CommonWPF.Views.Windows;

namespace CommonWPF.Views.Messages
{
    /// <summary>
    /// The modal window behind MessageDialog: an optional icon, the text, an optional prompt box
    /// and a row of buttons. Result is the index of the pressed button, or the default result
    /// when the window is closed without one.
    /// </summary>
    internal partial class MessageDialogWindow : ChromeWindow
    {
        public int Result { get; private set; }

        public string PromptText
        {
            get { return PromptBox.Text; }
        }

        /// <summary>
        /// A prompt shows the text box prefilled with promptText; with a learn command an extra
        /// button on the left runs it without closing the window.
        /// </summary>
        public MessageDialogWindow(string title, ImageSource icon, string content, ICommand learnCommand, string learnText, int defaultResult, string[] buttons, string promptText)
        {
            InitializeComponent();
            ChromeSizeToContent.SetChromeSizeToContent(this, true);

            Title = title;
            Result = defaultResult;
            ContentText.Text = content;

            if (icon != null)
            {
                IconImage.Source = icon;
                IconImage.Visibility = Visibility.Visible;
            }

            if (learnCommand != null)
            {
                LearnButton.Content = learnText;
                LearnButton.Command = learnCommand;
                LearnButton.Visibility = Visibility.Visible;
            }

            if (promptText != null)
            {
                PromptBox.Text = promptText;
                PromptBox.Visibility = Visibility.Visible;
                Loaded += (sender, e) =>
                {
                    PromptBox.SelectAll();
                    Keyboard.Focus(PromptBox);
                };
            }

            for (int i = 0; i < buttons.Length; i++)
            {
                int index = i;
                FlatButton button = new FlatButton() { Content = buttons[i], MinWidth = 75, Margin = new Thickness(5, 0, 0, 0) };

                // In a prompt the first button confirms with Enter.
                button.IsDefault = promptText != null && i == 0;

                button.Click += (sender, e) =>
                {
                    Result = index;
                    Close();
                };

                ButtonsPanel.Children.Add(button);
            }
        }

        /// <summary>
        /// Escape closes the window like its close button, leaving the default result.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
        }
    }
}
