/*
 * Application object for a WPF data viewer. `Main` builds it, and `OnStartup` branches on the
 * first command-line argument into one of three paths: a one-shot registry or installation action
 * followed by shutdown, a headless SQL or spreadsheet mode, or the normal docked main window. When
 * two specific DLLs sit beside the executable, startup then reads stored login details, signs in
 * on a worker thread and checks activation with the licensing library, publishing the results on
 * the shared `MainWindowVM.Instance.DataslyAccount`. File arguments are handled in
 * `HandleArguments` only after the main window has loaded. Static helpers wrap
 * `RegistryController` for file associations and Explorer context-menu entries, and edit the
 * machine `PATH`.
 */
using AutoUpdaterDotNET;
using CommonWPF;
using CommonWPF.Commands;
using CommonWPF.Views.Messages;
using Data_Viewer.Account;
using Data_Viewer.Commands;
using Data_Viewer.External;
using Data_Viewer.IO;
using Data_Viewer.Models;
using Data_Viewer.ViewModels.Panels;
using Data_Viewer.ViewModels.Tabs;
using Data_Viewer.ViewModels.Trees;
using Data_Viewer.ViewModels.Windows;
using Data_Viewer.Views.Windows;
using Data_Viewer.Web;
using DataModel;
using Newtonsoft.Json;
using Notifications;
using SAS;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using DataModel.Data.DataFiles;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using TurboFloatLicensing;
using Data_Viewer.Views.Windows.SQL;
using Data_Viewer.DataViewers;
using Data_Viewer.ViewModels.Core;
using Exception = System.Exception;

namespace Data_Viewer
{
    public partial class App : Application, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Entry name shared by every context-menu add, check and remove call below, so that all of
        /// them address the same registry entry.
        /// </summary>
        public const string OpenWithRegistryID = "OpenWith";

        /// <summary>
        /// Location of the executing assembly. It is the target written by `Associate`, the path
        /// compared in `IsAssociated`, and, in short form, the command and icon of the context-menu
        /// entries.
        /// </summary>
        public static string ExecPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
        /// <summary>
        /// True only when both named DLLs exist in the base directory. It gates the crash-report
        /// flow, everything after the UI starts in `OnStartup` (sign-in, licensing, usage events)
        /// and the announcement and updater task in `ShowUI`.
        /// </summary>
        public static bool CommercialVersion = File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\ClinXPORT.dll") && File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\ClinXPORT2007.dll");
        /// <summary>
        /// True when the assembly path contains "WindowsApps", the folder of packaged store
        /// installs. `ShowUI` repeats the same test to skip the auto-updater for such installs.
        /// </summary>
        public static bool MicrosoftStoreVersion = System.Reflection.Assembly.GetExecutingAssembly().Location.Contains("WindowsApps"); // MS Store version
        /// <summary>
        /// Set to true in `OnStartup` only when the license is genuine and no account is signed in.
        /// Crash reports and usage events then label the user by product key instead of "Free
        /// User".
        /// </summary>
        public static bool IsActivated = false;
        public static readonly string AssemblyName = typeof(App).Assembly.GetName().Name;

        /// <summary>
        /// File version resource of the executable. It is distinct from `Version` below, which is
        /// the assembly version.
        /// </summary>
        public static readonly FileVersionInfo VersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
        public static readonly Version Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// Created in `InitializeUI`. `ShowUI` and every window event handler use it, so
        /// `InitializeUI` must run first.
        /// </summary>
        private MainWindow _mainWindow;

        /// <summary>
        /// Licensing instance, assigned only in the commercial branch of `OnStartup`.
        /// `CheckExpirationDates` and the genuine checks read it, so it must be set before they
        /// run.
        /// </summary>
        public static TurboActivate ta;

        /// <summary>
        /// License XML under roaming application data. `CreateTurboConfig` writes it when it is
        /// absent, and the free-version prompt flips its ShowActivate node to False.
        /// </summary>
        public static string XMLLicenseFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MidaLia\license.xml";
        /// <summary>
        /// Login XML holding a User node and an encrypted Password node. It is only read here, to
        /// sign in at startup.
        /// </summary>
        public static string XMLLoginFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MidaLia\login.xml";
        /// <summary>
        /// JSON settings, created with defaults on the first full start. The crash handler reads
        /// and rewrites this file.
        /// </summary>
        public static string JSONSettingsFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MidaLia\settings.json";

        #region Events

        /// <summary>
        /// Raised once, on the first activation of the main window.
        /// </summary>
        internal static event Action AppVisible;

        #endregion

        /// <summary>
        /// Result of the startup genuine check. It chooses between the free-version prompt and the
        /// activated path.
        /// </summary>
        bool isGenuine = false;
        /// <summary>
        /// Passed to `IsGenuine` as the check interval, in days, together with `GracePeriodLength`
        /// as the grace period in days.
        /// </summary>
        const uint DaysBetweenChecks = 90;
        const uint GracePeriodLength = 14;

        #region Constructors

        /// <summary>
        /// Subscribed in the constructor, before `InitializeComponent` and `Run`, so that
        /// exceptions raised on the dispatcher from the very start reach the handler.
        /// </summary>
        public App()
        {
            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }
        #endregion

        #region Application Entry Point

        /// <summary>
        /// WPF requires the single-threaded apartment on the UI thread. `Main` stores the instance
        /// in AppDomain data under "Application", then loads the App.xaml resources through
        /// `InitializeComponent` before starting the dispatcher loop with `Run`.
        /// </summary>
        [STAThread]
        [LoaderOptimization(LoaderOptimization.MultiDomainHost)]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes", Justification = "App is the name of this application.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2144:TransparencyAnnotationsShouldNotBeUsedToOverrideDefaultRules")]
        public static void Main()
        {
            App application = new App();
            AppDomain.CurrentDomain.SetData("Application", application);
            application.InitializeComponent();
            application.Run();
        }

        #endregion

        #region Error Handling

        /// <summary>
        /// Two branches. A non-commercial build, or any run with a debugger attached, shows the raw
        /// message and stack trace. Otherwise the handler asks once for reporting consent, builds
        /// an exception record and a ticket, and lets the user send a report by hand or, with
        /// consent, has both posted in the background. Both branches log the stack trace and mark
        /// the exception handled, so the application keeps running.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if(!CommercialVersion || Debugger.IsAttached)
            {
                MessageBox.Show
                    (
                        string.Format("Application error: {0}\n\n{1}", e.Exception.Message, e.Exception.StackTrace)
                        , "File Error", MessageBoxButton.OK, MessageBoxImage.Hand
                    );
            }
            else
            {
                // Set JSON Settings

                var json = File.ReadAllText(JSONSettingsFilePath);
                // A null result from deserialisation skips the consent prompt but still leads to
                // the error dialog below.
                Settings Setting = JsonConvert.DeserializeObject<Settings>(json);

                if (Setting != null)
                {
                    // The consent question is asked once. The flag is cleared and the settings
                    // file rewritten right after, so later crashes go straight to the error
                    // dialog.
                    if (Setting.ShowSubmitCrashReportPopup)
                    {
                        // Runs the consent dialog synchronously on the UI dispatcher before the
                        // error dialog is shown.
                        Current.Dispatcher.Invoke(() =>
                        {
                            // Command bound to the "More info" button of the dialog. It opens the
                            // consent explanation window modally without closing the question.
                            ExecuteCommands Learn = new ExecuteCommands(
                            delegate (object param)
                            {
                                ErrorConsentWindow Window = new ErrorConsentWindow();
                                Window.ShowDialog();
                            }, true);

                            // Button 0 is "Yes" and button 1 is "No". A result of 1 or -1 records
                            // refusal, so only an explicit "Yes" grants consent.
                            int Answer = MessageDialog.Show("Info", null, @"Would you like to allow automatic error reporting? This will help us provide fixes to existing issues in Datasly.", Learn, "More info", -1, "Yes", "No");
                            if (Answer == 0)
                            {
                                // Stored in the application settings, where the automatic posting
                                // branch below reads it.
                                Data_Viewer.Properties.Settings.Default["ErrorReportingConsent"] = true;
                            }
                            else if (Answer == 1 || Answer == -1)
                            {
                                Data_Viewer.Properties.Settings.Default["ErrorReportingConsent"] = false;
                            }
                        });

                        Setting.ShowSubmitCrashReportPopup = false;
                        string setJson = JsonConvert.SerializeObject(Setting);
                        File.WriteAllText(JSONSettingsFilePath, setJson);
                    }
                }

                // The user label falls back in order: signed-in email, then product key when
                // `IsActivated`, otherwise "Free User". The public IP and its country are looked
                // up synchronously here, before any dialog appears.
                Web.Exception ex = new Web.Exception();
                ex.User = MainWindowVM.Instance.DataslyAccount.IsSignedIn ? MainWindowVM.Instance.DataslyAccount.Email : IsActivated ? MainWindowVM.Instance.DataslyAccount.ProductKey : "Free User";
                ex.Date = System.DateTime.Now;
                ex.Message = e.Exception.Message;
                ex.StackTrace = e.Exception.StackTrace;
                ex.Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                ex.IP = EventsFunctions.GetPublicIP().ToString();
                ex.Country = EventsFunctions.GetCountryByIP(ex.IP);

                // Support ticket sent alongside the exception record. `UserName` stays null unless
                // an account is signed in.
                Ticket ticket = new Ticket();
                ticket.UserName = MainWindowVM.Instance.DataslyAccount.IsSignedIn ? MainWindowVM.Instance.DataslyAccount.Email : null;
                ticket.RequestType = "Exception (auto posted from Datasly)";
                ticket.Subject = e.Exception.Message;
                ticket.Description = e.Exception.StackTrace;
                ticket.ReportDate = System.DateTime.Now;
                ticket.Status = "Pending";

                // Starts at -1 so an unchanged value is treated like "OK". The out-of-memory case
                // is recognised by exact message text and gets a hint about the 64-bit build.
                int answ = -1;
                // Button 0 is "Send Bug Report" and button 1 is "OK".
                if(e.Exception.Message == "Insufficient memory to continue the execution of the program.")
                    answ = MessageDialog.Show("Error", "/Data_Viewer;component/Resources/ChartingDropdown/deleteseries.png", @"An error has occured because Datasly ran out of memory. Consider installing the 64-bit version of Datasly to solve this issue. We apologise for the inconvenience.", -1, "Send Bug Report", "OK");
                else
                    answ = MessageDialog.Show("Error", "/Data_Viewer;component/Resources/ChartingDropdown/deleteseries.png", @"An error has occured. We apologise for the inconvenience.", -1, "Send Bug Report", "OK");
                // Hands the prepared exception and ticket to the feedback window, where the user
                // adds a description before sending.
                if (answ == 0)
                {
                    FeedbackWindow window = new FeedbackWindow("Please describe the steps you took to cause this error..", ex, ticket);
                    window.ShowDialog();
                }

                // "OK", or no choice, posts both records automatically, but only when consent is
                // stored.
                if (answ == 1 || answ == -1)
                {
                    // The async lambda runs as an Action, so `Invoke` returns at the first await.
                    // The posts complete later on the dispatcher while the handler continues.
                    Current.Dispatcher.Invoke(async () =>
                    {
                        if(Data_Viewer.Properties.Settings.Default.ErrorReportingConsent)
                        {
                            HttpClient exceptionClient = new HttpClient();
                            await ExceptionFunctions.PostException(exceptionClient, ex);

                            HttpClient ticketClient = new HttpClient();
                            await TicketFunctions.PostTicket(ticketClient, ticket);
                        }
                    });
                }
            }

            // Runs on both branches. Setting `Handled` to true stops WPF from terminating the
            // application.
            WriteToLog(e.Exception.StackTrace);
            e.Handled = true;
        }

        #endregion
        /// <summary>
        /// Installer and shell one-shot switches are checked first, with exact-case matching. Each
        /// one swallows any exception from its action, shuts down and returns before any window
        /// exists. Every other start calls `base.OnStartup`, builds the UI, then picks a headless
        /// mode or shows the window, and commercial builds continue into sign-in and licensing.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            // Posts a "Successfully installed" event with IP and country, then exits without
            // building the UI.
            if(e.Args.Count() > 0 && e.Args[0] == "post.installation.event")
            {
                HttpClient client = new HttpClient();

                InstallationEvent installationevent = new InstallationEvent();
                installationevent.Date = System.DateTime.Now;
                installationevent.IP = EventsFunctions.GetPublicIP().ToString();
                installationevent.Country = EventsFunctions.GetCountryByIP(installationevent.IP);
                installationevent.Message = "Successfully installed";
                EventsFunctions.PostInstallationEvent(client, installationevent);

                Application.Current.Shutdown();
                return;
            }

            // Failures are ignored so the shutdown below always runs.
            if (e.Args.Count() > 0 && e.Args[0] == "enable.context.menu.sas7bdat")
            {
                try
                {
                    AddOpenWithContextMenu(".sas7bdat");
                }
                catch
                {
                    //
                }

                Application.Current.Shutdown();
                return;
            }

            if (e.Args.Count() > 0 && e.Args[0] == "enable.context.menu.xpt")
            {
                try
                {
                    AddOpenWithContextMenu(".xpt");
                }
                catch
                {
                    //
                }

                Application.Current.Shutdown();
                return;
            }

            // Both entries share one try block, so an exception on ".txt" also skips ".csv".
            if (e.Args.Count() > 0 && e.Args[0] == "enable.context.menu.txtcsv")
            {
                try
                {
                    AddOpenWithContextMenu(".txt");
                    AddOpenWithContextMenu(".csv");
                }
                catch
                {
                    //
                }

                Application.Current.Shutdown();
                return;
            }

            // Adds the folder context-menu entry, whose command passes `-openfiles` with the
            // folder path.
            if (e.Args.Count() > 0 && e.Args[0] == "enable.context.menu.folder")
            {
                try
                {
                    AddDirectoryOpenWithContextMenu("Directory");
                }
                catch
                {
                    //
                }

                Application.Current.Shutdown();
                return;
            }

            // With a null description, `Associate` derives "SAS7BDAT File" from the extension.
            if (e.Args.Count() > 0 && e.Args[0] == "enable.defaults.sas7bdat")
            {
                try
                {
                    Associate(".sas7bdat", null);
                }
                catch
                {
                    //
                }

                Application.Current.Shutdown();
                return;
            }

            if (e.Args.Count() > 0 && e.Args[0] == "enable.defaults.xpt")
            {
                try
                {
                    Associate(".xpt", null);
                }
                catch
                {
                    //
                }

                Application.Current.Shutdown();
                return;
            }

            if (e.Args.Count() > 0 && e.Args[0] == "enable.defaults.dvproj")
            {
                try
                {
                    Associate(".dvproj", null);
                }
                catch
                {
                    //
                }

                Application.Current.Shutdown();
                return;
            }

            // Reached only by starts that did not take a one-shot switch above.
            base.OnStartup(e);

            // The main window and its view models are built for every remaining mode, including
            // headless ones, but only the default branch shows the window.
            InitializeUI();

            // First full start: writes default settings with the crash-report, activation and
            // pivot popups enabled and empty path lists. The folder is created first because
            // `WriteAllText` does not create directories.
            if (!File.Exists(JSONSettingsFilePath))
            {
                var setting = new Settings();
                setting.ShowSubmitCrashReportPopup = true;
                setting.SQLModulePaths = new string[0];
                setting.DataViewsPaths = new string[0];
                setting.IsFreeVersion = true;
                setting.ShowActivatePopup = true;
                setting.ShowPivotPopup = true;

                string output = JsonConvert.SerializeObject(setting);
                Directory.CreateDirectory(Path.GetDirectoryName(JSONSettingsFilePath));
                File.WriteAllText(JSONSettingsFilePath, output);
            }

            // Headless SQL run, matched case-insensitively. `Args[1]` is the SQL file and
            // `Args[2]` is a folder whose top-level .sas7bdat files are converted to one SQLite
            // database off the UI thread. The query is executed and the result shown in a modal
            // window, and the application shuts down when that window closes.
            if (e.Args.Count() > 0 && e.Args[0].ToLower() == "-runsql")
            {
                string sqlpath = e.Args[1];
                string datasetspath = e.Args[2];


                List<string> datasets = System.IO.Directory.EnumerateFiles(datasetspath, "*.sas7bdat").ToList();
                string sql = System.IO.File.ReadAllText(sqlpath);

                SQLExecuterWindow window = new SQLExecuterWindow();
                window.sevm.AddEmptyTab();
                window.sevm.QueryTabs[0].Text = sql;
                List<string> LogLines = new List<string>();
                window.sevm.SQLFilePath = await Task.Run(() => CsSQL.ConvertSASDatasetToSQLiteTable(datasets.ToArray(), true, false, ref LogLines));
                window.sevm.LoadDatasetTreeView();
                window.sevm.Execute();
                window.ShowDialog();
                Current.Shutdown();
            }
            else if (e.Args.Count() > 0 && e.Args[0].ToLower() == "-openinexcel")
            {
                // `Args[1]` is read as a SAS data file and only its first dataset is opened in the
                // `ExcelViewer` before shutdown.
                string datafilepath = e.Args[1];

                SASFileReader fr = new SASFileReader();
                DataFile file = fr.ReadDataFile(datafilepath);

                ExcelViewer ev = new ExcelViewer();
                ev.OpenView(file.Datasets[0]);
                Current.Shutdown();

            }
            else if (e.Args.Count() > 0 && e.Args[0].ToLower() == "-converttoexcel")
            {
                // `Args[1]` is the input and `Args[2]` the output. `Location` is set to the input
                // path before the file goes to `Export`.
                string datafilepath = e.Args[1];
                string outputpath = e.Args[2];

                SASFileReader fr = new SASFileReader();
                DataFile file = fr.ReadDataFile(datafilepath);
                file.Location = datafilepath;
                CoreVM.Instance.Export(file, outputpath, false);
                Current.Shutdown();
            }
            else if (e.Args.Count() > 0 && e.Args[0].ToLower() == "-openall")
            {

            }
            else
            {
                // Normal start. File and option arguments are processed later by
                // `HandleArguments`, once the window has loaded.
                ShowUI();
            }

            // Non-commercial builds stop here. Everything below is sign-in and licensing.
            if (!CommercialVersion)
                return;

            // A missing license file is created with defaults, so the following `File.Exists`
            // check normally succeeds and `Load` reads the fresh file.
            XmlDocument xmlLicenseDoc = new XmlDocument();
            XmlDocument xmlLoginDoc = new XmlDocument();
            if (!File.Exists(XMLLicenseFilePath))
                CreateTurboConfig(xmlLicenseDoc);

            if (File.Exists(XMLLicenseFilePath))
            {
                xmlLicenseDoc.Load(XMLLicenseFilePath);

                try
                {
                    // The two catch clauses after this try cover construction, sign-in and the
                    // genuine check. Either one clears the premium expiry and returns before the
                    // free-version prompt.
                    ta = new TurboActivate("YOUR_TURBOACTIVATE_VERSION_GUID", null);

                    // Both stay null when no login file exists, and the sign-in below is still
                    // attempted with them.
                    string Email = null;
                    string Password = null;
                    if (File.Exists(XMLLoginFilePath))
                    {
                        xmlLoginDoc.Load(XMLLoginFilePath);
                        // When several User or Password nodes exist, the last one read wins. The
                        // password is decrypted before use.
                        XmlNodeList userNodes = xmlLoginDoc.SelectNodes("//Login/User");
                        foreach (XmlNode childNode in userNodes)
                        {
                            if (childNode.Name == "User")
                            {
                                Email = childNode.InnerText;
                            }
                        }

                        XmlNodeList passNodes = xmlLoginDoc.SelectNodes("//Login/Password");
                        foreach (XmlNode childNode in passNodes)
                        {
                            if (childNode.Name == "Password")
                            {
                                Password = EncryptionHelper.Decrypt(childNode.InnerText, "YOUR_ENCRYPTION_KEY");
                            }
                        }
                    }

                    // Network work runs on a worker thread and is awaited before the genuine
                    // check. If the account server is reachable, `SignIn` returns a dictionary
                    // keyed by success. On success, the token from the JSON body unlocks the
                    // account page, whose HTML yields the product key and full name. A non-empty
                    // key activates the licensing instance, then the premium expiry is read. A
                    // failed sign-in changes nothing.
                    await Task.Run(() =>
                    {
                        if (Functions.CheckIfReachable(@"https://www.account.example"))
                        {
                            Dictionary<bool, HttpResponseMessage> response = Functions.SignIn(Email, Password);
                            HttpResponseMessage httpResponse;
                            if (response.TryGetValue(true, out httpResponse))
                            {
                                // Blocking on `Result` is acceptable here because this code
                                // already runs on a worker thread.
                                string content = httpResponse.Content.ReadAsStringAsync().Result;
                                Dictionary<string, string> values = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
                                string token = values["access_token"];

                                MainWindowVM.Instance.DataslyAccount.IsSignedIn = true;
                                MainWindowVM.Instance.DataslyAccount.Email = Email;

                                // Account type and company come from the licensing feature values,
                                // with "" as the default when a feature is absent.
                                MainWindowVM.Instance.DataslyAccount.ProductKeyAccountType = ta.GetFeatureValue("Account", "");
                            MainWindowVM.Instance.DataslyAccount.ProductKeyCompany = ta.GetFeatureValue("Company", "");

                        string html = Functions.GetProtectedPageHTML(token, @"https://www.account.example/Account/Manage");
                                MainWindowVM.Instance.DataslyAccount.ProductKey = Functions.GetProductKey(html);
                                MainWindowVM.Instance.DataslyAccount.FullName = Functions.GetFullName(html);

                                if (!string.IsNullOrEmpty(MainWindowVM.Instance.DataslyAccount.ProductKey))
                                {
                                    if (!ta.IsActivated())
                                    {
                                        if (Functions.ActivateWithKey(MainWindowVM.Instance.DataslyAccount.ProductKey))
                                        {
                                        }
                                    }
                                    else
                                    {
                                        ta.Activate(null);
                                    }

                                    CheckExpirationDates();
                                }
                            }
                            else if (response.TryGetValue(false, out httpResponse))
                            {
                            }
                        }
                    });

                    // Posts a usage event with the same user-label fallback as crash reports. The
                    // task is started and not awaited.
                    if (CommercialVersion)
                    {
                        Task SendUsageData = Task.Run(() =>
                        {
                            HttpClient client = new HttpClient();

                            UseEvent useevent = new UseEvent();
                            useevent.User = MainWindowVM.Instance.DataslyAccount.IsSignedIn ? MainWindowVM.Instance.DataslyAccount.Email : IsActivated ? MainWindowVM.Instance.DataslyAccount.ProductKey : "Free User";
                            useevent.Date = System.DateTime.Now;
                            useevent.IP = EventsFunctions.GetPublicIP().ToString();
                            useevent.Country = EventsFunctions.GetCountryByIP(useevent.IP);
                            EventsFunctions.PostUseEvent(client, useevent);
                        });
                    }

                    // The genuine check runs after the sign-in task has finished, so an activation
                    // made there is already visible.
                    IsGenuineResult gr = ta.IsGenuine(DaysBetweenChecks, GracePeriodLength, true);

                    // An internet error is counted as genuine, which lets an activated copy start
                    // offline.
                    isGenuine = gr == IsGenuineResult.Genuine || gr == IsGenuineResult.GenuineFeaturesChanged || gr == IsGenuineResult.InternetError;
                    // Only a non-genuine result on an activated copy reaches the switch.
                    // `NotGenuine` and `NotGenuineInVM` clear the premium expiry, and a failure
                    // during that handling is reported and clears it too.
                    if (!isGenuine && ta.IsActivated())
                    {
                        try
                        {
                            switch (gr)
                            {
                                case IsGenuineResult.Genuine:
                                case IsGenuineResult.GenuineFeaturesChanged:
                                    isGenuine = true;
                                    break;
                                case IsGenuineResult.NotGenuine:
                                case IsGenuineResult.NotGenuineInVM:
                                    MainWindowVM.Instance.DataslyAccount.PremiumExpiration = DateTime.MinValue;
                                    break;
                                case IsGenuineResult.InternetError:
                                    MessageBox.Show("Failed to connect with the activation servers.");
                                    MainWindowVM.Instance.DataslyAccount.PremiumExpiration = DateTime.MinValue;
                                    break;
                            }
                        }
                        catch (Exception exception)
                        {
                            MessageBox.Show("Failed to re-verify with the activation servers. Full error: " + exception.Message);
                            MainWindowVM.Instance.DataslyAccount.PremiumExpiration = DateTime.MinValue;
                        }
                    }
                }
                catch (TurboActivateException exc)
                {
                    // A licensing failure is reported and premium access cleared. The return skips
                    // both the free-version prompt and the activated path.
                    MessageBox.Show("Failed to check if activated: " + exc.Message);
                    MainWindowVM.Instance.DataslyAccount.PremiumExpiration = DateTime.MinValue;
                    return;
                }
                catch (ProductDetailsException exception)
                {
                    MessageBox.Show(exception.Message);
                    MainWindowVM.Instance.DataslyAccount.PremiumExpiration = DateTime.MinValue;
                    return;
                }

                // Free-version path: premium is cleared and the license XML reloaded. The sign-in
                // offer appears only while ShowActivate reads "True". The node is then set to
                // "False" and saved, so the offer appears once per license file, and the outer
                // loop stops after the first matching node.
                if (!isGenuine)
                {
                    // Free version
                    MainWindowVM.Instance.DataslyAccount.PremiumExpiration = DateTime.MinValue;
                    xmlLicenseDoc.Load(XMLLicenseFilePath);
                    XmlNodeList nodes = xmlLicenseDoc.SelectNodes("//Licensing/ShowActivate");
                    foreach (XmlNode childNode in nodes)
                    {
                        if (childNode.Name == "ShowActivate")
                        {
                            if (childNode.InnerText == "True")
                            {
                                Current.Dispatcher.Invoke(() =>
                                {
                                    // Button 0 ("Sign In") opens the sign-in dialog owned by the
                                    // main window. Button 1 continues in the free version.
                                    int Answer = MessageDialog.Show("Info", null, @"By signing into your Datasly account, you will have access to your paid features if you have purchased any.", "Sign In", "Continue to free version");
                                    if (Answer == 0)
                                    {
                                        SignIn signIn = new SignIn();
                                        signIn.Owner = Current.MainWindow;
                                        signIn.ShowDialog();
                                    }
                                    else if (Answer == 1)
                                    {

                                    }

                                    foreach (XmlNode node in nodes)
                                    {
                                        if (node.Name == "ShowActivate")
                                        {
                                            node.InnerText = "False";
                                            xmlLicenseDoc.Save(XMLLicenseFilePath);
                                            break;
                                        }
                                    }
                                });

                                break;
                            }
                        }
                    }
                }
                else
                {
                    // A genuine copy without a signed-in account is marked `IsActivated`, and its
                    // product key is taken from the local activation.
                    if (!MainWindowVM.Instance.DataslyAccount.IsSignedIn)
                    {
                        IsActivated = true;
                        MainWindowVM.Instance.DataslyAccount.ProductKey = ta.GetPKey();
                        ta.Activate(null);
                    }

                    CheckExpirationDates();
                }

                return;
            }
        }

        /// <summary>
        /// Reads the "Premium" feature. An empty value gives `DateTime.MinValue`, meaning no
        /// premium; otherwise the value goes through `DateTime.Parse` with the current culture. A
        /// non-empty value that is not a date makes `Parse` throw `FormatException`.
        /// </summary>
        private void CheckExpirationDates()
        {
            MainWindowVM.Instance.DataslyAccount.PremiumExpiration = ta.GetFeatureValue("Premium", "") != "" ? DateTime.Parse(ta.GetFeatureValue("Premium", "")) : DateTime.MinValue;
        }

        /// <summary>
        /// Builds the default license document: a Licensing root with Version "Free", ShowActivate
        /// "True" and a TurboFloat node holding empty GUID, Server and Port children. The
        /// application-data folder is created when missing before the file is saved. `OnStartup`
        /// then reloads the file into the same document.
        /// </summary>
        private void CreateTurboConfig(XmlDocument xmlDoc)
        {
            XmlNode licensingNode = xmlDoc.CreateElement("Licensing");
            XmlNode versionNode = xmlDoc.CreateElement("Version");
            XmlNode showActivateNode = xmlDoc.CreateElement("ShowActivate");
            XmlNode turboNode = xmlDoc.CreateElement("TurboFloat");
            XmlNode GUIDnode = xmlDoc.CreateElement("GUID");
            XmlNode Servernode = xmlDoc.CreateElement("Server");
            XmlNode Portnode = xmlDoc.CreateElement("Port");

            xmlDoc.AppendChild(licensingNode);

            versionNode.InnerText = "Free";
            licensingNode.AppendChild(versionNode);

            showActivateNode.InnerText = "True";
            licensingNode.AppendChild(showActivateNode);

            licensingNode.AppendChild(turboNode);
            GUIDnode.InnerText = "";
            Servernode.InnerText = "";
            Portnode.InnerText = "";
            turboNode.AppendChild(GUIDnode);
            turboNode.AppendChild(Servernode);
            turboNode.AppendChild(Portnode);

            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MidaLia"))
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MidaLia");

            xmlDoc.Save(XMLLicenseFilePath);
        }

        /// <summary>
        /// Builds the main window and wires its view models without showing it. The tab control is
        /// bound to the current project, the left dock panel gets six explorer panes, each also
        /// stored on `MainWindowVM.Instance`, and the right panel nests the tab pane. One-shot
        /// Loaded and Activated handlers and the updater callback are hooked last.
        /// </summary>
        public void InitializeUI()
        {
            this._mainWindow = new MainWindow();

            // PreDockCommand
            this._mainWindow.PreDockCommand = MainWindowVM.Instance.PreDockCommand;

            // The tab control receives the main view model's drop-files command, so files dropped
            // on tabs take the same path as the main window.
            var MainTabControlVM = new ProjectTabControlVM(MainWindowVM.Instance.DropFilesCommand);

            var MainTabControlPaneVM = new TabControlPaneVM(MainTabControlVM);

            MainWindowVM.Instance.TabControlVM = MainTabControlVM;

            MainTabControlVM.Project = CoreVM.Instance.DataManager.Project;
            this._mainWindow.DataContext = MainWindowVM.Instance;

            //Left
            //Mini Explorer
            var MainLeftWindowDockPanelVM = new DockPanelVM();
            // Each assignment expression stores the pane on `MainWindowVM.Instance` and adds it to
            // the left panel in one step.
            MainLeftWindowDockPanelVM.Items.Add(MainWindowVM.Instance.MainDatasetExplorerPanelVM = new DatasetExplorerPanelVM(new DatasetTreeVM(null), this._mainWindow.LeftWindowDockPanel));
            MainLeftWindowDockPanelVM.Items.Add(MainWindowVM.Instance.MainProjectExplorerPanelVM = new ProjectExplorerPanelVM(new ProjectTreeVM(CoreVM.Instance.DataManager.Project), this._mainWindow.LeftWindowDockPanel));
            MainLeftWindowDockPanelVM.Items.Add(MainWindowVM.Instance.MainDerivedExplorerPaneVM = new DerivedExplorerPaneVM(new DerivedVariablesTreeVM(CoreVM.Instance.DataManager.Project), this._mainWindow.LeftWindowDockPanel));
            MainLeftWindowDockPanelVM.Items.Add(MainWindowVM.Instance.MainDataViewPaneVM = new DataViewExplorerPaneVM(new DataViewTreeVM(), this._mainWindow.LeftWindowDockPanel));
            MainLeftWindowDockPanelVM.Items.Add(MainWindowVM.Instance.MainConversationPaneVM = new ConversationExplorerPanelVM(new ConversationTreeVM(null), this._mainWindow.LeftWindowDockPanel));
            MainLeftWindowDockPanelVM.Items.Add(MainWindowVM.Instance.MainColorsPaneVM = new ColorsExplorerPanelVM(new ColorsTreeVM(null), this._mainWindow.LeftWindowDockPanel));

            MainWindowVM.Instance.LeftWindowDockPanelVM = MainLeftWindowDockPanelVM;
            this._mainWindow.LeftWindowDockPanel.DataContext = MainLeftWindowDockPanelVM;
            // Fires on the first change of the left panel's items and collapses its panes, as
            // `LeftWindowDockPanel_ItemsPropertyChanged` shows.
            this._mainWindow.LeftWindowDockPanel.ItemsPropertyChanged += LeftWindowDockPanel_ItemsPropertyChanged;

            //Right
            var MainRightWindowDockPanelVM = new DockPanelVM();
            // The right side is two levels deep: `RightWindowDockPanelVM` holds
            // `MainRightWindowDockPanelVM`, which holds the tab pane.
            MainRightWindowDockPanelVM.Items.Add(MainTabControlPaneVM);

            var RightWindowDockPanelVM = new DockPanelVM();
            MainWindowVM.Instance.RightWindowDockPanelVM = RightWindowDockPanelVM;
            this._mainWindow.RightWindowDockPanel.DataContext = RightWindowDockPanelVM;
            RightWindowDockPanelVM.Items.Add(MainRightWindowDockPanelVM);

            this._mainWindow.Loaded += mw_Loaded;

            this._mainWindow.Activated += MainWindowActivated; 

            // Subscribed here, before `ShowUI` starts the updater, so the update check result is
            // not missed.
            AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent;
        }

        /// <summary>
        /// Shows the main window. Commercial builds then run the announcement and update check on a
        /// worker thread. Packaged installs skip the updater, and the update feed is chosen by
        /// process bitness.
        /// </summary>
        public void ShowUI()
        {
            this._mainWindow.Show();

            if (CommercialVersion)
            {
                Task AnnouncementTask = Task.Run(() =>
                {
                    AnnoucnementFunctions.ShowAnnouncement();
                    AutoUpdater.RunUpdateAsAdmin = false;
                    if(!System.Reflection.Assembly.GetExecutingAssembly().Location.Contains("WindowsApps"))
                    {
                        if (Environment.Is64BitProcess)
                            AutoUpdater.Start("https://updates.example/Datasly_x64.xml");
                        else
                            AutoUpdater.Start("https://updates.example/Datasly.xml");
                    }
                });
            }
        }

        /// <summary>
        /// Only an available update changes anything. The message bar shows the new version, offers
        /// the update form through `MoreInfoCommand`, and uses the version string as its
        /// `MessageID`. A null argument or no available update leaves the bar untouched.
        /// </summary>
        private void AutoUpdaterOnCheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            if (args != null)
            {
                if (args.IsUpdateAvailable)
                {
                    MainWindowVM.Instance.MessageBar.Text = String.Format(@"A new version ({0}) of Datasly is available for download. Go to the About section to install the update.", args.CurrentVersion);
                    MainWindowVM.Instance.MessageBar.MoreInfoCommand = new DelegateCommand<object>((object Param) =>
                        AutoUpdater.ShowUpdateForm()
                        );
                    MainWindowVM.Instance.MessageBar.MessageID = args.CurrentVersion.ToString();
                }
            }
        }

        #region Event Handlers

        /// <summary>
        /// Runs once: collapses every visible pane in the left panel, re-lays out its grid, then
        /// unsubscribes itself so later item changes keep their visibility.
        /// </summary>
        private void LeftWindowDockPanel_ItemsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            foreach (var item in this._mainWindow.LeftWindowDockPanel.VisibleChildren)
            {
                item.Visibility = Visibility.Collapsed;
            }

            this._mainWindow.LeftWindowDockPanel.UpdateGrid();
            this._mainWindow.LeftWindowDockPanel.ItemsPropertyChanged -= LeftWindowDockPanel_ItemsPropertyChanged;
        }

        /// <summary>
        /// Unsubscribes before raising `AppVisible`, so subscribers hear only the first activation
        /// of the main window.
        /// </summary>
        private void MainWindowActivated(object sender, EventArgs e)
        {
            this._mainWindow.Activated -= new EventHandler(MainWindowActivated);

            if (AppVisible != null)
            {
                AppVisible();
            }
        }

        /// <summary>
        /// Arguments are handled after the window has loaded, so imports open into a visible UI.
        /// Failures are logged with their stack trace only, and the handler unsubscribes afterwards
        /// so it runs once.
        /// </summary>
        private void mw_Loaded(object sender, RoutedEventArgs e)
        {
            // Handle args                      

            try
            {
                HandleArguments();
            }
            catch(Exception er)
            {
                WriteToLog("Unable to handle arguments: " + er.StackTrace);
            }

            this._mainWindow.Loaded -= new RoutedEventHandler(mw_Loaded);
        }
        #endregion

        #region Launch with Arguments
        /// <summary>
        /// Works on the process arguments with the executable path skipped. A first pass imports
        /// the leading plain arguments as files, and a second pass over all arguments runs option
        /// switches.
        /// </summary>
        private void HandleArguments()
        {
            // Handle arguments

            string[] argz = Environment.GetCommandLineArgs().Skip(1).ToArray();

            // Every start with arguments writes them to the log file.
            WriteToLog("Started instance with arguments: " + string.Join(" ", argz));

            System.Collections.Generic.List<string> Files = new System.Collections.Generic.List<string>();
            // Starts at 0, so the switch loop below scans every argument again, including the file
            // paths already imported.
            int i = 0;
            for (int j = 0; j < argz.Length; j++)
            {
                // Stops at the first argument starting with '-' or '/', or at once when the joined
                // argument string ends in .xlsm or .xlsx. For "a.sas7bdat b.csv -openfile c.txt",
                // `Files` gets a.sas7bdat and b.csv and the loop stops at "-openfile".
                if ((argz[j][0] == '-' || argz[j][0] == '/' || Path.GetExtension(string.Join(" ", argz)) == ".xlsm") || Path.GetExtension(string.Join(" ", argz)) == ".xlsx")
                    break;

                Files.Add(argz[j]);
            }

            // The leading files are imported together in one call.
            if (Files.Count > 0)
            {
                CoreVM.Instance.ImportFiles(Files.ToArray());
            }

            //| Argument | Parameter | Description |
            //|----------|-----------|-------------|
            //|"openfile"| path      |Open the file|
            //|"openfiles" | directory or file paths | Open the data files in a directory or the existing files given as arguments.
            //|"addopenentry"|---|Add to context menu|
            //|"rmvopenentry"|---|Remove from context menu|
            //|"setdefaultsas7bdat"|---|Set .sas7bdat files, all files opened with MidaLia Datasly|
            //|"setdefaultxpt"|---|Set SAS transport files (.xpt) files, all files opened with MidaLia Datasly|

            for (; i < argz.Length; i++)
            {
                // A trailing "silent" is cut off before matching, for example "-openfilesilent"
                // becomes "-openfile". The array is changed in place.
                if (argz[i].EndsWith("silent"))
                {
                    argz[i] = argz[i].Substring(0, argz[i].Length - 6);
                }

                // Matching is case-insensitive and unknown arguments are ignored. Cases that take
                // a parameter read `argz[i + 1]` without advancing `i`, so the parameter is also
                // visited on its own later and matches nothing unless it looks like an option.
                switch (argz[i].ToLower())
                {
                    case "-openfile":
                        WriteToLog("Opening file in terminal");

                        if (Path.GetExtension(argz[i + 1]).ToLower() == ".csv" || Path.GetExtension(argz[i + 1]).ToLower() == ".txt")
                        {
                            string[] argLower = argz.Select(s => s.ToLower()).ToArray();
                            char Delimiter = '\0';
                            bool Header = false;
                            // Scans the whole argument list, not just the part after the file.
                            // `-delimiter` takes its next argument, lowercased, as the delimiter;
                            // `Convert.ToChar` throws unless that argument is exactly one
                            // character. `-hasheader` sets the header flag. Without them the
                            // delimiter stays '\0' and the header flag false.
                            for (int z = 0; z < argLower.Count(); z++)
                            {
                                if (argLower[z] == "-delimiter")
                                    Delimiter = Convert.ToChar(argLower[z + 1]);

                                if (argLower[z] == "-hasheader")
                                    Header = true;
                            }

                            CoreVM.Instance.Delimiter = Delimiter;
                            CoreVM.Instance.HasHeader = Header;
                        }
                        else if (Path.GetExtension(argz[i + 1]).ToLower() == ".rdata")
                        {
                            // For .rdata files, the presence of `-alldata` anywhere in the
                            // argument list sets `AllData`.
                            WriteToLog("File is Rdata file");

                            string[] argLower = argz.Select(s => s.ToLower()).ToArray();
                            bool AllData = false;
                            for (int z = 0; z < argLower.Count(); z++)
                            {
                                if (argLower[z] == "-alldata")
                                    AllData = true;
                            }

                            WriteToLog(string.Format("AllData value is: {0}", AllData));
                            WriteToLog("File to load is: " + argz[i + 1]);
                            CoreVM.Instance.AllData = AllData;
                        }

                        // The options for .csv, .txt and .rdata files are stored on `CoreVM`
                        // before this import call.
                        CoreVM.Instance.ImportFiles(argz[i + 1]);
                        break;

                    case "-openfiles":
                        // A path that exists as a directory and has no extension is expanded into
                        // its top-level files ending in sas7bdat, csv or txt, compared
                        // case-insensitively. A directory whose name has a dot falls into the next
                        // branch.
                        if ((Directory.Exists(argz[i + 1]) && !Path.HasExtension(argz[i + 1])))
                        {
                            var files = Directory.EnumerateFiles(argz[i + 1]).Where(file => file.ToLower().EndsWith("sas7bdat") || file.ToLower().EndsWith("csv") || file.ToLower().EndsWith("txt")).ToArray();
                            CoreVM.Instance.ImportFiles(files);
                        }
                        else if(Path.HasExtension(argz[i + 1]))
                        {
                            List<string> validFiles = new List<string>();
                            // Imports every argument in the whole list that has an extension and
                            // exists as a file, not only the one after `-openfiles`.
                            for (int z = 0; z < argz.Length; z++)
                            {
                                if (Path.HasExtension(argz[z]) && File.Exists(argz[z]))
                                    validFiles.Add(argz[z]);
                            }
                            CoreVM.Instance.ImportFiles(validFiles.ToArray());
                        }
                        break;

                    // Adds the context-menu entries for .xpt and .sas7bdat; `-rmvopenentry` below
                    // removes the same two.
                    case "-addopenentry":
                        AddOpenWithContextMenu(".xpt");
                        AddOpenWithContextMenu(".sas7bdat");

                        break;

                    case "-rmvopenentry":
                        RemoveOpenWithContextMenu(".xpt");
                        RemoveOpenWithContextMenu(".sas7bdat");

                        break;

                    case "-setdefaultsas7bdat":
                        Associate(".sas7bdat", null);

                        break;

                    case "-setdefaultxpt":
                        Associate(".xpt", null);

                        break;

                    // The next argument holds a serialized notification. `++i` consumes it, so it
                    // is not visited again.
                    case "-notiftest":
                        var notification = WebNotification.Deserialize(argz[++i]);
                        MainWindowVM.Instance.ShowNotification(notification);
                        break;
                }
            }
        }
        #endregion
        #region Write to log

        /// <summary>
        /// Appends one timestamped line to Log.txt in a subfolder of the temp directory. It returns
        /// silently when the folder cannot be created and ignores write failures, so logging never
        /// throws to callers.
        /// </summary>
        public static void WriteToLog(string Text)
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Datasly");
            if (!Directory.Exists(dir))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(dir);
                }
                catch (Exception)
                {
                    return;
                }
            }

            string Path = System.IO.Path.Combine(dir, "Log.txt");
            try
            {
                System.IO.File.AppendAllLines(Path, new string[] { DateTime.Now.ToString() + ": " + Text });
            }
            catch (Exception)
            {
                // failed to log?
            }
        }
        #endregion

        #region Registry stuff

        /// <summary>
        /// Associates the given extension with the current assembly, allowing all data files with a given extension to be open by Datasly.
        /// </summary>
        /// <param name="Extension">Extension to associate, for instance ".xpt" or ".sas7bdat".</param>
        /// <param name="Description">Description for file type. If null, automatically generated using the extension name.</param>
        public static void Associate(string Extension, string Description = null)
        {
            // A null or empty description is derived from the extension without its leading dot,
            // for example ".xpt" gives "XPT File".
            if (string.IsNullOrEmpty(Description))
            {
                var e = Extension[0] == '.' ? Extension.Remove(0, 1) : Extension;
                Description = string.Format("{0} File", e.ToUpper());
            }

            // The ProgID comes from `CreateProgID`, for example ".xpt" gives "xptfile", and the
            // association points at `ExecPath`.
            RegistryController.AssociateExtension(CreateProgID(Extension),
                                                  Extension,
                                                  ExecPath,
                                                  Description,
                                                  null, // use default
                                                  true); // add opentowith
        }

        /// <summary>
        /// Reverts all settings regarding the extension, accessible via explorer.
        /// </summary>
        /// <param name="Extension">Extension to dissociate, for instance ".xpt" or ".sas7bdat".</param>
        public static void Dissociate(string Extension)
        {
            // Only the extension is passed. `RegistryController` works out the rest.
            RegistryController.DissociateExtension(Extension); //The program ID is extracted from the extension
        }

        /// <summary>
        /// Checks if Datasly is associated with a given extension.
        /// </summary>
        /// <param name="Extension">Extension to check for.</param>
        public static bool IsAssociated(string Extension)
        {
            // Associated means the extension's registered application resolves to the same full
            // path as `ExecPath`, and the user choice is either absent or equal to this program's
            // ProgID. For ".xpt", a user choice of "xptfile" passes, and any other ProgID fails.
            string Assoc = RegistryController.GetExtensionAppAssociation(Extension);
            string AssocUserChoice = RegistryController.GetUserChoice(Extension);

            if (string.IsNullOrEmpty(Assoc))
            {
                //Not associated with anything
                return false;
            }
            else
            {
                try
                {
                    //Get path to associated app
                    FileInfo fiAssoc = new FileInfo(Assoc);
                    // `FileInfo` normalizes both paths, so differing forms of the same path
                    // compare equal.
                    FileInfo exec = new FileInfo(ExecPath);

                    //Check if associated with us
                    return fiAssoc.FullName.Equals(exec.FullName) && (AssocUserChoice == null || AssocUserChoice == CreateProgID(Extension));
                }
                catch (ArgumentException)
                {
                    //We'll get here if the program associated has an invalid path
                    return false;
                }
            }
        }

        /// <summary>
        /// Asks Windows to add a new entry on an extension context menu in Explorer.
        /// </summary>
        public static void AddOpenWithContextMenu(string Extension)
        {
            // The command is the short form of the executable path followed by the quoted file
            // path.
            RegistryController.AddContextMenuEntry(
                CreateProgID(Extension),                        //Which file type to add the entry to
                OpenWithRegistryID,                             //Entry name: OpenWith
                "Open with MidaLia Datasly",     //Entry text.
                Extension,                                      //The Extension we are trying to create the context menu for.
                NativeMethods.GetShortPath(ExecPath) + " \"%1\"",  //Command Line to execute. %1 is replaced by the path to the file. Make sure it uses HKCR or other folder that doesn't require Admin priviledges.
                NativeMethods.GetShortPath(ExecPath)               //Path to the icon, here is it ourselves because we have many icons
            );
        }

        /// <summary>
        /// Checks whether our context menu entry exists.
        /// </summary>
        public static bool OpenWithContextMenuExists(string Extension)
        {
            // Any non-null entry returned for the shared entry name counts as present.
            object ContextMenu = RegistryController.GetContextMenuEntry(OpenWithRegistryID, Extension);

            return ContextMenu != null;
        }

        /// <summary>
        /// Asks Windows to remove the 'Open With' entry on an extension context menu in Explorer.
        /// </summary>
        public static void RemoveOpenWithContextMenu(string Extension)
        {
            RegistryController.RemoveContextMenuEntry(OpenWithRegistryID, Extension);
        }

        /// <summary>
        /// Asks Windows to add a new entry on an extension context menu in Explorer.
        /// </summary>
        public static void AddDirectoryOpenWithContextMenu(string Extension)
        {
            // The command adds `-openfiles` before the folder path, which the `-openfiles` case of
            // `HandleArguments` expands into the folder's data files.
            RegistryController.AddDirectoryContextMenuEntry(
                CreateProgID(Extension),                        //Which file type to add the entry to
                OpenWithRegistryID,                             //Entry name: OpenWith
                "Open data files in Datasly",    //Entry text.
                Extension,                                      //The Extension we are trying to create the context menu for.
                NativeMethods.GetShortPath(ExecPath) + " -openfiles \"%1\"",  //Command Line to execute. %1 is replaced by the path to the file. Make sure it uses HKCR or other folder that doesn't require Admin priviledges.
                NativeMethods.GetShortPath(ExecPath)               //Path to the icon, here is it ourselves because we have many icons
            );
        }

        /// <summary>
        /// Checks whether our directory context menu entry exists.
        /// </summary>
        public static bool DirectoryOpenWithContextMenuExists(string Extension)
        {
            object ContextMenu = RegistryController.GetDirectoryContextMenuEntry(OpenWithRegistryID, Extension);

            return ContextMenu != null;
        }

        /// <summary>
        /// Asks Windows to remove the 'Open With' entry on an extension context menu in Explorer.
        /// </summary>
        public static void RemoveDirectoryOpenWithContextMenu(string Extension)
        {
            RegistryController.RemoveDirectoryContextMenuEntry(OpenWithRegistryID, Extension);
        }

        /// <summary>
        /// Appends the base directory to the machine-level `PATH`, inserting a ';' when the current
        /// value does not already end with one. For example, "X;Y" becomes "X;Y;" followed by the
        /// base directory and ';'. Writing the machine scope needs administrator rights.
        /// </summary>
        public static void AddToEnvironmentalVariables()
        {
            var var = "PATH";
            var envVarTarget = EnvironmentVariableTarget.Machine;
            var path = Environment.GetEnvironmentVariable(var, envVarTarget);

            string newPath = null;

            if (path.Trim().Last() != ';')
            {
                // NOT LAST CHAR ';'
                newPath = path + ";" + AppDomain.CurrentDomain.BaseDirectory + ";";
            }
            else
            {
                // LAST CHAR IS ';'
                newPath = path + AppDomain.CurrentDomain.BaseDirectory + ";";
            }

            Environment.SetEnvironmentVariable(var, newPath, envVarTarget);
        }

        /// <summary>
        /// A plain substring test: true whenever the base directory text appears anywhere in the
        /// machine `PATH`.
        /// </summary>
        public static bool IsInEnvironmentalVariables()
        {
            var var = "PATH";
            var envVarTarget = EnvironmentVariableTarget.Machine;
            var path = Environment.GetEnvironmentVariable(var, envVarTarget);

            if(path.Contains(AppDomain.CurrentDomain.BaseDirectory))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Removes only the exact form that `AddToEnvironmentalVariables` writes, the base
        /// directory followed by ';'. Every occurrence of that form is removed.
        /// </summary>
        public static void RemoveFromEnvironmentalVariables()
        {
            var var = "PATH";
            var envVarTarget = EnvironmentVariableTarget.Machine;
            var path = Environment.GetEnvironmentVariable(var, envVarTarget);

            if (path.Contains(AppDomain.CurrentDomain.BaseDirectory))
            {
                var newPath = path.Replace(AppDomain.CurrentDomain.BaseDirectory + ";", "");
                Environment.SetEnvironmentVariable(var, newPath, envVarTarget);
            }
        }

        /// <summary>
        /// Generates a ProgID for a given Program, which associates the Program to a File Type.
        /// If the file extension is 'xpt', the generated ProgID would be 'xptfile'.
        /// </summary>
        private static string CreateProgID(string Extension)
        {
            // Drops exactly one leading character and appends "file", for example ".sas7bdat"
            // gives "sas7bdatfile".
            return string.Format("{0}file", new String(Extension.Skip(1).ToArray()));
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Triggers the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="PropName">Property whose value was changed.</param>
        protected void OnPropertyChanged(string PropName)
        {
            // The event is raised only when there are subscribers, which avoids invoking a null
            // delegate.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(PropName));
            }
        }

        #endregion
    }
}
