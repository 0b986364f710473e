/*
 * Backs a feedback form. It collects the user's name, email, message and chosen file paths. On
 * submit it first uploads the files as one multipart POST, then posts a Feedback record that
 * carries the file paths joined with "**". When both an Exception and a Ticket were passed in, it
 * posts those as well. Name and Email are prefilled from the main window's account at
 * construction. The Sending, Sent, UploadStatus, FileCount and Placeholder setters raise
 * PropertyChanged so bound controls can follow progress.
 */
using System;
using System.Net;
using System.Net.Http;
using CommonWPF.Views.Windows;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Data_Viewer.Web;
using Data_Viewer.Commands;
using System.Linq;
using System.IO;
using Exception = Data_Viewer.Web.Exception;
using Data_Viewer.ViewModels.Windows;

namespace Data_Viewer.ViewModels {
    class FeedbackVM : INotifyPropertyChanged {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Feedback { get; set; }
        /// <summary>
        /// Holds the outcome of the last upload attempt: empty after a successful upload, otherwise
        /// a message naming an oversized file, a rejected extension, a failed response or the
        /// caught exception's text.
        /// </summary>
        public string UploadStatus {
            get {
                return _uploadStatus;
            }
            set {
                _uploadStatus = value;
                OnPropertyChanged("UploadStatus");
            }
        }
        private string _uploadStatus;
        /// <summary>
        /// Amount of File in the filelist
        /// </summary>
        public int FileCount {
            get {
                return _fileCount;
            }
            set {
                _fileCount = value;
                OnPropertyChanged("FileCount");
            }
        }
        /// <summary>
        /// Set to true when Submit starts uploading, and cleared when the upload fails or when all
        /// three posts have finished.
        /// </summary>
        private bool _sending;
        public bool Sending {
            get {
                return _sending;
            }
            set {
                _sending = value;
                OnPropertyChanged("Sending");
            }
        }
        /// <summary>
        /// Set to true just before Submit shows the thank-you message and closes the window.
        /// </summary>
        private bool _sent;
        public bool Sent {
            get {
                return _sent;
            }
            set {
                _sent = value;
                OnPropertyChanged("Sent");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        //Files that need to be uploaded
        List<string> Files = new List<string>();
        //Representation of FileCount
        private int _fileCount = 0;
        /// <summary>
        /// Default hint text; the three-argument constructor replaces it with the caller's text.
        /// </summary>
        private string _placeholder = "Your feedback..";
        public string Placeholder {
            get {
                return _placeholder;
            }
            set {
                _placeholder = value;
                OnPropertyChanged("Placeholder");
            }
        }
        /// <summary>
        /// Exceptions sent from the exception window
        /// </summary>
        private Exception Exception { get; set; }
        /// <summary>
        /// Tickets sent from the exception window
        /// </summary>
        private Ticket Ticket { get; set; }

        /// <summary>
        /// Used for plain feedback: Exception and Ticket stay null, so Submit stops after the
        /// feedback post. Name and Email come from the main window's account trimmed of spaces, and
        /// become null when the account value is null or empty.
        /// </summary>
        public FeedbackVM() {
            _sending = false;
            Sending = false;
            Name = !String.IsNullOrEmpty(MainWindowVM.Instance.LanririoAccount.FullName) ? MainWindowVM.Instance.LanririoAccount.FullName.Trim(' ') : null;
            Email = !String.IsNullOrEmpty(MainWindowVM.Instance.LanririoAccount.Email) ? MainWindowVM.Instance.LanririoAccount.Email.Trim(' ') : null;
        }

        /// <summary>
        /// Used when an error is being reported: the Exception and Ticket are kept so Submit also
        /// posts them, and the caller's text replaces the default placeholder.
        /// </summary>
        public FeedbackVM(string Placeholder, Data_Viewer.Web.Exception Exception, Data_Viewer.Web.Ticket Ticket) {
            this.Exception = Exception;
            this.Ticket = Ticket;
            _sending = false;
            Sending = false;
            Name = !String.IsNullOrEmpty(MainWindowVM.Instance.LanririoAccount.FullName) ? MainWindowVM.Instance.LanririoAccount.FullName.Trim(' ') : null;
            Email = !String.IsNullOrEmpty(MainWindowVM.Instance.LanririoAccount.Email) ? MainWindowVM.Instance.LanririoAccount.Email.Trim(' ') : null;
            _placeholder = Placeholder;
            this.Placeholder = Placeholder;
        }


        private ICommand _submitCommand;
        /// <summary>
        /// Submits a feedback report by the user to the developer to inform about a bug or just general feedback 
        /// </summary>
        public ICommand SubmitCommand {
            get {
                // Created once and cached. The command parameter must be the ChromeWindow hosting
                // the form, because Submit casts it and closes it.
                return _submitCommand ?? (_submitCommand = new ExecuteCommands(param => Submit(param), true));
            }
        }
        /// <summary>
        /// Does nothing when Feedback is null or empty. Files upload first, and the Feedback record
        /// is posted only after the upload call returned success, so a record is never posted for
        /// files whose upload was rejected.
        /// </summary>
        private async void Submit(object Window) {
            ChromeWindow callingWindow = (ChromeWindow)Window;
            if (!string.IsNullOrEmpty(Feedback)) {
                _sending = true;
                Sending = true;
                if (!await Upload(Files)) {
                    // Reset so that the user can send again once the files are mended.
                    Sending = false;
                    return;
                }
                HttpClient client = new HttpClient();

                Feedback feedback = new Feedback();
                feedback.Name = Name;
                feedback.Email = Email;
                feedback.Date = DateTime.Now;
                feedback.UserMessage = Feedback;

                if (Exception != null) feedback.Message = Exception.Message;
                if (Exception != null) feedback.Stacktrace = Exception.StackTrace;

                // Example: files C:\a.txt and C:\b.log give "C:\a.txt**C:\b.log"; an empty list
                // gives an empty string.
                string filestring = String.Join("**", Files);
                feedback.Files = filestring;

                bool feedbackResult = await FeedbackFunctions.PostFeedback(client, feedback);

                // Without both an Exception and a Ticket there is nothing more to post, so the
                // window closes here whatever feedbackResult holds.
                if (Exception == null || Ticket == null) {
                    _sent = true;
                    Sent = true;
                    MessageBox.Show("Thank you for your feedback.");
                    callingWindow.Close();
                    return;
                }
                // Each post gets its own HttpClient, and the exception post and the ticket post
                // run one after the other.
                HttpClient exceptionClient = new HttpClient();
                bool exceptionResult = await ExceptionFunctions.PostException(exceptionClient, Exception);

                HttpClient ticketClient = new HttpClient();
                bool ticketResult = await TicketFunctions.PostTicket(ticketClient, Ticket);


                // Reset as API calls are finished to allow for retrying
                _sending = false;
                Sending = false;

                // Check if com was succesfull
                if (feedbackResult && exceptionResult && ticketResult) {
                    _sent = true;
                    Sent = true;
                }



                // Close parent
                if (Sent) {
                    MessageBox.Show("Thank you for your feedback.");
                    callingWindow.Close();
                }
            }
        }

        private ICommand _uploadCommand;
        /// <summary>
        /// Uploads files in combination with Feedback
        /// </summary>
        public ICommand UploadCommand {
            get {
                // The command parameter is ignored; the browse starts from the desktop folder and
                // hands the selection to UploadFiles.
                return _uploadCommand ?? (_uploadCommand = new ExecuteCommands(param => OpenFileBrowser(), true));
            }
        }
        /// <summary>
        /// BrowseFileCommand gets a pattern matching every file and UploadFiles as its callback,
        /// and is executed with the desktop folder path as its parameter.
        /// </summary>
        private void OpenFileBrowser() {
            object Target = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            BrowseFileCommand browse = new BrowseFileCommand("*.*", null, UploadFiles);
            browse.Execute(Target);
        }
        /// <summary>
        /// Replaces the pending list instead of appending to it, and updates FileCount for the
        /// view. No file is opened or checked here; checks happen in Upload.
        /// </summary>
        public void UploadFiles(params string[] Files) {
            this.Files = Files.ToList();
            _fileCount = this.Files.Count();
            FileCount = this.Files.Count();
        }
        /// <summary>
        /// Uploads the list of files
        /// </summary>
        /// <param name="files"></param>
        /// <returns>True if the Upload succeeded and returns false if it encountered an exception or other error</returns>
        private async System.Threading.Tasks.Task<bool> Upload(List<string> files) {
            // An empty selection counts as success, so Submit goes straight on to the feedback
            // post.
            if (files.Count == 0) {
                return true;
            }
            HttpRequestMessage request = new HttpRequestMessage();
            MultipartFormDataContent multiPartContent = new MultipartFormDataContent();
            // Security measurement else website cannot be accessed
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            try {
                // Files are checked in list order and the loop stops at the first failure, so
                // later files are never opened. Each accepted file is added under the same form
                // field name "file", with its own file name.
                foreach (string file in files) {
                    FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read);
                    // The limit is 1,000,000 bytes: a 1,000,001-byte file is rejected, and a file
                    // of exactly 1,000,000 bytes passes.
                    if (fileStream.Length > 1000000) {
                        _uploadStatus = System.IO.Path.GetFileName(file) + " is larger than the limit 10MB";
                        UploadStatus = System.IO.Path.GetFileName(file) + " is larger than the limit 10MB";
                        return false;
                    }
                    // Only the extensions ".exe" and ".dll" are rejected, compared exactly as
                    // written.
                    if (System.IO.Path.GetExtension(file) == ".exe" || System.IO.Path.GetExtension(file) == ".dll") {
                        _uploadStatus = "Unsupported file type chosen (.exe, .dll)";
                        UploadStatus = "Unsupported file type chosen (.exe, .dll)";
                        return false;
                    }
                    string name = Path.GetFileName(file);
                    multiPartContent.Add(new StreamContent(fileStream), "file", name);
                }

                request.Method = HttpMethod.Post;
                request.Content = multiPartContent;
                request.RequestUri = new Uri("https://www.feedback-upload.example/api/uploading/");
                bool noerror = true;
                HttpClient httpClient = HttpClientFactory.Create();
                // The continuation records the response outcome in noerror. If the send itself
                // fails, reading task.Result throws, and the exception reaches the catch below.
                await httpClient.SendAsync(request).ContinueWith(task => {
                    if (task.Result.IsSuccessStatusCode) {
                        _uploadStatus = "";
                        UploadStatus = "";
                    } else {
                        _uploadStatus = "Unable to upload file";
                        UploadStatus = "Unable to upload file";
                        noerror = false;
                    }
                });
                return noerror;
            } catch (System.Exception ex) {
                _uploadStatus = ex.Message;
                UploadStatus = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Called by each notifying setter with the property's name as a string.
        /// </summary>
        protected void OnPropertyChanged(string PropName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }
    }
}
