using CommonWPF.Views.Windows;
using RDotNet;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;

namespace Data_Viewer.Views.Windows
{
    /// <summary>
    /// Lets the user pick which data frames and matrices of an .RData file are imported, each shown
    /// with a preview of its first rows.
    /// </summary>
    public partial class RDataPreviewWindow : ChromeWindow
    {
        /// <summary>
        /// One table object of the file: its name, whether it is ticked, and its preview rows.
        /// </summary>
        public class RObjectEntry
        {
            public string Name { get; set; }
            public bool IsSelected { get; set; }
            public DataView Preview { get; set; }
        }

        private List<RObjectEntry> Entries;

        public RDataPreviewWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The previews hold one table per data frame or matrix, in the order of objectNames, so
        /// they are paired with those objects only. Returns the ticked names, or null when the
        /// window is cancelled or closed.
        /// </summary>
        public static List<string> Show(Stream stream, string[] objectNames, REngine engine, DataTable[] previews)
        {
            string[] tables = objectNames.Where(name => engine.GetSymbol(name).IsDataFrame() || engine.GetSymbol(name).IsMatrix()).ToArray();

            RDataPreviewWindow window = new RDataPreviewWindow();
            window.Entries = tables.Select((name, i) => new RObjectEntry { Name = name, IsSelected = true, Preview = i < previews.Length ? previews[i].DefaultView : null }).ToList();
            window.ObjectsList.ItemsSource = window.Entries;

            if (window.ShowDialog() != true)
                return null;

            return window.Entries.Where(entry => entry.IsSelected).Select(entry => entry.Name).ToList();
        }

        private void Import(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
