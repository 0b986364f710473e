/*
 * Creates its own TablePropertiesVM using the shared EventInstance.EventAggregator and makes it
 * the DataContext, so the XAML bindings and the public tpvm field refer to the same instance.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using CommonWPF.Views.Windows;
using Data_Viewer.Models.Event;
using EventInstance = Data_Viewer.Models.Event.EventInstance;
using Data_Viewer.ViewModels;
using Data_Viewer.ViewModels.SQL;
using Data_Viewer.ViewModels.Windows;
using Microsoft.WindowsAPICodePack.Dialogs;
using Data_Viewer.Models;

namespace Data_Viewer.Views.Windows.SQL
{
    /// <summary>
    /// Interaction logic for TableProperties.xaml
    /// </summary>
    public partial class TableProperties : ChromeWindow
    {
        
        public TablePropertiesVM tpvm;
        
        public TableProperties()
        {
            InitializeComponent();

            tpvm = new TablePropertiesVM(EventInstance.EventAggregator);
            DataContext = tpvm;

        }
    }
}
