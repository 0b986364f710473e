/*
 * Shows one announcement as HTML in a dialog and records in an XML file whether the user chose to
 * stop seeing it. Title, message and the disable flag are dependency properties so the XAML can
 * bind to them. The static Show builds the window and blocks on ShowDialog. Ticking the check box
 * rewrites the matching announcement's flag in the file under the roaming application-data folder
 * and saves it at once.
 */
using System;
using System.Windows;
using System.ComponentModel;
using CommonWPF.Views.Windows;
using Microsoft.Win32;
using System.Xml;

namespace Data_Viewer.Views.Windows
{
    /// <summary>
    /// Interaction logic for AnnouncementWindow.xaml
    /// </summary>
    public partial class AnnouncementWindow : ChromeWindow,INotifyPropertyChanged
    {
        /// <summary>
        /// Key of this announcement in the XML file; CheckBox_Click matches it against each
        /// Announcement's Id element.
        /// </summary>
        private int Id;
        public static readonly DependencyProperty AnnouncementTitleProperty =
            DependencyProperty.Register("AnnouncementTitle", typeof(string), typeof(AnnouncementWindow));
        public string AnnouncementTitle
        {
            get { return (string)GetValue(AnnouncementTitleProperty); }
            set { SetValue(AnnouncementTitleProperty, value); }
        }
        public static readonly DependencyProperty HTMLMessageProperty =
            DependencyProperty.Register("HTMLMessage", typeof(string), typeof(AnnouncementWindow));
        public string HTMLMessage
        {
            get { return (string)GetValue(HTMLMessageProperty); }
            set { SetValue(HTMLMessageProperty, value); }
        }

        public static readonly DependencyProperty DisableMessageProperty = DependencyProperty.Register("DisableMessage", typeof(bool), typeof(AnnouncementWindow));
        public bool DisableMessage
        {
            get { return (bool)GetValue(DisableMessageProperty); }
            set { SetValue(DisableMessageProperty, value); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AnnouncementWindow(int Id, string AnnouncementTitle,string HTMLMessage)
        {
            // The properties are set before InitializeComponent, so the XAML bindings already see
            // these values when they attach.
            this.Id = Id;
            this.AnnouncementTitle = AnnouncementTitle;
            this.HTMLMessage = HTMLMessage;
            this.DisableMessage = false;
            this.Visibility = System.Windows.Visibility.Hidden;

            InitializeComponent();

            // On load, reflection reaches the browser's ActiveX object and sets its Silent
            // property to true, which stops it from raising its own dialog boxes, such as script
            // error prompts, while showing the message.
            webBrowser1.Loaded += (s, e) =>
            {
                var axIWebBrowser2 = webBrowser1.GetType().InvokeMember("ActiveXInstance",
                    System.Reflection.BindingFlags.GetProperty |
                    System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.NonPublic,
                    null, webBrowser1, new object[] { });
                axIWebBrowser2.GetType().InvokeMember("Silent",
                    System.Reflection.BindingFlags.SetProperty,
                    null, axIWebBrowser2, new object[] { true });
            };
        }

        /// <summary>
        /// Static method to display this window
        /// </summary>
        public static void Show(int Id,string AnnouncementTitle, string HTMLMessage)
        {
            var win = new AnnouncementWindow(Id, AnnouncementTitle, HTMLMessage);
            win.ShowDialog();
        }

        /// <summary>
        /// Loads the whole file, walks each Announcement element's children, and parses the Id
        /// child as it passes. When the parsed Id equals this window's Id, the node right after the
        /// current one gets "true" or "false" from DisableMessage and the file is saved. This
        /// relies on the flag element directly following Id. Only the inner loop breaks, so later
        /// announcements are still walked.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            XmlDocument doc = new XmlDocument();
            string announcementsPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\MidaLia\announcements.xml";
            doc.Load(announcementsPath);

            XmlNodeList announcements = doc.SelectNodes("//Announcement");
            foreach (XmlNode announcement in announcements)
            {
                int Id = 0;
                foreach (XmlNode node in announcement)
                {
                    if (node.Name == "Id") Id = int.Parse(node.InnerText);
                    if (this.Id == Id)
                    {
                        XmlNode disabled = node.NextSibling;
                        disabled.InnerText = (DisableMessage) ? "true" : "false";
                        doc.Save(announcementsPath);
                        break;
                    }
                }
            }
        }
        

        /// <summary>
        /// Updates the bindings
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when there are no
        /// subscribers.
        /// </summary>
        protected void OnPropertyChanged(string PropName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }
    }
}
