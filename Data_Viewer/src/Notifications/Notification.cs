using System;
using System.Windows;
using System.Windows.Controls;

namespace Notifications
{
    /// <summary>
    /// A text toast that closes itself after five seconds.
    /// </summary>
    public class Notification : BaseNotification
    {
        public Notification(string text)
        {
            this.Duration = TimeSpan.FromSeconds(5);
            this.SetBody(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center });
        }
    }
}
