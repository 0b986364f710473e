using CommonWPF.Commands;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataManagement;
using DataModel.Data.DataManagement.Actions;

namespace CommonWPF
{
    /// <summary>
    /// Commands over whole datasets that several views share. They run their actions through the
    /// DataManager set here, so they can be undone.
    /// </summary>
    public static class DataCommands
    {
        public static DataManager DataManager { get; set; }

        /// <summary>
        /// Applies the applicable formats to every variable of the dataset.
        /// </summary>
        public static DelegateCommand<Dataset> FormatAllCommand { get; } = new DelegateCommand<Dataset>(
            dataset => dataset != null,
            dataset => DataManager.Execute(new FormatAction(dataset, true)));

        /// <summary>
        /// Removes the formats of every variable of the dataset.
        /// </summary>
        public static DelegateCommand<Dataset> UnformatAllCommand { get; } = new DelegateCommand<Dataset>(
            dataset => dataset != null,
            dataset => DataManager.Execute(new FormatAction(dataset, false)));
    }
}
