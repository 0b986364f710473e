using DataModel.Data.DataFiles.Variables;
using System.Collections.Generic;
using System.Windows;
using DataModel;
using Utilities;
using Utilities.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataModel.Data
{
    /// <summary>
    /// Represents a single row, and its index at the same time. Makes it easier to work with.
    /// </summary>
    public class DataRow
    {
        /// <summary>
        /// Gets or sets the index of the row. Useful when you've rearranged the data order.
        /// </summary>
        public int Index { get; set; }


        /// <summary>
        /// Gets or sets the values contained in this row.
        /// </summary>
        public object[] Values { get; set; }


        /// <summary>
        /// Creates a new data row from a list of values.
        /// </summary>
        /// <param name="Index">Index to tag this row with.</param>
        /// <param name="Values">Values to associate with this row.</param>
        public DataRow(int Index, IEnumerable<object> Values)
        {
            this.Index = Index;
            // The values are read into an array once, so a lazy query passed in is evaluated a
            // single time, here.
            this.Values = Values.ToArray();
        }
    }
}
