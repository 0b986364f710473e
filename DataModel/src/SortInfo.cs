/*
 * Describes one sort key: a variable and a direction, with Ascending defaulting to false. Write
 * stores the direction and a reference to the variable. Read restores only the reference, so
 * Resolve must then be called with a dataset to bind Variable; until that succeeds, Variable keeps
 * its previous value.
 */
using System.ComponentModel;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;

namespace DataModel.Data
{
	public class SortInfo : INotifyPropertyChanged, ISerializable, IVariableReferenceHolder
	{
		private bool _ascending;


		/// <summary>
		/// Gets or sets whether to sort this column in an ascending matter.
		/// </summary>
		public bool Ascending
		{
			get
			{
				return _ascending;
			}
			set
			{
				_ascending = value;
				OnPropertyChanged("Ascending");
			}
		}

		/// <summary>
		/// Gets the variable this column represents.
		/// </summary>
		public Variable Variable { get; private set; }


		protected VariableReference Reference { get; private set; }


		public SortInfo() : this(null) { }

		public SortInfo(Variable Variable) : this(Variable, false) { }

		public SortInfo(Variable Variable, bool Ascending)
		{
			this.Variable = Variable;
			this.Ascending = Ascending;
		}


		/// <summary>
		/// Two keys are equal when their variables compare equal with == and their directions
		/// match. GetHashCode combines the same two fields.
		/// </summary>
		public override bool Equals(object obj)
		{
			SortInfo si = obj as SortInfo;
			if (si == null)
				return false;

			return (Variable == si.Variable && Ascending == si.Ascending);
		}
		public override int GetHashCode()
		{
			int result = 17;

			result = result * 23 + Ascending.GetHashCode();
			result = result * 23 + (Variable != null ? Variable.GetHashCode() : 0);

			return result;
		}

		protected void OnPropertyChanged(string Name)
		{
			if (PropertyChanged != null)
				PropertyChanged.Invoke(this, new PropertyChangedEventArgs(Name));
		}
		public event PropertyChangedEventHandler PropertyChanged;
		public void Write(DataBinaryWriter Writer)
		{
			Writer.Write(Ascending);
			Writer.Write(new VariableReference(Variable));
		}
		public void Read(DataBinaryReader Reader)
		{
			Ascending = Reader.ReadBoolean();
			Reference = Reader.Read<VariableReference>();
		}
		public void Resolve(DataModel.Data.DataFiles.Datasets.Dataset Dataset)
		{
			// If resolution fails, the reference is kept, so Resolve can be retried against
			// another dataset.
			if (Reference != null && Reference.Resolve(Dataset))
			{
				Variable = Reference.Variable;
				Reference = null;
			}
		}
	}
}
