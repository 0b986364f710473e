using CommonWPF.Commands;
using CommonWPF.ViewModels.TextBoxes;
using Data_Viewer.ViewModels.Trees.Nodes;
using System;
using System.ComponentModel;
using System.Linq;

namespace Data_Viewer.ViewModels.Trees
{
    /// <summary>
    /// A tree with the ability to perform search filtering
    /// </summary>
    public abstract class FilterableTreeVM : TreeVM
    {
        /// <summary>
        /// Searchbox view model
        /// </summary>
        public FuncTextBoxVM FilterVM { get; protected set; }

        /// <summary>
        /// Creates a new FilterableTreeVM object
        /// </summary>
        public FilterableTreeVM() : base()
        {
            FilterVM = new FuncTextBoxVM();

            FilterVM.ClearCommand = new DelegateCommand<string>(ClearFilter);
            // Submit is enabled only while the box has text. An empty filter is applied through
            // ClearCommand instead.
            FilterVM.SubmitCommand = new DelegateCommand<string>((o) => !string.IsNullOrEmpty(FilterVM.Text), ApplyFilter);
            FilterVM.PropertyChanged += FilterVM_PropertyChanged;
        }

        /// <summary>
        /// Event handler for when a property on the FilterVM changes
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="e">Event arguments</param>
        private void FilterVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Text changes matter here. Each keystroke previews the filter, and the
            // can-execute state of both commands is refreshed so Submit follows the text.
            if (e.PropertyName.Equals("Text"))
            {
                PreviewFilter(FilterVM.Text);

                ((DelegateCommand)FilterVM.ClearCommand).RaiseCanExecuteChanged(this, e);
                ((DelegateCommand)FilterVM.SubmitCommand).RaiseCanExecuteChanged(this, e);
            }
        }

        /// <summary>
        /// Updates the view for the given filter. Does not actually filter the data
        /// </summary>
        /// <param name="Filter">Filter to apply</param>
        protected abstract void PreviewFilter(string Filter);

        /// <summary>
        /// Filters the data
        /// </summary>
        /// <param name="Filter">Filter to apply</param>
        protected abstract void ApplyFilter(string Filter);

        /// <summary>
        /// Removes the filter
        /// </summary>
        /// <param name="Parameter">Parameter</param>
        protected virtual void ClearFilter(object Parameter)
        {
            // Setting Text first runs PreviewFilter with an empty string through the change
            // handler, and only then is the empty filter applied.
            FilterVM.Text = string.Empty;
            ApplyFilter(string.Empty);
        }

        /// <summary>
        /// Defines whether a node passes the filter
        /// </summary>
        /// <param name="Node">Node</param>
        /// <param name="Filter">Filter string</param>
        /// <returns>True if the node passes the filter</returns>
        protected virtual bool NodePassesFilter(NodeVM Node, string Filter)
        {
            // An empty or null filter lets every node through.
            if (string.IsNullOrEmpty(Filter))
            {
                return true;
            }

            // Both sides are lower-cased, so the match ignores case.
            Filter = Filter.ToLower();
            string name = Node.Name.ToLower();
            
            // Terms are split on commas and spaces, and the whole filter is kept as a term too.
            // For example, "Age, Sex" gives "age", "", "sex" and "age, sex". A node passes if its
            // name contains any one of them, and empty terms are skipped below.
            string[] splits = Filter.Split(',').SelectMany(s => s.Split(' ')).Concat(new string[] { Filter }).ToArray();
            foreach(string split in splits)
            {
                if (string.IsNullOrWhiteSpace(split))
                {
                    continue;
                }

                if (name.Contains(split.Trim()))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
