/*
 * Name, Location and the datasets collection raise PropertyChanged when replaced. Copy creates an
 * instance of the object's runtime type, then fills it through the virtual CopyTo. A derived file
 * type therefore needs a parameterless constructor (it may be non-public) and should override
 * CopyTo to copy its own state.
 */
using System;
using System.ComponentModel;
using System.Linq;
using DataModel.Data.DataFiles.Datasets;
using Utilities.Collections;

namespace DataModel.Data.DataFiles
{
    /// <summary>
    /// A file of one or more datasets.
    /// </summary>
    public class DataFile : INotifyPropertyChanged
    {
        private string _name;
        private string _location;
        private BulkObservableCollection<Dataset> _datasets;

        public DataFile()
        {
            _datasets = new BulkObservableCollection<Dataset>();
        }

        /// <summary>
        /// Keeps the given datasets themselves in a new collection; they are not copied.
        /// </summary>
        public DataFile(string Name, string Location, params Dataset[] Datasets)
        {
            _name = Name;
            _location = Location;
            _datasets = new BulkObservableCollection<Dataset>(Datasets);
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(nameof(Name)); }
        }

        /// <summary>
        /// The path of the file.
        /// </summary>
        public string Location
        {
            get { return _location; }
            set { _location = value; OnPropertyChanged(nameof(Location)); }
        }

        public BulkObservableCollection<Dataset> Datasets
        {
            get { return _datasets; }
            // Replacing the collection raises PropertyChanged. Adding or removing datasets only
            // raises the collection's own events.
            set { _datasets = value; OnPropertyChanged(nameof(Datasets)); }
        }

        /// <summary>
        /// A deep copy, of the same type, with copies of the datasets.
        /// </summary>
        public DataFile Copy()
        {
            // Passing true lets a non-public parameterless constructor be used. A type without one
            // makes this throw.
            DataFile copy = (DataFile)Activator.CreateInstance(GetType(), true);
            CopyTo(copy);
            return copy;
        }

        /// <summary>
        /// Overrides should call this base version first. The fields are written directly, so the
        /// copy raises no PropertyChanged.
        /// </summary>
        protected virtual void CopyTo(DataFile File)
        {
            File._name = _name;
            File._location = _location;
            // Each dataset is copied through Dataset.Copy into a new collection, so editing the
            // copy's datasets leaves the original's untouched.
            File._datasets = new BulkObservableCollection<Dataset>(_datasets.Select(d => d.Copy()));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
    }
}
