using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CommonWPF.Views.Messages
{
    /// <summary>
    /// Modal message, choice and prompt dialogs over the application's main window. Each Show
    /// returns the index of the pressed button, or the default result (-1 unless given) when the
    /// dialog is closed without one. Calls from another thread run on the UI thread.
    /// </summary>
    public static class MessageDialog
    {
        /// <summary>
        /// The icon is an image path ("/Assembly;component/x.png" or a pack URI) or null.
        /// </summary>
        public static int Show(string title, string icon = null, string content = null, params string[] buttons)
        {
            return Show(title, icon, content, -1, buttons);
        }

        public static int Show(string title, string icon, string content, int defaultResult, params string[] buttons)
        {
            return Show(title, icon, content, null, null, defaultResult, buttons);
        }

        /// <summary>
        /// Adds a button with learnText on the left that runs learnCommand and leaves the dialog
        /// open.
        /// </summary>
        public static int Show(string title, string icon, string content, ICommand learnCommand, string learnText, int defaultResult, params string[] buttons)
        {
            return ShowWindow(title, icon, null, content, learnCommand, learnText, defaultResult, buttons, null).Result;
        }

        /// <summary>
        /// Shows a system icon when no icon path is given.
        /// </summary>
        public static int Show(string title, string icon, string content, MessageDialogIcon dialogIcon, params string[] buttons)
        {
            return ShowWindow(title, icon, dialogIcon, content, null, null, -1, buttons, null).Result;
        }

        /// <summary>
        /// The buttons shown are the given ones; the caller passes those of the options.
        /// </summary>
        public static int Show(string title, string icon, string content, MessageDialogOptions options, params string[] buttons)
        {
            return Show(title, icon, content, -1, buttons);
        }

        /// <summary>
        /// Asks for a text, prefilled with defaultText: OK gives the text, Cancel or closing gives
        /// null.
        /// </summary>
        public static string ShowPrompt(string title, string icon, string content, string defaultText)
        {
            MessageDialogWindow window = ShowWindow(title, icon, null, content, null, null, -1, new string[] { "OK", "Cancel" }, defaultText ?? string.Empty);

            return window.Result == 0 ? window.PromptText : null;
        }

        private static MessageDialogWindow ShowWindow(string title, string icon, MessageDialogIcon? dialogIcon, string content, ICommand learnCommand, string learnText, int defaultResult, string[] buttons, string promptText)
        {
            Application application = Application.Current;

            if (application != null && !application.Dispatcher.CheckAccess())
            {
                return application.Dispatcher.Invoke(() => ShowWindow(title, icon, dialogIcon, content, learnCommand, learnText, defaultResult, buttons, promptText));
            }

            ImageSource image = icon != null ? ImageProvider.LoadImage(icon) : dialogIcon.HasValue ? GetSystemIcon(dialogIcon.Value) : null;

            MessageDialogWindow window = new MessageDialogWindow(title, image, content, learnCommand, learnText, defaultResult, buttons ?? new string[0], promptText);

            Window owner = application?.MainWindow;

            if (owner != null && owner != window && owner.IsVisible)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            window.ShowDialog();

            return window;
        }

        private static ImageSource GetSystemIcon(MessageDialogIcon dialogIcon)
        {
            System.Drawing.Icon icon;

            switch (dialogIcon)
            {
                case MessageDialogIcon.Question:
                    icon = System.Drawing.SystemIcons.Question;
                    break;
                default:
                    return null;
            }

            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
