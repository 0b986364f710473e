using DataModel.Data.DataFiles.Variables;

namespace DatasetGrid
{
    /// <summary>
    /// One filter of a variable: its contents filter, or its list of excluded values.
    /// </summary>
    public class VariableFilterReference
    {
        public Variable Variable { get; }

        /// <summary>
        /// True for the variable's ContentsFilter, false for its ExcludeFilters.
        /// </summary>
        public bool IsContentsFilter { get; }

        public VariableFilterReference(Variable Variable, bool IsContentsFilter)
        {
            this.Variable = Variable;
            this.IsContentsFilter = IsContentsFilter;
        }
    }
}
