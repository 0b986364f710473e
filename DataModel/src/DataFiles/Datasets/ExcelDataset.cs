using DataModel.Data.DataFiles.Variables;

namespace DataModel.Data.DataFiles.Datasets
{
    /// <summary>
    /// A dataset read from an Excel sheet; it differs from others only by its type, which the
    /// views show with the Excel icon.
    /// </summary>
    public class ExcelDataset : Dataset
    {
        public ExcelDataset() { }

        public ExcelDataset(string Name, params Variable[] Variables) : base(Name, Variables) { }
    }
}
