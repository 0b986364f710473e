/*
 * Keeps a folder-style tree node in step with a data file and the datasets it holds.
 * DatafileNodeVM holds one DatasetNodeVM child per dataset, builds them in Bind, tears them down
 * in Unbind, and replays each change of the data file's Datasets collection onto Children. This
 * keeps the child order the same as the collection order. A "Datasets" property change, meaning
 * the collection instance was swapped, triggers a full unbind and rebind. FormatsNodeVM is a fixed
 * variant of the same node that uses format-folder icons and cannot be renamed or moved.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Collections.ObjectModel;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles;
using Data_Viewer.ViewModels.Core;
using Data_Viewer.ViewModels.Windows;
using Data_Viewer.ViewModels.Tabs;
using DataModel.Data.DataManagement.Actions;
using CommonWPF;
using System;

namespace Data_Viewer.ViewModels.Trees.Nodes.DatafileNodes
{
    /// <summary>
    /// A data-file node that is locked in place and draws its own open and closed folder images.
    /// </summary>
    public class FormatsNodeVM : DatafileNodeVM
    {
        public static readonly ImageSource FormatsFolderIconOpen = ImageProvider.GetImage("/Resources/NodeIcons/FolderFormatsOpen.png", App.AssemblyName, false);
        public static readonly ImageSource  FormatsFolderIconClosed = ImageProvider.GetImage("/Resources/NodeIcons/FolderFormatsClosed.png", App.AssemblyName, false);

        public FormatsNodeVM() : this(null)
        {

        }

        public FormatsNodeVM(DataFile File) : base(File)
        {
            CanBeRenamed = false;
            CanBeMoved = false;
        }

        /// <summary>
        /// FolderNodeVM calls this from its constructor and again on each IsExpanded change, so the
        /// icon follows the expanded state.
        /// </summary>
        protected override void UpdateIcon()
        {
            if (IsExpanded)
            {
                Icon = FormatsFolderIconOpen;
            }
            else
            {
                Icon = FormatsFolderIconClosed;
            }
        }
    }
    public class DatafileNodeVM : FolderNodeVM
    {
        private DataFile _dataFile;
        /// <summary>
        /// Holds the collection the handler was attached to. After DataFile.Datasets has been
        /// replaced, this is still the old collection, so Unbind can detach from the right one.
        /// </summary>
        private ObservableCollection<Dataset> _datasets;

        public DataFile DataFile
        {
            get { return _dataFile; }
            // Unbind reads DataFile, so it must run before the field is overwritten.
            set
            {
                if (_dataFile != null)
                {
                    Unbind();
                }
                _dataFile = value;
                if (_dataFile != null)
                {
                    Bind();
                }
            }
        }

        public DatafileNodeVM() : this(null)
        {

        }

        public DatafileNodeVM(DataFile File) : base()
        {
            DataFile = File;

            // In drag and drop, only dataset nodes are accepted as children.
            AcceptsChild = c => c is DatasetNodeVM;
        }

        protected void Bind()
        {
            Name = DataFile.Name;
            DataFile.PropertyChanged += DataFile_PropertyChanged;

            // A null Datasets collection leaves the node with no children and _datasets null, so
            // Unbind skips its collection work.
            if (DataFile.Datasets == null)
            {
                
            }
            else
            {
                _datasets = DataFile.Datasets;
                _datasets.CollectionChanged += Datasets_CollectionChanged;

                foreach (var S in DataFile.Datasets)
                {
                    // Each dataset is appended in collection order, so child index i matches
                    // dataset index i, which the Move case below relies on.
                    Insert(Children.Count, S);
                }
            }
        }

        private void DataFile_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // "Datasets" means the collection itself was replaced. Unbind removes the nodes and
            // detaches from the old collection, then Bind attaches to the new one.
            if (e.PropertyName.Equals("Datasets"))
            {
                Unbind();
                Bind();
            }
            else if (e.PropertyName.Equals("Name"))
            {
                Name = DataFile.Name;
            }
        }

        protected void Unbind()
        {
            DataFile.PropertyChanged -= DataFile_PropertyChanged;

            if (_datasets == null)
            {
                
            }
            else
            {
                _datasets.CollectionChanged -= Datasets_CollectionChanged;

                // The datasets are copied to an array before removal, because Remove changes
                // Children while it is being enumerated. The casts assume every child is a
                // DatasetNodeVM.
                var Arr = Children.Select(n => ((DatasetNodeVM)n).Dataset).ToArray();
                foreach (var S in Arr)
                {
                    Remove(S);
                }

                _datasets = null;
            }
        }

        private void Insert(int Index, Dataset Dataset)
        {
            var DatasetNode = new DatasetNodeVM(Dataset);
            Children.Insert(Index, DatasetNode);
        }
        private void Remove(Dataset Dataset)
        {
            // First throws if no child holds this dataset, so each dataset being removed must have
            // a node.
            var Node = (DatasetNodeVM)Children.First(n => ((DatasetNodeVM)n).Dataset == Dataset);
            Children.Remove(Node);
        }

        protected override string GetPostText()
        {
            // Unlike the NodeVM default, a single child shows no count. One dataset gives "", and
            // three give "(3)".
            return Children.Count > 1 ? String.Format("({0})", Children.Count) : "";
        }

        protected override void OnEditStarting()
        {
            EditingValue = DataFile.Name;
        }

        protected override void OnEditFinished()
        {
            // Only the data file is renamed here; Name changes when the file raises "Name", as
            // handled above.
            DataFile.Name = EditingValue;
        }

        private void Datasets_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                {
                    foreach (Dataset S in e.NewItems)
                    {
                        // A new node is made at the index reported by the collection.
                        Insert(e.NewStartingIndex, S);
                    }
                    
                    break;
                }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                {
                    foreach (Dataset S in e.OldItems)
                    {
                        Remove(S);
                    }

                    break;
                }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                {
                    // The existing node is reused: setting its Dataset unbinds the old dataset and
                    // binds the new one, updating Name and Icon in place.
                    Dataset Old = (Dataset)e.OldItems[0];
                    var Replace = Children.First(c => ((DatasetNodeVM)c).Dataset == Old) as DatasetNodeVM;
                    Replace.Dataset = (Dataset)e.NewItems[0];
                    break;
                }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                {
                    // Because Children mirrors the collection's order, the same old and new
                    // indices apply to both.
                    Children.Move(e.OldStartingIndex, e.NewStartingIndex);

                    break;
                }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                {
                    // On Reset the nodes are removed using the datasets they still hold, so
                    // clearing the source first does not matter; Bind then rebuilds from
                    // DataFile.Datasets.
                    Unbind();
                    Bind();

                    break;
                }
            }
        }
    }
}
