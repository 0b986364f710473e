using System.Collections.ObjectModel;
using System.IO;
using Common.Workers;
using Data_Viewer.ViewModels;
using Microsoft.Practices.Prism.PubSubEvents;
using Xunit;

namespace Data_Viewer.Tests
{
    public class ViewModelTests
    {
        // The title shows the running work's text, and the dataset text the main window sets once idle.
        [Fact]
        public void TitleShowsTheWorkThenTheSelectedDatasetText()
        {
            Worker worker = new Worker();
            TitleVM title = new TitleVM(worker);
            string whileLoading = null;

            worker.DoWork(new Work("Loading a.xpt", WorkStatus.Foreground, () => { whileLoading = title.Text; }));
            title.DefaultText = "Lanririo - a.xpt";

            Assert.Equal("Loading a.xpt", whileLoading);
            Assert.Equal("Lanririo - a.xpt", title.Text);
        }

        // A new SQL tab takes a name that neither a file in the local folder nor an open tab has.
        [Fact]
        public void NewQueryTabSkipsFileAndOpenTabNames()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Query.sql"), "");
            EventAggregator events = new EventAggregator();
            ObservableCollection<SQLExecuterVM.QueryTab> tabs = new ObservableCollection<SQLExecuterVM.QueryTab>
            {
                new SQLExecuterVM.QueryTab(events) { Header = "Query (2) *" },
                new SQLExecuterVM.QueryTab(events) { Header = "Query (3)" }
            };

            string name = GenerateFileName.NextAvailableFilename(Path.Combine(folder, "Query.sql"), tabs, folder);

            Assert.Equal(Path.Combine(folder, "Query (4).sql"), name);
        }
    }
}
