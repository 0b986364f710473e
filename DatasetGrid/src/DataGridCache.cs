/*
 * Keeps column widths per Variable in a dictionary that starts empty when the cache is created.
 */
using DataModel.Data.DataFiles.Variables;
using System.Collections.Generic;
using Utilities;

namespace DatasetGrid {
    internal class DataGridCache {
        public Dictionary<Variable,double> ColumnWidths { get; private set; }
        public DataGridCache() {
            ColumnWidths = new Dictionary<Variable, double>();
        }
    }
}
