/*
 * Finds a local SAS installation and drives it in two ways: interactive sessions through the
 * sasoact executable, called with action, datatype and filename arguments, and batch runs of
 * sas.exe with -sysin. Code strings are first written to temp .sas files, and SAS is given a small
 * caller file that %includes them. For batch runs, SASExecution polls the log file on a timer. It
 * raises SASExecutionEnd when SASLogIsCompleted reports the run as finished or a wait limit is
 * reached, and the event data can kill child processes of the batch process. Log writes diagnostic
 * lines to the desktop only when that is turned on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Resources;
using System.Text;
using System.Timers;
using System.Windows.Forms;

namespace SAS
{ 
    public class CsSASOpen
    {
        #region SAS Session
        /// <summary>
        /// Returns the first sasoact path that exists, trying the given install folder first and
        /// then fixed install locations in order, newest release first. When none exists it returns
        /// an empty string, which the callers treat as no SAS found.
        /// </summary>
        internal static string GetSASOACTLOC(string defaultinstallfolder = "")
        {
            string sOACTLOC = string.Empty;
            if (defaultinstallfolder.Length > 0 && File.Exists(defaultinstallfolder + @"\core\sasexe\sasoact.exe"))
                sOACTLOC = defaultinstallfolder + @"\core\sasexe\sasoact.exe";
            else if (File.Exists(@"C:\Program Files\SASHome3\SASFoundation\9.4\core\sasexe\sasoact.exe"))
                sOACTLOC = @"C:\Program Files\SASHome3\SASFoundation\9.4\core\sasexe\sasoact.exe";
            else if (File.Exists(@"C:\Program Files\SASHome\x86\SASFoundation\9.4\core\sasexe\SASOACT.EXE"))
                sOACTLOC = @"C:\Program Files\SASHome\x86\SASFoundation\9.4\core\sasexe\SASOACT.EXE";
            else if (File.Exists(@"C:\Program Files\SASHome\SASFoundation\9.4\core\sasexe\sasoact.exe"))
                sOACTLOC = @"C:\Program Files\SASHome\SASFoundation\9.4\core\sasexe\sasoact.exe";
            else if (File.Exists(@"C:\Program Files\SAS\SASFoundation\9.3\core\sasexe\SASOACT.EXE"))
                sOACTLOC = @"C:\Program Files\SAS\SASFoundation\9.3\core\sasexe\SASOACT.EXE";
            else if (File.Exists(@"C:\Program Files\SAS\SASFoundation\9.3(32-bit)\core\sasexe\SASOACT.EXE"))
                sOACTLOC = @"C:\Program Files\SAS\SASFoundation\9.3(32-bit)\core\sasexe\SASOACT.EXE";
            else if (File.Exists(@"C:\Program Files\SAS\SASFoundation\9.3(64-bit)\core\sasexe\SASOACT.EXE"))
                sOACTLOC = @"C:\Program Files\SAS\SASFoundation\9.3(64-bit)\core\sasexe\SASOACT.EXE";
            else if (File.Exists(@"C:\Program Files\SASHome\SASFoundation\9.3\core\sasexe\SASOACT.EXE"))
                sOACTLOC = @"C:\Program Files\SASHome\SASFoundation\9.3\core\sasexe\SASOACT.EXE";
            else if (File.Exists(@"C:\Program Files\SASHome\SASFoundation\9.3(32-bit)\core\sasexe\SASOACT.EXE"))
                sOACTLOC = @"C:\Program Files\SASHome\SASFoundation\9.3(32-bit)\core\sasexe\SASOACT.EXE";
            else if (File.Exists(@"C:\Program Files\SASHome\SASFoundation\9.3(64-bit)\core\sasexe\SASOACT.EXE"))
                sOACTLOC = @"C:\Program Files\SASHome\SASFoundation\9.3(64-bit)\core\sasexe\SASOACT.EXE";
            else if (File.Exists(@"C:\Program Files\SASHome\x86\SASFoundation\9.3\core\sasexe\SASOACT.EXE"))
                sOACTLOC = @"C:\Program Files\SASHome\x86\SASFoundation\9.3\core\sasexe\SASOACT.EXE";
            else if (File.Exists(@"C:\Program Files\SAS\SASFoundation\9.2\core\sasexe\SASOACT.EXE"))
                sOACTLOC = @"C:\Program Files\SAS\SASFoundation\9.2\core\sasexe\SASOACT.EXE";
            else if (File.Exists(@"C:\Program Files\SAS\SASFoundation\9.2(32-bit)\core\sasexe\SASOACT.EXE"))
                sOACTLOC = @"C:\Program Files\SAS\SASFoundation\9.2(32-bit)\core\sasexe\SASOACT.EXE";
            else if (File.Exists(@"C:\Program Files\SAS\SASFoundation\9.2(64-bit)\core\sasexe\SASOACT.EXE"))
                sOACTLOC = @"C:\Program Files\SAS\SASFoundation\9.2(64-bit)\core\sasexe\SASOACT.EXE";
            else if (File.Exists(@"C:\Program Files\SAS\SAS\SASFoundation\9.2\core\sasexe\SASOACT.EXE"))
                sOACTLOC = @"C:\Program Files\SAS\SAS\SASFoundation\9.2\core\sasexe\SASOACT.EXE";
            else if (File.Exists(@"C:\Program Files\SAS\SAS\SASFoundation\9.2(32-bit)\core\sasexe\SASOACT.EXE"))
                sOACTLOC = @"C:\Program Files\SAS\SAS\SASFoundation\9.2(32-bit)\core\sasexe\SASOACT.EXE";
            else if (File.Exists(@"C:\Program Files\SAS\SAS\SASFoundation\9.2(64-bit)\core\sasexe\SASOACT.EXE"))
                sOACTLOC = @"C:\Program Files\SAS\SAS\SASFoundation\9.2(64-bit)\core\sasexe\SASOACT.EXE";

            return sOACTLOC;
        }

        public static string CreateTempProgram(string code, string tempfilename = "SAS_temp.sas")
        {
            // GetTempPath ends with a directory separator, so the name is appended directly; an
            // existing file of that name is overwritten.
            string templocation = Path.GetTempPath() + tempfilename;

            StreamWriter sw = new StreamWriter(templocation, false, Encoding.Default);
            sw.Write(code);
            sw.Close();

            return templocation;
        }

        /// <summary>
        /// ExecuteCodeInSASSession uses this overload to write the small caller program that
        /// %includes the real code file.
        /// </summary>
        public static string CreateTempProgram(string code, string temppath, string tempfilename = "SAS_caller.sas")
        {
            string templocation = Path.GetTempPath() + tempfilename;
            StreamWriter sw = new StreamWriter(templocation, false, Encoding.Default);
            sw.Write(code);
            sw.Close();

            return templocation;
        }

        /// <summary>
        /// Submits code to an interactive SAS session and blocks until the sasoact process exits.
        /// It shows a message and returns false when no sasoact is found or any step throws.
        /// </summary>
        public static bool ExecuteCodeInSASSession(string code, string tempfilename = "SAS_temp.sas", string defaultsaspath = "")
        {
            string SASOACTLOC = string.Empty;

            try
            {
                SASOACTLOC = CsSASOpen.GetSASOACTLOC(defaultsaspath);
                if (SASOACTLOC.Length > 0)
                {
                    Process processSCLManager = new Process();
                    processSCLManager.StartInfo.FileName = SASOACTLOC;

                    // The code file and the caller file need different names, because the caller's
                    // %include points at the code file; passing "SAS_caller.sas" as tempfilename
                    // would overwrite the code with the include line.
                    string tempbrowse = CreateTempProgram(code, tempfilename);

                    string tempcaller = CreateTempProgram("%include \"" + tempbrowse + "\"; ", tempbrowse, "SAS_caller.sas");

                    // Arguments take the form " action=Submit datatype=SASFile
                    // filename="<temp>SAS_caller.sas"", with the path quoted so that spaces
                    // survive.
                    processSCLManager.StartInfo.Arguments = " action=Submit datatype=SASFile filename=\"" + tempcaller + "\"";
                    // A progid is added only when the path contains a 9.2 or 9.3 folder and the
                    // matching class is registered under HKEY_CLASSES_ROOT, so that sasoact
                    // targets that release; otherwise no progid is passed.
                    if (SASOACTLOC.Contains(@"\9.2\") && Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("SAS.Application.902") != null)
                        processSCLManager.StartInfo.Arguments += " progid=SAS.Application.902";
                    else if (SASOACTLOC.Contains(@"\9.3\") && Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("SAS.Application.903") != null)
                        processSCLManager.StartInfo.Arguments += " progid=SAS.Application.903";

                    processSCLManager.Start();

                    processSCLManager.WaitForExit();
                }
                else
                {
                    Message.InfoMessage("Please define location of SAS installation folder in ClinXPORT settings, and execute command again.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Message.InfoMessage("An error has occurred when trying to submit code to SAS, please be sure that SAS installation folder is " + SASOACTLOC +
                    ". If not, please select correct path in ClinXPORT settings.");
                return false;
            }

            return true;
        }



        /// <summary>
        /// Shared worker for the Open, Submit and Browse actions. It builds the sasoact command
        /// line from action, datatype and filename, waits for the process to exit, and reports
        /// failure through a message box and a false result.
        /// </summary>
        private static bool OpenFileInSASSession(string filename, string action = "Open", string datatype = "SASFile", string defaultsaspath = "")
        {
            string SASOACTLOC = string.Empty;

            try
            {
                SASOACTLOC = GetSASOACTLOC(defaultsaspath);

                Process processSCLManager = new Process();

                if (SASOACTLOC.Length > 0)
                {
                    processSCLManager.StartInfo.FileName = SASOACTLOC;
                    processSCLManager.StartInfo.Arguments = " action=" + action + " datatype=" + datatype + " filename=\"" + filename + "\"";
                    // Checked in order: for a 9.4 path, SAS.Application.940 is preferred, and
                    // SAS.Application.904 is tried only when 940 is not registered.
                    if (SASOACTLOC.Contains(@"\9.2\") && Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("SAS.Application.902") != null)
                        processSCLManager.StartInfo.Arguments += " progid=SAS.Application.902";
                    else if (SASOACTLOC.Contains(@"\9.3\") && Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("SAS.Application.903") != null)
                        processSCLManager.StartInfo.Arguments += " progid=SAS.Application.903";
                    else if (SASOACTLOC.Contains(@"\9.4\") && Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("SAS.Application.940") != null)
                        processSCLManager.StartInfo.Arguments += " progid=SAS.Application.940";
                    else if (SASOACTLOC.Contains(@"\9.4\") && Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("SAS.Application.904") != null)
                        processSCLManager.StartInfo.Arguments += " progid=SAS.Application.904";

                    processSCLManager.Start();
                    processSCLManager.WaitForExit();

                }
                else
                {
                    Message.InfoMessage("Please define location of SAS installation folder in ClinXPORT settings, and execute command again.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Message.InfoMessage("An error has occurred when trying to submit code to SAS, please be sure that SAS installation folder is " + SASOACTLOC +
                ". If not, please select correct path in ClinXPORT settings.");
                return false;
            }

            return true;
        }

        public static bool ExecuteProgInSASSession(string filename, string defaultsaspath = "")
        {
            return OpenFileInSASSession(filename, "Submit", "SASFile", defaultsaspath);
        }

        public static bool OpenProgInSASSession(string filename, string defaultsaspath = "")
        {
            return OpenFileInSASSession(filename, "Open", "SASFile", defaultsaspath);
        }
        /// <summary>
        /// Convenience overload that discards the started process.
        /// </summary>
        public static bool ExecuteProgInBatch(string filename, string autoexecpath = "", string defaultsaspath = "", bool nolog = false, bool waitforend = false, string logpath = null)
        {
            Process batchprocess = null;
            return ExecuteProgInBatch(filename, out batchprocess, autoexecpath, defaultsaspath, nolog, waitforend, logpath);
        }
        /// <summary>
        /// Starts sas.exe in batch mode and, unless waitforend is true, returns as soon as the
        /// process has started. The process is handed back through batchprocess so that callers can
        /// pass it on to SASExecution.
        /// </summary>
        public static bool ExecuteProgInBatch(string filename, out Process batchprocess, string autoexecpath = "", string defaultsaspath = "", bool nolog = false, bool waitforend = false, string logpath = null)
        {
            batchprocess = null;
            string sassexe = string.Empty;

            // sas.exe is taken from defaultsaspath when it exists there; the fixed 9.4 path is
            // tried only when defaultsaspath is null or empty. A non-empty defaultsaspath without
            // sas.exe in it, or one made only of spaces, leaves sassexe empty, and the method
            // returns false.
            if (!string.IsNullOrWhiteSpace(defaultsaspath) && File.Exists(defaultsaspath + @"\sas.exe"))
                sassexe = defaultsaspath + @"\sas.exe";

            if (string.IsNullOrEmpty(defaultsaspath) && File.Exists(@"C:\Program Files\SASHome\x86\SASFoundation\9.4\sas.exe"))
                sassexe = @"C:\Program Files\SASHome\x86\SASFoundation\9.4\sas.exe";

            if (string.IsNullOrEmpty(sassexe))
            {
                Message.InfoMessage("Please define the path of SAS installation folder in application settings.");
                return false;
            }

            try
            {
                batchprocess = new Process();

                // SAS runs in the working directory, therefore set WorkingDirectory to avoid WORK area confliction
                FileInfo fi = new FileInfo(filename);
                batchprocess.StartInfo.WorkingDirectory = fi.DirectoryName;

                batchprocess.StartInfo.FileName = sassexe;
                // The script path is quoted so that a path with spaces reaches SAS as one
                // argument.
                batchprocess.StartInfo.Arguments = "-nologo -sysin \"" + filename + "\"";

                if (nolog)
                    batchprocess.StartInfo.Arguments += " -nolog";
                if (!string.IsNullOrEmpty(autoexecpath) && File.Exists(autoexecpath))
                {
                    batchprocess.StartInfo.Arguments += " -autoexec \"" + autoexecpath + "\"";
                }
                // With a log path, the listing output goes next to the log with the extension
                // swapped, e.g. "C:\run\job.log" gives "C:\run\job.lst"; a log path without an
                // extension just gets ".lst" appended.
                if (!string.IsNullOrEmpty(logpath))
                {
                    batchprocess.StartInfo.Arguments += " -log \"" + logpath + "\"";
                    FileInfo logFile = new FileInfo(logpath);
                    string lstfile = logpath.Substring(0, logpath.Length - logFile.Extension.Length) + ".lst";
                    batchprocess.StartInfo.Arguments += " -print \"" + lstfile + "\"";
                }

                batchprocess.Start();

                if (waitforend)
                    batchprocess.WaitForExit();
            }
            catch (Exception ex)
            {
                Message.InfoMessage("An error has occurred when executing command '\"" + sassexe + "\" \"" + filename + "\" -nologo" + "':\n" + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the "Path" value under the App Paths key for exeName in HKEY_LOCAL_MACHINE. It
        /// returns an empty string when the key is missing, and the exception message when the
        /// lookup throws.
        /// </summary>
        public static string GetAppPath(string exeName)
        {
            // These settings change the static log shared across the class; with desktop logging
            // off, the AddToLog calls below write nothing.
            log.CreateLogOnDesktop = false;
            log.FileName = "LogSASOpen.txt";

            try
            {
                Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
                hklm = hklm.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\" + exeName, false);
                if (hklm != null)
                {
                    log.AddToLog("Returned SAS Application path: " + hklm.GetValue("Path")?.ToString(), true);
                    return hklm.GetValue("Path").ToString();
                }
                else
                    return "";
            }
            catch (Exception ex)
            {
                log.AddToLog(ex.Message, true);
                return ex.Message;
            }
        }
        #endregion

        /// <summary>
        /// Static and shared, and GetAppPath reconfigures it on each call.
        /// </summary>
        public static Log log = new Log();
        /// <summary>
        /// Opens a dataset for browsing in an interactive SAS session. It first submits a LIBNAME
        /// for the dataset's folder, with nofmterr and a format search path on that library so that
        /// the table opens even when formats are missing, and then asks sasoact to Browse the file.
        /// </summary>
        public static bool OpenDatasetInSAS(string datasetpath, string defaultsaspath, string tempfilename = "SAS_temp.sas")
        {
            FileInfo datasetFile = new FileInfo(datasetpath);
            if (datasetpath.Length.Equals(0) || !datasetFile.Exists)
            {
                Message.InfoMessage("The dataset '" + datasetpath + "' cannot be opened because it doesn't exist.");
                return false;
            }

            CsSASOpen.ExecuteCodeInSASSession("LIBNAME INDATA '" + datasetFile.DirectoryName + "';\noptions nofmterr fmtsearch=(indata);", tempfilename, defaultsaspath);
            // The one-second pause gives the session time to run the LIBNAME before the Browse
            // request arrives.
            System.Threading.Thread.Sleep(1000);

            return CsSASOpen.OpenFileInSASSession(datasetpath, "Browse", "Data", defaultsaspath);
        }

        /// <summary>
        /// Decides whether a SAS log marks a finished run; a missing file always counts as not
        /// finished. FindSASNoteAtEnd reads the last 10 lines and needs both closing notes, each at
        /// the start of a line. FileNotUsed counts the run as finished once CsTools.FileIsUsed
        /// reports that the file is no longer in use.
        /// </summary>
        public static bool SASLogIsCompleted(string logpath, CsSASOpen.SasCompletionMethod method = CsSASOpen.SasCompletionMethod.FindSASNoteAtEnd)
        {
            if (!File.Exists(logpath)) return false;

            if (method==CsSASOpen.SasCompletionMethod.FindSASNoteAtEnd)
            {
                string linesatend = CsTools.ReadEndLines(logpath, 10, Encoding.Default, "\n");
                return (linesatend.Contains("\nNOTE: SAS Institute") && linesatend.Contains("\nNOTE: The SAS System used"));
            }
            else
                return !CsTools.FileIsUsed(logpath);
        }

        /// <summary>
        /// Tracks one batch run by polling its log file and counting waits, and raises
        /// SASExecutionEnd with the outcome; StartCheckingEndOfProcess starts the polling.
        /// </summary>
        public class SASExecution
        {
            /// <summary>
            /// Baseline write time: a log written before it counts as not yet created, and each
            /// tick that sees a newer time stores that time here.
            /// </summary>
            public DateTime LastWriteDateTime { get; set; }
            public string SASFilePath { get; set; }
            public string LogFilePath { get; set; }
            public System.Timers.Timer Timer { get; set; }
            private System.Threading.Timer timer2;
            /// <summary>
            /// NoWaitForLogCreated counts ticks spent waiting for a fresh log.
            /// NoWaitForLogCompleted counts ticks where the log was unchanged but not yet complete,
            /// and it resets whenever the log changes.
            /// </summary>
            public int NoWaitForLogCreated { get; set; }
            public int NoWaitForLogCompleted { get; set; }
            public Object Tag { get; set; }
            public SasCompletionMethod CheckSasEndMethod { get; set; }
            public Process BatchProcess { get; set; }

            public Log log = new Log();
            private bool intimertickevent = false;
            /// <summary>
            /// The log file name is fixed, and with createlogondesktop true the first entry
            /// overwrites any earlier desktop log, because that entry is written with append set to
            /// false.
            /// </summary>
            public SASExecution(string SASFilePath, string LogFilePath, DateTime LastWriteDateTime, object Tag, bool createlogondesktop=false, SasCompletionMethod checksasendmethod=SasCompletionMethod.FindSASNoteAtEnd, Process batchprocess=null)
            {
                log.FileName = "Log ClinSVN SAS execution.txt";
                this.SASFilePath = SASFilePath;
                this.LogFilePath = LogFilePath;
                this.LastWriteDateTime = LastWriteDateTime;
                log.CreateLogOnDesktop = createlogondesktop;
                this.NoWaitForLogCreated = 0;
                NoWaitForLogCompleted = 0;
                this.Tag = Tag;
                CheckSasEndMethod = checksasendmethod;
                BatchProcess = batchprocess;
                log.AddToLog("Initialization", false);
            }


            /// <summary>
            /// Polls every 2000 ms on a System.Timers.Timer without a synchronizing object, so the
            /// handler runs on a thread-pool thread and SASExecutionEnd subscribers are called on
            /// that thread.
            /// </summary>
            public void StartCheckingEndOfProcess()
            {
                try
                {
                    log.AddToLog("StartCheckingEndOfProcess - Create and execute timer", true);
                    Timer = new System.Timers.Timer();
                    Timer.Interval = 2000;
                    Timer.AutoReset = true;
                                       
                    Timer.Elapsed += Timer_Elapsed;

                    Timer.Enabled = true;
                    Timer.Start();
                    log.AddToLog("StartCheckingEndOfProcess - Timer started", true);
                }
                catch (Exception ex)
                {
                    log.AddToLog("StartCheckingEndOfProcess - Error: " + ex.Message, true);
                }
            }

            private void Timer_Elapsed(object sender, ElapsedEventArgs e)
            {
                TimerTickEvent(sender as System.Timers.Timer);
            }
            private void TimerTickEvent(System.Timers.Timer timer)
            {
                // Skips a tick while the previous one is still running, so overlapping ticks
                // return at once instead of repeating the checks.
                if (intimertickevent)
                    return;

                intimertickevent = true;

                try
                {
                    log.AddToLog("Timer Elapsed event", true);

                    FileInfo fi = new FileInfo(LogFilePath);
                    // Each tick falls into one of three cases: no fresh log yet, log unchanged
                    // since the last tick, or log changed. With a 2000 ms interval, more than 40
                    // waiting ticks (about 82 seconds) end the run as LogNotCreated.
                    if (!fi.Exists || fi.LastWriteTime < LastWriteDateTime)
                    {
                        this.NoWaitForLogCreated++;
                        log.AddToLog("Timer Tick event: Waiting for log file to be created, NoWaitForLogCreated=" + this.NoWaitForLogCreated.ToString(), true);

                        if (this.NoWaitForLogCreated > 40)
                        {
                            log.AddToLog("Timer stopped after waiting too long for the log file", true);
                            timer.Stop();

                            OnSASExecutionEnd(SASExecutionEndedEventArgs.ExecutionResult.LogNotCreated);
                        }
                    }
                    else if (fi.LastWriteTime == LastWriteDateTime)
                    {
                        // Completion is tested only when the write time matches the stored one,
                        // meaning the log has not been written for a full interval.
                        if (CsSASOpen.SASLogIsCompleted(LogFilePath, CheckSasEndMethod))
                        {
                            log.AddToLog("Timer Tick event: Log file is completed. Execution is finished.", true);

                            timer.Stop();

                            OnSASExecutionEnd(SASExecutionEndedEventArgs.ExecutionResult.EndOfExecution);
                        }
                        else
                        {
                            log.AddToLog("Timer Tick event: Log file has not changed, waiting longer, NoWaitForLogCompleted=" + this.NoWaitForLogCompleted.ToString(), true);
                            this.NoWaitForLogCompleted++;
                        }
                        // The counter is tested after it is incremented, so the 501st unchanged,
                        // incomplete tick (about 1000 seconds without a log write) ends the run as
                        // NotCompletlyCreated.
                        if (this.NoWaitForLogCompleted > 500)
                        {
                            log.AddToLog("Timer Tick event: Timer stopped after waiting to long that log file ends", true);
                            timer.Stop();

                            OnSASExecutionEnd(SASExecutionEndedEventArgs.ExecutionResult.NotCompletlyCreated);
                        }
                    }
                    else
                    {
                        // A changed log restarts the completion wait and becomes the new baseline,
                        // so a run whose log keeps changing does not reach the
                        // NoWaitForLogCompleted limit.
                        log.AddToLog("Timer Tick event: Log has been modified since last event", true);
                        this.NoWaitForLogCompleted = 0;

                        LastWriteDateTime = fi.LastWriteTime;
                    }
                }
                catch (Exception ex)
                {
                    log.AddToLog("Timer Tick event: Error: " + ex.Message, true);
                }

                // The flag is reset outside the try, so an exception in the checks still lets
                // later ticks run.
                intimertickevent = false;
            }



            public event SASExecutionEndedHandler SASExecutionEnd;
            /// <summary>
            /// Raises SASExecutionEnd with the file path, Tag, batch process and result; nothing
            /// happens when no handler is attached.
            /// </summary>
            protected void OnSASExecutionEnd(SASExecutionEndedEventArgs.ExecutionResult executionresult)
            {
                log.AddToLog("OnSASExecutionEnd: Fire SASExecutionEnd registered events", true);
                if (SASExecutionEnd != null)
                {
                    SASExecutionEndedEventArgs data = new SASExecutionEndedEventArgs(SASFilePath, Tag, BatchProcess, executionresult);
                    SASExecutionEnd(this, data);
                }
            }
            public delegate void SASExecutionEndedHandler(object sender, SASExecutionEndedEventArgs data);
            public class SASExecutionEndedEventArgs : EventArgs
            {
                public string SASFilePath { get; internal set; }
                public object Tag { get; internal set; }
                /// <summary>
                /// NA is the value used when no result is given.
                /// </summary>
                public enum ExecutionResult { EndOfExecution, LogNotCreated, NotCompletlyCreated, NA }
                public ExecutionResult SASExecutionResult = ExecutionResult.NA;
                public Process BatchProcess { get; set; }

                public SASExecutionEndedEventArgs(string SASFilePath, Object Tag, Process batchprocess=null, ExecutionResult sasexecutionresult = ExecutionResult.NA)
                {
                    this.SASFilePath = SASFilePath;
                    this.Tag = Tag;
                    this.BatchProcess = batchprocess;
                    this.SASExecutionResult = sasexecutionresult;
                }

                /// <summary>
                /// Runs a WMI query on Win32_Process to find processes whose parent is the batch
                /// process, and kills each one. Only direct children match. Errors for a single
                /// child, such as one that has already exited, are ignored, and so is a failed
                /// query.
                /// </summary>
                public void KillAnyChildProcesses()
                {
                    if (BatchProcess == null) return;

                    try
                    {
                        ManagementObjectSearcher mos = new ManagementObjectSearcher(string.Format("Select * From Win32_Process Where ParentProcessID={0}", BatchProcess.Id));
                        foreach (ManagementObject mo in mos.Get())
                        {
                            try
                            {
                                Process childprocess = Process.GetProcessById(Convert.ToInt32(mo["ProcessID"]));
                                if (childprocess != null)
                                    childprocess.Kill();
                            }
                            catch (Exception ex) { }
                        }
                    }
                    catch (Exception ex) { }
                }
            }
        }
        /// <summary>
        /// Chooses how SASLogIsCompleted decides that a run is over.
        /// </summary>
        public enum SasCompletionMethod { FileNotUsed, FindSASNoteAtEnd }
        public class Log
        {
            public bool CreateLogOnDesktop { get; set; }
            public string FileName { get; set; }

            /// <summary>
            /// Writes nothing unless CreateLogOnDesktop is set. Each call opens the desktop file,
            /// writes one timestamped line (appending or overwriting according to append) and
            /// closes it, and any I/O error is swallowed.
            /// </summary>
            public void AddToLog(string text, bool append=true)
            {
                try
                {
                    if (!CreateLogOnDesktop) return;
                    string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), FileName);
                    StreamWriter sw = new StreamWriter(path, append);
                    sw.WriteLine(DateTime.Now.ToString() + " - " + text);
                    sw.Close();
                }
                catch { }
            }
        }
    }
}
