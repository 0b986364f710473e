using System.Collections.ObjectModel;
using DataModel.Data.DataFiles.Datasets;

namespace DataModel.Data.DataFiles.Variables
{
    /// <summary>
    /// The variables a derived variable takes its values from.
    /// </summary>
    public class VariableReferencesCollection : ObservableCollection<VariableReference>
    {
        public VariableReferencesCollection()
        {
        }

        public VariableReferencesCollection(params VariableReference[] References) : base(References)
        {
        }

        /// <summary>
        /// The dataset is not kept: references are resolved against a dataset later.
        /// </summary>
        public VariableReferencesCollection(Dataset Dataset, params VariableReference[] References) : base(References)
        {
        }
    }
}
