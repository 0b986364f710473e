using System;
using Microsoft.Win32;
using System.Diagnostics;
namespace SAS {
    /// <summary>
    /// A class for working with SAS-related database connection libraries, which allow other software to communicate with the databases.
    /// <para>
    /// Current libraries:
    /// </para>
    /// <para>
    /// - OLE DB or MDAC (Microsoft Data Access Components)
    /// </para> 
    /// <para>
    /// - LDP (Local Data Provider)
    /// </para> 
    /// <remarks>
    /// Version 1.1.6.0
    /// </remarks>
    /// </summary>
    public static class Connection {
        /// <summary>
        /// Determines whether or not OLE DB (Microsoft Data Access Components) is currently installed on the system.
        /// </summary>
        /// <returns>Version number if installed, or an error message if not.</returns>
        public static string MDACVersion() {
            // Declared outside the try so the second lookup can use it. Every path that leaves it
            // unset returns first.
            string ClsId;
            try {
                //HKEY_CLASSES_ROOT\ADODB.Connection\CLSID
                object ADODBConn = Registry.ClassesRoot.OpenSubKey(name: "ADODB.Connection")
                                              .OpenSubKey(name: "CLSID")
                                              .GetValue(name: "");
                // OpenSubKey returns null for a missing key, so a missing key throws in the chain
                // above and lands in the catch. This check covers a key whose default value is
                // absent or empty.
                if (ADODBConn is null || ADODBConn.ToString().Length.Equals(obj: 0)) return "Not installed (cannot find HKCR\\ADODB.Connection\\CLSID key)";

                // The CLSID of the OLE DB connection
                ClsId = ADODBConn.ToString();
            } catch (Exception) { return "Not installed (cannot find HKCR\\ADODB.Connection\\CLSID key)"; }

            // A separate try so a failure here can report the CLSID that was found.
            try {
                //HKEY_CLASSES_ROOT\CLSID\{CLSID}\InprocServer32
                object InProcServer = Registry.ClassesRoot.OpenSubKey(name: "CLSID")
                                                 .OpenSubKey(ClsId)
                                                 .OpenSubKey(name: "InprocServer32")
                                                 .GetValue(name: "");
                if (InProcServer is null || InProcServer.ToString().Length.Equals(obj: 0)) return $@"Not installed (cannot find CLSID\{ClsId}\InprocServer32\ key)";

                // If the path names no existing file, the call throws and is reported with the
                // same missing-key message.
                return FileVersionInfo.GetVersionInfo(InProcServer.ToString()).FileVersion;
            } catch (Exception) { return $@"Not installed (cannot find CLSID\{ClsId}\InprocServer32\ key)"; }
        }

        /// <summary>
        /// Determines whether or not Local Data Provider (LDP) is currently installed on the system.
        /// </summary>
        /// <returns>Location of installation and version number if installed, or an error message if not.</returns>
        public static string LDPInstLocation() {
            string ClsId;
            // Same two-step lookup as MDACVersion: ProgID to CLSID, then CLSID to the server DLL
            // path.
            try {
                //HKEY_CLASSES_ROOT\sas.LocalProvider.1\CLSID
                object LDPCLSID = Registry.ClassesRoot.OpenSubKey(name: "sas.LocalProvider.1")
                                             .OpenSubKey(name: "CLSID")
                                             .GetValue("");
                if (LDPCLSID is null || LDPCLSID.ToString().Length.Equals(obj: 0)) return "Not installed (cannot find HKCR\\sas.LocalProvider.1\\CLSID key)";

                // The CLSID of LDP
                ClsId = LDPCLSID.ToString();
            } catch (Exception) { return "Not installed (cannot find HKCR\\sas.LocalProvider.1\\CLSID key)"; }

            try {
                //HKEY_CLASSES_ROOT\CLSID\{CLSID}\InprocServer32
                object InProcServer = Registry.ClassesRoot.OpenSubKey(name: "CLSID")
                                                 .OpenSubKey(ClsId)
                                                 .OpenSubKey(name: "InprocServer32")
                                                 .GetValue(name: "");
                if (InProcServer is null || InProcServer.ToString().Length.Equals(obj: 0)) return $@"Not installed (cannot find CLSID\{ClsId}\InprocServer32\ key)";

                // The result is the DLL path with its file version in parentheses, as "path
                // (version)".
                return InProcServer + " (" + FileVersionInfo.GetVersionInfo(InProcServer.ToString()).FileVersion + ")";
            } catch (Exception) { return $@"Not installed (cannot find CLSID\{ClsId}\InprocServer32\ key)"; }
        }

        /// <summary>
        /// Open LDP connection test window.
        /// </summary>
        public static void TestConnection() {
            // Show opens the window without waiting, so this method returns while the window stays
            // open.
            frmTestConnection Conn = new();
            Conn.Show();
        }
    }
}
