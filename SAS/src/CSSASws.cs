/*
 * Collects SAS code in a buffer while recording is on, then writes it out as a .sas file with CRLF
 * line endings. The file goes either to a fixed temp path and is opened at once, or to a path the
 * user picks in a save dialog. BeginRecordSASProg must run first: it clears the buffer and turns
 * recording on. Until then, or after StopRecordingProgram, AddCodeToRecordedProg ignores its
 * input.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Diagnostics;

namespace SAS
{
    public class CSSASws
    {
        private string _workingdirectory = string.Empty;
        public StringBuilder sbSAScode = new StringBuilder();
        private bool recordSASprog = false;
        private bool breaklinesaftersemicolon = true;
        private bool breakaftercodeblocks = true;
        private SaveFileDialog sfd = null;

        public void BeginRecordSASProg(bool breakaftersemicolon, bool breakafterblocks)
        {
            breaklinesaftersemicolon = breakaftersemicolon;
            breakaftercodeblocks = breakafterblocks;

            // Starting a recording throws away any code recorded before.
            sbSAScode = new StringBuilder();
            recordSASprog = true;
        }
        public void StopRecordingProgram()
        {
            recordSASprog = false;
        }
        public void OpenRecordedProgram()
        {
            string templocation = Path.GetTempPath() + "\\" + "SAS Data Mapper program.sas";

            StreamWriter sw = new StreamWriter(templocation, false, Encoding.Default);
            // Converting CRLF to LF first and then every LF to CRLF gives uniform endings without
            // doubling, e.g. "a\r\nb\n" becomes "a\nb\n" and then "a\r\nb\r\n".
            sw.Write(sbSAScode.ToString().Replace("\r\n", "\n").Replace("\n", "\r\n"));
            sw.Close();

            System.Diagnostics.Process.Start(templocation);

        }

        public void SaveRecordedProgram()
        {
            // The dialog is created once and reused, so its last FileName carries over between
            // saves.
            if (sfd == null)
            {
                sfd = new SaveFileDialog();

                sfd.Filter = "SAS program (*.sas)|*.sas";
                sfd.Title = "Save SAS program";
                sfd.ValidateNames = true;
            }

            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                StreamWriter sw = new StreamWriter(sfd.FileName, false, Encoding.Default);
                sw.Write(sbSAScode.ToString().Replace("\r\n", "\n").Replace("\n", "\r\n"));
                sw.Close();

                if (Message.AskYesNo("SAS program has been created successfully, do you want to open it?") == DialogResult.Yes)
                    Process.Start(sfd.FileName);
            }
        }
        public void AddCodeToRecordedProg(string code, bool newline, bool breakafter)
        {
            if (!recordSASprog) return;

            // With both flags true, a fragment gets an LF plus AppendLine's newline, which leaves
            // an empty line after it.
            if (breakafter) code += "\n";

            if (newline)
                sbSAScode = sbSAScode.AppendLine(code);
            else
                sbSAScode = sbSAScode.Append(code);
        }
        public void AddCodeToRecordedProg(string code)
        {
            AddCodeToRecordedProg(code, true, true);
        }
    }
}
