/*
 * Downloads a zipped installer package to the temp folder, extracts it and starts its setup
 * program, then shuts the application down. Download drives the sequence: a progress window
 * follows the HTTP download through ProgressChanged callbacks, UnzipFile unpacks the archive, and
 * LaunchInstaller starts setup.exe. Every step builds its paths from DownloadPath plus the same
 * fixed archive name, so the zip, the extracted folder and the setup path must stay in step.
 * ProcessExited removes the zip and the folder when the launched setup exits.
 */
using System;
using System.Net;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.IO.Compression;
using Data_Viewer.Extensions;
using ProgressForm;
using CommonWPF.Views.Messages;

namespace Data_Viewer.Downloads {
    public class SASProvidersForOLEDB {
        public string DownloadLink = "https://downloads.example/sasoledbweb__94210__win__xx__web__1.zip";
        /// <summary>
        /// Folder shared by the download, the extraction, the installer launch and the cleanup.
        /// </summary>
        public string DownloadPath = Path.GetTempPath();

        public async void Download() {
            var progress = new ProgressFormWPF.MainWindow();
            progress.AllowCancel = false;
            progress.Initialize("Preparing download..", false, "SAS Providers for OLE DB");
            progress.Indeterminate = true;

            string downloadFileUrl = this.DownloadLink;
            // Path.GetFullPath normalises the joined temp path and file name into one absolute
            // path.
            string destinationFilePath = Path.GetFullPath(this.DownloadPath + "\\sasoledbweb__94210__win__xx__web__1.zip");

            using (var client = new HttpClientDownloadWithProgress(downloadFileUrl, destinationFilePath)) {
                client.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) => {
                    // The first progress report ends the indeterminate "Preparing" state.
                    progress.Indeterminate = false;
                    var progressPercentageInt = Convert.ToInt32(progressPercentage);
                    // Cancelling is skipped once 100% is reached, because the download has
                    // finished and only unzipping remains.
                    if (progress.IsCancelled && progressPercentageInt != 100) {
                        progress.UpdateProgress(progressPercentageInt, "Cancelling download..");
                        client.CancelDownload();
                        progress.CloseProgressWindow();
                    }
                    else {
                        progress.UpdateProgress(progressPercentageInt, string.Format("Downloading SAS Providers for OLE DB: {0}% - {1} MB / {2} MB", progressPercentageInt, totalBytesDownloaded / 1000000, totalFileSize / 1000000));
                        // At 100% the bar goes back to indeterminate, since extraction reports no
                        // progress of its own.
                        if (progressPercentageInt == 100) {
                            progress.UpdateProgress(100, "Unzipping SAS Providers for OLE DB..");
                            progress.Indeterminate = true;
                        }
                    }
                };

                try {
                    await client.StartDownload();
                }
                catch (Exception e) {
                    // no internet connection
                    if (e.Message.Contains("An error occurred while sending the request")) {
                        if (!client.CheckForInternetConnection()) {
                            var options = new string[] { "Download", "OK" };
                            int res = MessageDialog.Show("Opening SAS Data", null, string.Format("Unable to connect to the internet to download the SAS Providers for OLE DB. You can try again once you've established an internet connection, or you can install manually it by clicking the \"Download\" button to take you to the official SAS website. You will need to create a free user account to download the required file."), options);
                            // Index 0 is the first option, "Download", which opens the manual
                            // download page in the browser.
                            if (res == 0) {
                                System.Diagnostics.Process.Start("https://support.sas.com/downloads/browse.htm?fil=0&cat=64");
                            }
                        }
                    }
                    progress.CloseProgressWindow();
                    return;
                }
            }

            // Runs after the using block has disposed the client, so the download is complete
            // before extraction starts.
            await UnzipFile(this.DownloadPath + "\\sasoledbweb__94210__win__xx__web__1.zip", this.DownloadPath + "\\sasoledbweb__94210__win__xx__web__1");
            progress.CloseProgressWindow();

            // Blocks until the user dismisses it, so the installer starts only after that.
            MessageBox.Show("After SAS has completed installing, you can re-execute Datasly to open SAS data sets.");
            this.LaunchInstaller();
        }

        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs args, FormProgress progress) {
            progress.UpdateProgress(args.ProgressPercentage, string.Format("Downloading SAS Providers for OLE DB: {0}% - {1} bytes of {2}", args.ProgressPercentage, args.BytesReceived/1000, args.TotalBytesToReceive/1000));
        }

        private async Task UnzipFile(string zipPath, string extractPath) {
            ZipArchive archive = ZipFile.OpenRead(zipPath);
            await archive.ExtractToDirectoryAsync(extractPath, true);
        }

        private void LaunchInstaller() {
            var process = new System.Diagnostics.Process();
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();

            // Exited is raised only because EnableRaisingEvents is set to true before Start.
            process.Exited += this.ProcessExited;

            try {
                startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                // Setup is run from inside the extracted folder, while the working directory stays
                // the temp folder.
                startInfo.FileName = this.DownloadPath + "\\sasoledbweb__94210__win__xx__web__1\\setup.exe";
                startInfo.WorkingDirectory = this.DownloadPath;

                process.EnableRaisingEvents = true;
                process.StartInfo = startInfo;
                process.Start();

                // Shuts the application down as soon as setup has started.
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex) {
                // A failure to start setup leaves the application running and reports the
                // exception message.
                MessageBox.Show("An error has been encountered trying to launch setup.exe" + "\n" + ex.Message);
            }
        }

        internal void ProcessExited(object sender, EventArgs e) {
            // Each deletion is checked first and any exception is swallowed, so cleanup never
            // throws from the Exited callback.
            if (File.Exists(this.DownloadPath + "\\sasoledbweb__94210__win__xx__web__1.zip")) {
                try { File.Delete(this.DownloadPath + "\\sasoledbweb__94210__win__xx__web__1.zip"); } catch { }
            }
            if (Directory.Exists(this.DownloadPath + "\\sasoledbweb__94210__win__xx__web__1")) {
                try { Directory.Delete(this.DownloadPath + "\\sasoledbweb__94210__win__xx__web__1"); } catch { }
            }
        }
    }
}
