/*
 * Builds a toast body of an image docked left beside a stack of title and description. Its
 * properties are plain CLR properties that read and write those child controls directly.
 * Deserialize turns a JSON NotificationData into a configured toast. A left-button release on the
 * body opens the Url through the shell. The toast still has to be shown by setting IsOpen.
 */
using CommonWPF.Extensions;
using Data_Viewer.NotificationsService;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Notifications
{
    /// <summary>
    /// A toast of the notification service: image, title and description; a click opens its Url.
    /// </summary>
    public class WebNotification : BaseNotification
    {
        private readonly Image _image = new Image { Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Top };
        private readonly TextBlock _title = new TextBlock { FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock _description = new TextBlock { TextWrapping = TextWrapping.Wrap };

        public string Title
        {
            get { return _title.Text; }
            set { _title.Text = value; }
        }

        public string Description
        {
            get { return _description.Text; }
            set { _description.Text = value; }
        }

        public ImageSource Image
        {
            get { return _image.Source; }
            set { _image.Source = value; }
        }

        /// <summary>
        /// A size of 0 (not given) keeps the default font size.
        /// </summary>
        public double DescriptionFontSize
        {
            get { return _description.FontSize; }
            // Negative values are ignored as well, so the getter returns the TextBlock's inherited
            // default size until a positive size is set.
            set { if (value > 0) _description.FontSize = value; }
        }

        public double ImageSize
        {
            get { return _image.Width; }
            // One value sets both width and height, so the image is square; a value of 0 gives it
            // no space at all.
            set { _image.Width = value; _image.Height = value; }
        }

        public string Url { get; set; }

        public WebNotification()
        {
            StackPanel text = new StackPanel();
            text.Children.Add(_title);
            text.Children.Add(_description);

            DockPanel body = new DockPanel();
            DockPanel.SetDock(_image, Dock.Left);
            body.Children.Add(_image);
            body.Children.Add(text);
            // Only clicks on the body open the Url. The close button is a sibling of body inside
            // the base layout, so pressing it never reaches this handler.
            body.MouseLeftButtonUp += Body_MouseLeftButtonUp;
            this.SetBody(body);
        }

        private void Body_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Process.Start hands the Url to the shell, which opens a web address in the default
            // browser.
            if (!string.IsNullOrEmpty(Url))
                Process.Start(Url);
        }

        /// <summary>
        /// Reads a NotificationData of the notification service from JSON, mapped as the main
        /// window maps the service's notifications.
        /// </summary>
        public static WebNotification Deserialize(string json)
        {
            // Image is converted by ToBitmapSource and BackgroundColor by ToColor, both extension
            // methods of CommonWPF.Extensions, before they are placed on the toast.
            NotificationData data = JsonConvert.DeserializeObject<NotificationData>(json);

            // A Duration of 0 maps to null, so such a toast stays open until its close button is
            // pressed; a Duration of 8 maps to eight seconds.
            return new WebNotification()
            {
                Title = data.Title,
                Description = data.Description,
                Image = data.Image.ToBitmapSource(),
                DescriptionFontSize = data.DescriptionFontSize,
                Background = new SolidColorBrush(data.BackgroundColor.ToColor()),
                Duration = data.Duration == 0 ? null : new TimeSpan?(TimeSpan.FromSeconds(data.Duration)),
                Url = data.URL,
                ImageSize = data.ImageSize,
                Width = data.Width
            };
        }
    }
}
