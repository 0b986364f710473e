/*
 * View model for one query file in the query tree. Renaming it through Name moves the file on disk
 * and publishes the old and new names as a string pair on the shared event aggregator.
 */
using Microsoft.Practices.Prism.PubSubEvents;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Controls;

namespace Data_Viewer.ViewModels.Trees {
	public class Query : INotifyPropertyChanged {

		IEventAggregator iEventAggregator;

		public string Name { 
			get { return _name; }
			set {
				var oldQueryName = Name;
				_name = value;
				OnPropertyChanged("Name");
				// The new name is stored and announced first. If the file exists but cannot be
				// moved, a message is shown and the old name is restored, without touching Path or
				// publishing.
				if (File.Exists(Path)) {
					try {
						File.Move(Path, System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), Name));
					} catch (System.Exception e) {
						System.Windows.MessageBox.Show("Unable to rename file.\n\r" + e.Message);
						_name = oldQueryName;
						OnPropertyChanged("Name");
						return;
					}
				}
				Path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), Name);
				// Skipped when there was no previous name, as on the first assignment; the
				// constructor sets only Path.
				if(oldQueryName != null)
					iEventAggregator.GetEvent<PubSubEvent<string[]>>().Publish(new string[] { oldQueryName, Name });
			}
		}

		public bool IsInEditMode {
			get { return _isInEditMode; }
			set {
				_isInEditMode = value;
				OnPropertyChanged("IsInEditMode");
			}
		}

		public string Path { get; set; }
		public string ImageSource { get; set; }

		string _name;
		bool _isInEditMode;

		public Query(string path, IEventAggregator iEventAggregator) {
			this.iEventAggregator = iEventAggregator;

			Path = path;

			ImageSource = "/Data_Viewer;component/Resources/NodeIcons/query.png";
		}

		#region Notify template
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Event notifier
		/// </summary>
		/// <param name="PropName">Property name</param>
		protected void OnPropertyChanged(string PropName) {
			if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs(PropName)); }
		}

		#endregion
	}
}
