// Example for the SAS library (SAS): opens an .xpt file in the dataset grid DgvSASDataset.
// Start: SasGridExample.exe [file.xpt] (sample.xpt beside the exe when no file is given).
// Right-click a column header for the column menu: distinct values, variable properties, ...
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SAS;

namespace SasGridExample
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string path = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.xpt");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Form form = new Form { Text = "SAS dataset – " + Path.GetFileName(path), Size = new Size(900, 600) };
            DgvSASDataset grid = new DgvSASDataset { Dock = DockStyle.Fill };
            StatusStrip status = new StatusStrip();
            ToolStripStatusLabel nobs = new ToolStripStatusLabel();
            ToolStripStatusLabel file = new ToolStripStatusLabel();
            status.Items.AddRange(new ToolStripItem[] { nobs, file });
            form.Controls.Add(grid);
            form.Controls.Add(status);

            grid.NobsChange += (sender, e) => nobs.Text = e.Nobs + " observations";
            grid.DataFileOpened += (sender, e) => file.Text = e.ShortName;
            // OpenData loads on a background worker and binds through Invoke, so the grid's
            // handle must exist first.
            form.Shown += (sender, e) => grid.OpenData(path);

            Application.Run(form);
        }
    }
}
