using System.Linq;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using DataModel.Extensions;

namespace DataModel.Data.DataFiles.Variables
{
    /// <summary>
    /// A reference to a variable that is saved as the variable's name and found again by
    /// <see cref="Resolve"/>.
    /// </summary>
    public class VariableReference : ISerializable
    {
        private string _name;

        public Variable Variable { get; private set; }

        public VariableReference()
        {
        }

        public VariableReference(Variable Variable)
        {
            this.Variable = Variable;
            _name = Variable == null ? null : Variable.Name;
        }

        /// <summary>
        /// Finds the variable of the stored name in the dataset; true when found.
        /// </summary>
        public bool Resolve(Dataset Dataset)
        {
            string name = Variable != null ? Variable.Name : _name;
            Variable found = Dataset == null ? null : Dataset.AllVariables().FirstOrDefault(v => v.Name == name);
            if (found == null)
            {
                return false;
            }

            Variable = found;
            return true;
        }

        public void Write(DataBinaryWriter Writer)
        {
            Writer.Write(Variable != null ? Variable.Name : _name);
        }

        public void Read(DataBinaryReader Reader)
        {
            _name = Reader.ReadString();
            Variable = null;
        }
    }
}
