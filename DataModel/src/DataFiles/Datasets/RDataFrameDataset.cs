using DataModel.Data.DataFiles.Variables;

namespace DataModel.Data.DataFiles.Datasets
{
    /// <summary>
    /// A dataset read from an R data frame or matrix.
    /// </summary>
    public class RDataFrameDataset : Dataset
    {
        public RDataFrameDataset() { }

        /// <summary>
        /// HasHeaderRow tells whether the columns had names of their own.
        /// </summary>
        public RDataFrameDataset(string Name, bool HasHeaderRow, params SASVariable[] Variables) : base(Name, Variables)
        {
            HasHeader = HasHeaderRow;
        }
    }
}
