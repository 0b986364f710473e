using CommonWPF.Views.Windows;
using Data_Viewer.ViewModels;
using System.ComponentModel;
using System.Windows;

namespace Data_Viewer.Views.Windows
{
    /// <summary>
    /// Sign in to or out of the web account, and activate or deactivate a product key.
    /// </summary>
    public partial class SignIn : ChromeWindow
    {
        private readonly SignInVM ViewModel;

        public SignIn()
        {
            InitializeComponent();

            ViewModel = new SignInVM();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            DataContext = ViewModel;
        }

        /// <summary>
        /// A PasswordBox cannot be bound, so its text is copied into the view model.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.Password = PasswordBox.Password;
        }

        /// <summary>
        /// The view model clears the password (null) after a failed sign-in or a sign-out.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Password" && ViewModel.Password == null)
                PasswordBox.Clear();
        }
    }
}
