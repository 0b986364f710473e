/*
 * Sets up a comparison between the dataset named in the main window's status bar and the file at
 * the given path. It keeps both full paths and their folders, and it shows the second path in
 * file2.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ComboCheckBox;
using CommonWPF.Views.Windows;
using Encoding = System.Text.Encoding;
using Microsoft.Win32;
using Data_Viewer.ViewModels;

namespace Data_Viewer.Views.Windows
{
    /// <summary>
    /// Interaction logic for SingleCompareWindow.xaml
    /// </summary>
    public partial class SingleCompareWindow : ChromeWindow
    {
        public SingleCompareWindow(string path)
        {
            InitializeComponent();
            // The first dataset is the path held in the main window's status SideText.
            dataset1FullPath = ((MainWindow)Application.Current.MainWindow).myStatus.SideText;
            dataset2FullPath = path;
            file2.Text = path;

            dataset1Folder = Path.GetDirectoryName(dataset1FullPath);
            dataset2Folder = Path.GetDirectoryName(path);
        }

        private string dataset1FullPath = null;
        private string dataset2FullPath = null;

        private string dataset1Folder = null;
        private string dataset2Folder = null;
    }
}
