/*
 * Tree node that shows one dataset. The node mirrors the dataset's name and icon, and a rename
 * made in the tree is sent back as an undoable action. Setting Dataset detaches from the old
 * dataset and attaches to the new one, and PropertyChanged events from the dataset keep Name and
 * Icon current. The NodeVM editing events call the OnEditStarting and OnEditFinished overrides
 * here.
 */
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataManagement;
using DataModel.Data.DataManagement.Actions;
using Data_Viewer.ViewModels.Core;
using Data_Viewer.ViewModels.Tabs;
using DataModel.Data.DataFiles.Variables;
using System;
namespace Data_Viewer.ViewModels.Trees.Nodes.DatafileNodes
{
    public class DatasetNodeVM : TabNodeVM
    {
        private Dataset _dataset;

        public Dataset Dataset
        {
            get { return _dataset; }
            // Unbind must run while the old dataset is still in the field, since it removes the
            // handler from that dataset.
            set
            {
                if (_dataset != null)
                {
                    Unbind();
                }
                _dataset = value;
                if (_dataset != null)
                {
                    Bind();
                }
            }
        }

        public DatasetNodeVM() : this(null)
        {
            
        }

        /// <summary>
        /// By the time the body runs, the base constructors have already built the node with a null
        /// name; assigning Dataset then calls Bind, which fills in Name and Icon.
        /// </summary>
        public DatasetNodeVM(Dataset Dataset) : base()
        {
            this.Dataset = Dataset;
            AcceptsChild = n => false;

            var SASDataset = Dataset as SASDataset;

            if (SASDataset != null)
            {
                if (SASDataset.Label != null)
                {
                    try
                    {
                        // A SAS label is shown after the name in brackets. For example, the label
                        // " Demographics " gives the PostText "(Demographics)".
                        PostText = "(" + ((SASDataset)Dataset).Label.Trim() + ")";  //Get the SAS Label and use a postText.
                    }
                    catch
                    {
                    }
                }

            }                

        }

        protected override void OnEditStarting()
        {
            EditingValue = Dataset.Name;
        }

        /// <summary>
        /// The rename is applied through the DataManager and also stored in the dataset's Actions
        /// list. The node's Name then follows the dataset's "Name" change event rather than being
        /// set here.
        /// </summary>
        protected override void OnEditFinished()
        {
            DatasetRenameAction Action = new DatasetRenameAction(Dataset, EditingValue);
            CoreVM.Instance.DataManager.Execute(Action);
            Dataset.Actions.Add(Action);
        }

        protected virtual void Bind()
        {
            Dataset.PropertyChanged += Dataset_PropertyChanged;
            Name = Dataset.Name;
            UpdateIcon();
        }

        /// <summary>
        /// Only "Name" and "IsFormats" changes matter here; IsFormats affects which image
        /// DynamicImages returns for the dataset.
        /// </summary>
        private void Dataset_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Name"))
            {
                Name = Dataset.Name;
            }
            else if (e.PropertyName.Equals("IsFormats"))
            {
                UpdateIcon();
            }
        }

        protected virtual void Unbind()
        {
            Dataset.PropertyChanged -= Dataset_PropertyChanged;
        }

        private void UpdateIcon()
        {
            Icon = DynamicImages.GetImage(Dataset);
        }
    }
}
