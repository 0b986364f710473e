/*
 * Holds the data for a tree of database tables and their columns; the outer class only scopes two
 * nested types. TreeTable carries a name, row count, column list and a selection flag that raises
 * PropertyChanged. TreeColumn picks its icon from its data type name.
 */
using DataModel.Data.DataFiles;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;

namespace Data_Viewer.ViewModels.Trees {
	public class SQLTableTreeViewVM{
		public class TreeTable : INotifyPropertyChanged {
			private bool _isSelected;


			public string TableName { get; set; }
			public string ImageSource { get; set; }
			public List<TreeColumn> Columns { get; set; }

			public int RowCount { get; set; }

			public bool IsSelected {
				get { return _isSelected; }
				set {
					_isSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}

			public TreeTable(string tablename) {
				TableName = tablename;
				ImageSource = "/Data_Viewer;component/Resources/NodeIcons/nodegrid.png";
				Columns = new List<TreeColumn>();
			}

			#region Notify template

			public event PropertyChangedEventHandler PropertyChanged;

			protected void OnPropertyChanged(string PropName) {
				if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs(PropName)); }
			}

			#endregion
		}

		/// <summary>
		/// None of this class's setters raise PropertyChanged.
		/// </summary>
		public class TreeColumn : INotifyPropertyChanged {

			public string Column { get; set; }
			public string DataType { get; set; }
			public string ImageSource { get; set; }

			public TreeColumn(string column, string datatype) {
				Column = column;
				DataType = datatype;

				// Matching is exact and case-sensitive: "String" gets the text icon, "Decimal" or
				// "Int64" get the number icon, and any other type leaves ImageSource null.
				if (DataType == "String")
					ImageSource = "/CommonWPF;component/Resources/NodeIcons/VarString.png";
				else if (DataType == "Decimal" || DataType == "Int64")
					ImageSource = "/CommonWPF;component/Resources/NodeIcons/VarNumber.png";
			}

			#region Notify template

			public event PropertyChangedEventHandler PropertyChanged;

			protected void OnPropertyChanged(string PropName) {
				if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs(PropName)); }
			}

			#endregion
		}
	}
}
