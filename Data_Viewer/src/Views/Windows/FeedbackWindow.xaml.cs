using CommonWPF.Views.Windows;
using Data_Viewer.ViewModels;

namespace Data_Viewer.Views.Windows
{
    /// <summary>
    /// Sends feedback with optional files, and after a crash also the exception and a ticket.
    /// </summary>
    public partial class FeedbackWindow : ChromeWindow
    {
        public FeedbackWindow()
        {
            InitializeComponent();
            DataContext = new FeedbackVM();
        }

        /// <summary>
        /// The crash report form: the placeholder asks for the steps that led to the exception.
        /// </summary>
        public FeedbackWindow(string placeholder, Web.Exception exception, Web.Ticket ticket)
        {
            InitializeComponent();
            DataContext = new FeedbackVM(placeholder, exception, ticket);
        }
    }
}
