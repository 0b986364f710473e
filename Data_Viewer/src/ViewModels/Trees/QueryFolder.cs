/*
 * Folder node in the query tree that holds subfolders and queries and mirrors a directory on disk.
 * Setting FolderName on an existing directory moves that directory to a sibling with the new name.
 * It then repoints every descendant's Path and rewrites the matching entries in the stored
 * query-paths XML file. Folders and queries live in separate lists joined by a
 * CompositeCollection, so subfolders come before queries when bound.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Data_Viewer.ViewModels.Trees {
	public class QueryFolder : INotifyPropertyChanged {
		private string _foldername;

		public string FolderName {
			get { return _foldername; }
			set {
				_foldername = value;
				OnPropertyChanged("FolderName");
				// The constructor assigns FolderName before Path, so at that point Path is null,
				// Directory.Exists returns false and nothing is moved.
				if (Directory.Exists(Path)) {
					// The old path is kept because the XML entries are keyed by the path before
					// the rename.
					string oldPath = Path;
					// Any exception from the move, the child path update or the XML rewrite is
					// caught here.
					try {
						Directory.Move(Path, System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), FolderName));
						// Path changes as soon as the move has returned.
						Path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), FolderName);
						UpdateChildPaths();
						RenameDirectoryNode(oldPath, FolderName);
					} catch (System.Exception) {
					}
				}
			}
		}

		private bool _isSelected;

		public string Path { get; set; }

		public string ImageSource { get; set; }

		public QueryFolder Parent { get; set; }

		private IList children = new CompositeCollection {
			new CollectionContainer {Collection = new List<QueryFolder>()},
			new CollectionContainer {Collection = new List<Query>()}
		};

		public IList Children {
			get { return children; }
			set {
				children = value;
			}
		}

		public bool IsSelected {
			get { return _isSelected; }
			set {
				_isSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}

		private bool _isInEditMode;

		public bool IsInEditMode {
			get { return _isInEditMode; }
			set {
				_isInEditMode = value;
				OnPropertyChanged("IsInEditMode");
			}
		}

		public QueryFolder(string foldername, string path) {
			FolderName = foldername;
			Path = path;
		}

		/// <summary>
		/// Points the subfolders and queries at this folder's Path after a rename, and theirs in turn.
		/// </summary>
		private void UpdateChildPaths() {
			foreach (object child in Children) {
				if (child is QueryFolder folder) {
					// Only the last segment of each child's old path is kept and joined to the new
					// parent path, so C:\q\old\sub under a new Path of C:\q\new becomes
					// C:\q\new\sub.
					folder.Path = System.IO.Path.Combine(Path, System.IO.Path.GetFileName(folder.Path));
					folder.UpdateChildPaths();
				} else if (child is Query query)
					query.Path = System.IO.Path.Combine(Path, System.IO.Path.GetFileName(query.Path));
			}
		}

		/// <summary>
		/// Rewrites the stored Path attribute in querypaths.xml under the user's application data
		/// folder, keeping the parent directory and swapping in the new name. Example: "C:\q\old"
		/// with "new" becomes "C:\q\new", and a nested "C:\q\old\sub" becomes "C:\q\new\sub".
		/// </summary>
		private void RenameDirectoryNode(string Path, string FolderName) {
			// Inside this method, Path and FolderName are the parameters (the folder's old full
			// path and its new name), not the properties.
			string xmlPath = System.Environment.GetFolderPath(
						System.Environment.SpecialFolder.ApplicationData)
						+ @"\MidaLia\querypaths.xml";
			XmlDocument doc = new XmlDocument();
			doc.Load(xmlPath);
			XDocument xDoc = XDocument.Load(xmlPath);
			// Matches the element whose first attribute equals the old path; if no such entry is
			// recorded, the file is not saved.
			var elem = xDoc.Descendants("Path").Where(n => n.FirstAttribute.Value == Path).FirstOrDefault();
			if (elem != null) {
				foreach (var sub in elem.Descendants("Path"))
					sub.FirstAttribute.Value = System.IO.Path.Combine(Directory.GetParent(Path).FullName, FolderName) + sub.FirstAttribute.Value.Substring(Path.Length);
				// ReplaceAttributes drops every other attribute on the matched element, leaving
				// only Path.
				elem.ReplaceAttributes(new XAttribute("Path", System.IO.Path.Combine(Directory.GetParent(Path).FullName, FolderName)));
				xDoc.Save(xmlPath);
			}
		}

		#region Notify template

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string PropName) {
			if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs(PropName)); }
		}

		#endregion
	}
}
