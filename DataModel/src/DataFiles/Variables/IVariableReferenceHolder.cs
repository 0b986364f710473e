using DataModel.Data.DataFiles.Datasets;

namespace DataModel.Data.DataFiles.Variables
{
    /// <summary>
    /// Something that refers to variables by name once read back, and finds them again in its
    /// dataset.
    /// </summary>
    public interface IVariableReferenceHolder
    {
        void Resolve(Dataset Dataset);
    }
}
