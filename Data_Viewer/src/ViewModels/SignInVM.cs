/*
 * Signs a user in or out of a web account, copies the account's product key and licence features
 * into a shared account object, and switches product activation on or off. SignInOut does its
 * network work inside Task.Run. It posts the bound sign-in state back through the dispatcher.
 * Refresh and the activation handlers read licence feature values from App.ta. Most paths end by
 * handing UserAccount to MainWindowVM.Instance, so the main window and this panel share one
 * account object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Diagnostics;
using System.IO;
using Data_Viewer.Commands;
using System.Reflection;
using Data_Viewer.Account;
using Data_Viewer.Models;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Net.Http;
using Newtonsoft.Json;
using System.Windows.Controls;
using Data_Viewer.ViewModels.Windows;

namespace Data_Viewer.ViewModels
{
    class SignInVM : INotifyPropertyChanged
    {

        #region SignIn User

        private LanririoAccount _user;
        private string _password;
        private string _status;
        private ICommand _signInCommand;
        private ICommand _refreshModulesCommand; 
        private ICommand _activateCommand;

        /// <summary>
        /// Backs IsActivated. It starts false, and the constructor copies App.IsActivated into it
        /// when the app is already activated.
        /// </summary>
        private bool _isActived = false;

        public LanririoAccount UserAccount
        {
            get
            {
                return _user;
            }
            set
            {
                _user = value;
                OnPropertyChanged("UserAccount");
            }
        }
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                OnPropertyChanged("Status");
            }
        }
        public bool IsActivated
        {
            get
            {
                return _isActived;
            }
            set
            {
                _isActived = value;
                OnPropertyChanged("IsActivated");
            }
        }
        /// <summary>
        /// Points to login.xml under the roaming application-data folder. The file is written only
        /// after a successful sign-in, and only if it does not already exist.
        /// </summary>
        string XMLFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MidaLia\\login.xml";

        /// <summary>
        /// Starts with an empty account, then takes the main window's account if it is signed in.
        /// The second check also takes that account whenever the app is activated, even if the
        /// account is not signed in.
        /// </summary>
        public SignInVM()
        {
            UserAccount = new LanririoAccount();
            if (Data_Viewer.ViewModels.Windows.MainWindowVM.Instance.LanririoAccount.IsSignedIn)
                UserAccount = Data_Viewer.ViewModels.Windows.MainWindowVM.Instance.LanririoAccount;
            if (App.IsActivated)
            {
                IsActivated = App.IsActivated;
                UserAccount = Data_Viewer.ViewModels.Windows.MainWindowVM.Instance.LanririoAccount;
            }
        }

        public ICommand SignInCommand
        {
            // Built on first read and cached afterwards. One command handles both sign-in and
            // sign-out, chosen by IsSignedIn.
            get { return _signInCommand ?? (_signInCommand = new ExecuteCommands(param => this.SignInOut(), true)); }
        }



        /// <summary>
        /// The reachability check, the sign-in request and the page fetch all run on a worker task
        /// so the UI thread stays free. Changes that reset IsSignedIn and Status go through
        /// Dispatcher.BeginInvoke.
        /// </summary>
        private async void SignInOut()
        {
            if (!UserAccount.IsSignedIn)
            {
                await Task.Run(() =>
                {
                    if (!Functions.CheckIfReachable("https://www.lanririo.net"))
                    {
                        Status = "Lanririo.net is not reachable. Ensure you have a working internet connection";
                        return;
                    }

                    // The result is looked up under the true key first and then under false. If
                    // neither key is present, nothing on the account changes.
                    var signInResponse = Functions.SignIn(UserAccount.Email, Password);

                    HttpResponseMessage result;
                    if (signInResponse.TryGetValue(true, out result)) // This means it was successful and we signed in
                    {

                        // A true entry with a non-success status code falls through quietly:
                        // Status is not updated and the account is left as it was.
                        if (result.IsSuccessStatusCode)
                        {

                            var resulttContent = result.Content.ReadAsStringAsync().Result;
                            // The body is read as a flat JSON string map. The access_token entry
                            // must exist, otherwise the indexer throws KeyNotFoundException inside
                            // the task.
                            var resultDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(resulttContent);
                            var accessToken = resultDic["access_token"];
                            App.Current.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                Status = "";
                                UserAccount.IsSignedIn = true;
                            }));


                            XmlDocument doc = new XmlDocument();

                            //Create login.xml record if it doesn't exist
                            if (!File.Exists(XMLFilePath))
                            {
                                Functions.CreateTurboConfig(doc, UserAccount.Email, Password);
                                doc.Save(this.XMLFilePath);

                            }
                            // Uses the bearer token to fetch the account management page. The
                            // product key and full name are then parsed from its HTML.
                            var html = Functions.GetProtectedPageHTML(accessToken, "https://www.lanririo.net/Account/Manage");
                            UserAccount.ProductKey = Functions.GetProductKey(html);
                            UserAccount.FullName = Functions.GetFullName(html);

                            // Licence features are read only when the page returned a key.
                            // Activation with that key is tried only if the licensing library is
                            // not already activated.
                            if (!string.IsNullOrEmpty(UserAccount.ProductKey))
                            {
                                if (!App.ta.IsActivated())
                                {
                                    Functions.ActivateWithKey(UserAccount.ProductKey);
                                }

                                UserAccount.ProductKeyAccountType = App.ta.GetFeatureValue("Account", "");
                                UserAccount.ProductKeyCompany = App.ta.GetFeatureValue("Company", "");

                                // An empty Premium feature means no premium, which is stored as
                                // DateTime.MinValue. Any other value is parsed with DateTime.Parse
                                // using the current culture.
                                UserAccount.PremiumExpiration = App.ta.GetFeatureValue("Premium", "") != "" ? DateTime.Parse(App.ta.GetFeatureValue("Premium", "")) : DateTime.MinValue;
                            }
                            MainWindowVM.Instance.LanririoAccount = UserAccount;

                        }
                    }
                    else if (signInResponse.TryGetValue(false, out result))// This means it wasn't successful
                    {
                        // Clears the key, name, premium and licence fields and the password, but
                        // keeps Email so the form still shows it for a retry.
                        App.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            Status = "Failed to sign in";
                            UserAccount.IsSignedIn = false;
                            UserAccount.ProductKey = null;
                            UserAccount.FullName = null;
                            UserAccount.PremiumExpiration = DateTime.MinValue;
                            UserAccount.ProductKeyAccountType = null;
                            UserAccount.ProductKeyCompany = null;
                            MainWindowVM.Instance.LanririoAccount = UserAccount;
                            Password = null;


                        }));
                    }
                });
            }
            else if (UserAccount.IsSignedIn) // Signing out
            {
                // Signing out runs on the calling thread. The fields are cleared only after
                // Functions.SignOut returns, so if it throws the account stays signed in. A
                // message box appears only when the exception message matches exactly; any other
                // exception is swallowed.
                try
                {
                    Functions.SignOut();
                    UserAccount.IsSignedIn = false;
                    UserAccount.Email = null;
                    UserAccount.ProductKey = null;
                    UserAccount.FullName = null;
                    UserAccount.PremiumExpiration = DateTime.MinValue;
                    UserAccount.ProductKeyAccountType = null;
                    UserAccount.ProductKeyCompany = null;
                    Status = "";
                    MainWindowVM.Instance.LanririoAccount = UserAccount;
                    Password = null;

                }
                catch (Exception ex)
                {
                    if (ex.Message == "Unable to connect to activation servers")
                        MessageBox.Show("Unable to sign out. Ensure you have a working internet connection");
                }
            }            
        }
        /// <summary>
        /// Writes the premium expiry directly onto the main window's account rather than onto
        /// UserAccount. Once the two refer to the same object, both see the change.
        /// </summary>
        private void CheckExpirationDates()
        {
            MainWindowVM.Instance.LanririoAccount.PremiumExpiration = App.ta.GetFeatureValue("Premium", "") != "" ? DateTime.Parse(App.ta.GetFeatureValue("Premium", "")) : DateTime.MinValue;


        }


        public ICommand RefreshModulesCommand
        {
            get { return _refreshModulesCommand ?? (_refreshModulesCommand = new ExecuteCommands(param => this.Refresh(), true)); }
        }

        /// <summary>
        /// Does nothing unless the library reports activation. Otherwise it re-runs Activate(null)
        /// off the UI thread and then re-reads the premium expiry. If that work throws, the await
        /// rethrows and the success box is not shown.
        /// </summary>
        private async void Refresh()
        {
            if (!App.ta.IsActivated()) return;
            await Task.Run(() =>
            {
                App.ta.Activate(null);
                CheckExpirationDates();
                MainWindowVM.Instance.LanririoAccount = UserAccount;
            });

            MessageBox.Show("Reactivated successfully");
        }

        public ICommand ActivateCommand
        {
            get { return _activateCommand ?? (_activateCommand = new ExecuteCommands(param => this.Activate(), true)); }
        }

        /// <summary>
        /// Toggles activation. When not activated, it launches an external activation program from
        /// the assembly's folder and waits for it to exit. When activated, it calls
        /// Functions.SignOut and clears only the licence fields, leaving sign-in state and Email in
        /// place.
        /// </summary>
        private void Activate()
        {
            if (!IsActivated)
            {
                Process p = new Process();
                p.StartInfo.FileName = System.IO.Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "TurboActivate.exe");
                // Must be set before Start, otherwise the Exited event never fires.
                p.EnableRaisingEvents = true;
                p.Exited += p_Exited;
                p.Start();
            }
            else
            {
                try
                {
                    Functions.SignOut();
                    IsActivated = false;
                    UserAccount.ProductKey = null;
                    UserAccount.PremiumExpiration = DateTime.MinValue;
                    UserAccount.ProductKeyAccountType = null;
                    UserAccount.ProductKeyCompany = null;
                    MainWindowVM.Instance.LanririoAccount = UserAccount;
                    App.IsActivated = IsActivated;
                    Status = "";
                }
                catch (TurboFloatLicensing.InternetException)
                {
                    MessageBox.Show("Failed to deactivate the Product Key because there is no internet access. Ensure you have a working connection and try again.");
                }
                catch (TurboFloatLicensing.TurboActivateException ex)
                {

                    MessageBox.Show("Failed to deactivate: " + ex.Message);
                }
            }


        }
        /// <summary>
        /// Exited is raised off the UI thread. So the handler unsubscribes and then uses
        /// Dispatcher.Invoke to run CheckIfActivated on the UI thread, blocking until it finishes.
        /// </summary>
        void p_Exited(object sender, EventArgs e)
        {
            ((Process)sender).Exited -= new EventHandler(p_Exited);
            System.Windows.Application.Current.Dispatcher.Invoke(new IsActivatedDelegate(CheckIfActivated));
        }
        /// <summary>
        /// Asks the library again after the external tool closes. If the query throws, the error is
        /// shown and the state is left alone. If it returns false, nothing changes, so closing the
        /// tool without activating leaves the panel as it was.
        /// </summary>
        void CheckIfActivated()
        {
            bool result = false;
            try
            {
                result = App.ta.IsActivated();

            }
            catch (TurboFloatLicensing.TurboActivateException ex)
            {
                MessageBox.Show("Failed to check if activated: " + ex.Message);
                return;
            }

            if (result)
            {
                IsActivated = true;
                UserAccount.ProductKey = App.ta.GetPKey();
                UserAccount.ProductKeyAccountType = App.ta.GetFeatureValue("Account", "");
                UserAccount.ProductKeyCompany = App.ta.GetFeatureValue("Company", "");

                CheckExpirationDates();
                MainWindowVM.Instance.LanririoAccount = UserAccount;
                App.IsActivated = true;

            }

        }

        #endregion

        #region NotifyPropertyChange
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Property names are passed as string literals and must match the bound property names
        /// exactly, or the view will not refresh.
        /// </summary>
        protected void OnPropertyChanged(string PropName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }
        #endregion

        /// <summary>
        /// Lets CheckIfActivated be passed to Dispatcher.Invoke, which takes a Delegate.
        /// </summary>
        private delegate void IsActivatedDelegate();

    }
}
