using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.Formats;
using DataModel.Data.Formats.Readers;

namespace DataModel.Data.DataFiles
{
    /// <summary>
    /// The datasets the user works with, shown and hidden, and the formats read from those marked
    /// as formats. Saved whole as a project file.
    /// </summary>
    public class Project : INotifyPropertyChanged, ISerializable
    {
        private string _name;
        private string _location;
        private ObservableCollection<Dataset> _datasets;
        private ObservableCollection<Dataset> _hiddenDatasets;
        private DataChanges _changes;

        /// <summary>
        /// Locks taken while Datasets and HiddenDatasets are changed from a worker.
        /// </summary>
        public object _datasetLock = new object();
        public object _hiddenLock = new object();

        public Project()
        {
            _datasets = new ObservableCollection<Dataset>();
            _hiddenDatasets = new ObservableCollection<Dataset>();
            Formats = new List<DataFormat>();
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(nameof(Name)); }
        }

        /// <summary>
        /// The path of the project file.
        /// </summary>
        public string Location
        {
            get { return _location; }
            set { _location = value; OnPropertyChanged(nameof(Location)); }
        }

        public ObservableCollection<Dataset> Datasets
        {
            get { return _datasets; }
            set { _datasets = value; OnPropertyChanged(nameof(Datasets)); }
        }

        public ObservableCollection<Dataset> HiddenDatasets
        {
            get { return _hiddenDatasets; }
            set { _hiddenDatasets = value; OnPropertyChanged(nameof(HiddenDatasets)); }
        }

        /// <summary>
        /// What changed in the project itself since it was last saved.
        /// </summary>
        public DataChanges Changes
        {
            get { return _changes; }
            set { _changes = value; OnPropertyChanged(nameof(Changes)); }
        }

        /// <summary>
        /// The formats read from the datasets marked as formats.
        /// </summary>
        public List<DataFormat> Formats { get; set; }

        /// <summary>
        /// True when the project or any of its visible datasets changed since it was last saved
        /// (saving clears the flags of those only).
        /// </summary>
        public bool HasChanges()
        {
            return Changes != DataChanges.None || _datasets.Any(d => d.Changes != DataChanges.None);
        }

        /// <summary>
        /// Reads the formats again from every dataset marked as formats, shown or hidden, with
        /// each reader that can read it.
        /// </summary>
        public void RefreshFormats(IDataFormatReader[] Readers)
        {
            Formats = _datasets.Concat(_hiddenDatasets).Where(d => d.IsFormats)
                .SelectMany(d => Readers.Where(r => r.CanReadFormats(d)).SelectMany(r => r.ReadFormats(d)))
                .ToList();
        }

        /// <summary>
        /// A deep copy with copies of the datasets.
        /// </summary>
        public Project Copy()
        {
            return new Project()
            {
                _name = _name,
                _location = _location,
                _datasets = new ObservableCollection<Dataset>(_datasets.Select(d => d.Copy())),
                _hiddenDatasets = new ObservableCollection<Dataset>(_hiddenDatasets.Select(d => d.Copy())),
                _changes = _changes,
                Formats = new List<DataFormat>(Formats)
            };
        }

        /// <summary>
        /// The project, compressed, as a project file holds it.
        /// </summary>
        public byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (DataBinaryWriter writer = new DataBinaryWriter(stream, Encoding.Unicode, true))
                {
                    Write(writer);
                }
                return Compressor.Compress(stream.ToArray());
            }
        }

        /// <summary>
        /// Reads what <see cref="ToByteArray"/> gave; any failure is an <see cref="IOException"/>.
        /// </summary>
        public void FromByteArray(byte[] Data)
        {
            try
            {
                using (DataBinaryReader reader = new DataBinaryReader(new MemoryStream(Compressor.Decompress(Data)), Encoding.Unicode, false))
                {
                    Read(reader);
                }
            }
            catch (EndOfStreamException)
            {
                throw new IOException("Not enough data");
            }
            catch (Exception ex) when (!(ex is IOException))
            {
                throw new IOException("Unable to read project. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The name and the datasets; the location is where the file is, so it is not kept.
        /// </summary>
        public void Write(DataBinaryWriter Writer)
        {
            Writer.Write(_name);
            Writer.Write(_datasets);
            Writer.Write(_hiddenDatasets);
        }

        public void Read(DataBinaryReader Reader)
        {
            Name = Reader.ReadString();
            Datasets = new ObservableCollection<Dataset>(Reader.ReadMany<Dataset>());
            HiddenDatasets = new ObservableCollection<Dataset>(Reader.ReadMany<Dataset>());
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
