using System.Collections.Generic;
using DataModel.Data.DataFiles.Datasets;

namespace DataModel.Data.Formats.Readers
{
    /// <summary>
    /// Builds formats from a dataset that holds them.
    /// </summary>
    public interface IDataFormatReader
    {
        bool CanReadFormats(Dataset Dataset);
        List<DataFormat> ReadFormats(Dataset Dataset);
    }
}
