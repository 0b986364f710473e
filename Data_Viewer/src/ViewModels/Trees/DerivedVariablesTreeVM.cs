/*
 * Builds a tree of derived variables from a project's visible and hidden datasets, in one of two
 * layouts: one node per distinct derived variable with its datasets below it, or one node per
 * dataset with its derived variables below it. Setting Project or PerDerived clears the tree and
 * then subscribes again, walking each dataset's visible and hidden variables and, recursively, the
 * inner variables of group variables. Collection-change and property-change handlers keep the tree
 * in step by routing every change through the paired Bind and Unbind overloads. The context menu
 * switches layouts and copies SQL variables into datasets that lack an identical one.
 */
using Common;
using Common.SQL;
using CommonWPF.Commands;
using CommonWPF.ViewModels;
using CommonWPF.ViewModels.ContextMenus;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using DataModel.Extensions;
using Data_Viewer.ViewModels.Trees.Nodes;
using Data_Viewer.ViewModels.Trees.Nodes.DatafileNodes;
using Data_Viewer.ViewModels.Trees.Nodes.VariableNodes;
using MoreLinq;
using SQLProcessing.Parsing;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Data_Viewer.ViewModels.Trees
{
    /// <summary>
    /// FirstGeneration is the invisible root, and its Children are the top-level nodes. In
    /// per-variable layout every root child is a VariableNodeVM. In per-dataset layout every root
    /// child is a DatasetNodeVM. The casts throughout rely on this rule.
    /// </summary>
    public class DerivedVariablesTreeVM : TreeVM
    {
        #region Commands

        /// <summary>
        /// The command fields are kept so that their CanExecuteChanged can be raised when the
        /// layout or the selection changes.
        /// </summary>
        private DelegateCommand<object> _showDatasetsPerDerived;
        private DelegateCommand<object> _showDerivedPerDataset;
        private DelegateCommand<object> _copyToAllSupported;

        #endregion

        private Project _project;
        public Project Project
        {
            // Unbind runs while _project still holds the old project, so handlers are detached
            // from the old instance before the new one is stored.
            set
            {
                if (_project != null)
                    Unbind();
                _project = value;
                if (_project != null)
                    Bind();
                OnPropertyChanged(nameof(Project));
            }
            get
            {
                return _project;
            }
        }

        private bool _perDerived = false;
        /// <summary>
        /// True selects the per-variable layout. The node types differ between layouts, so a change
        /// needs a full teardown and rebuild rather than an in-place update.
        /// </summary>
        public bool PerDerived
        {
            get => _perDerived;
            set
            {
                if (_project != null)
                    Unbind();
                _perDerived = value;
                if (_project != null)
                    Bind();
                OnPropertyChanged(nameof(PerDerived));
                // Each layout command is enabled only in the other layout, so both must be
                // re-queried after a switch.
                _showDatasetsPerDerived.RaiseCanExecuteChanged(this, null);
                _showDerivedPerDataset.RaiseCanExecuteChanged(this, null);
            }
        }

        /// <summary>
        /// The collections actually subscribed are kept, so Unbind detaches from these instances
        /// even after the project has replaced its Datasets or HiddenDatasets property.
        /// </summary>
        private ObservableCollection<Dataset> _datasets;
        private ObservableCollection<Dataset> _hiddenDatasets;

        /// <summary>
        /// Holds the Variables collection currently bound for each dataset, so that when the
        /// dataset replaces that collection the variables of the old one can be unbound.
        /// </summary>
        private Dictionary<Dataset, ObservableCollection<Variable>> _varsPerDataset = new Dictionary<Dataset, ObservableCollection<Variable>>();
        private Dictionary<Dataset, ObservableCollection<Variable>> _hiddenVarsPerDataset = new Dictionary<Dataset, ObservableCollection<Variable>>();
        /// <summary>
        /// Holds the inner-variable collection bound for each group, so that a replaced collection
        /// can still be unsubscribed and its variables unbound.
        /// </summary>
        private Dictionary<GroupVariable, ObservableCollection<Variable>> _boundGroupVariables = new Dictionary<GroupVariable, ObservableCollection<Variable>>();
        /// <summary>
        /// Holds every dataset currently bound. Bind(Variable) uses it to find a variable's owning
        /// dataset, and the per-variable Unbind uses it to detect dataset nodes whose dataset has
        /// gone.
        /// </summary>
        private ObservableCollection<Dataset> _allDatasets = new ObservableCollection<Dataset>();

        /// <summary>
        /// The root node must exist before the Project setter runs, because Bind adds nodes to it.
        /// </summary>
        protected DerivedVariablesTreeVM() : base()
        {
            FirstGeneration = new NodeVM();
        }

        public DerivedVariablesTreeVM(Project Project) : this()
        {
            // Assigning the property subscribes to the project and builds the initial tree in
            // per-dataset layout.
            this.Project = Project;
            ItemsAreDraggable = true;

            ContextMenu = new ContextMenuVM();
            ContextMenu.Items.Add(new MenuItemVM("Show datasets per variable", _showDatasetsPerDerived = new DelegateCommand<object>(
                Parameter => !PerDerived,
                Parameter => PerDerived = true
            ), true));
            ContextMenu.Items.Add(new MenuItemVM("Show variables per dataset", _showDerivedPerDataset = new DelegateCommand<object>(
                Parameter => PerDerived,
                Parameter => PerDerived = false
            ), true));
            // Enabled only when every selected node is a variable node holding an SQLVariable, so
            // the casts in the action cannot fail.
            ContextMenu.Items.Add(new MenuItemVM("Copy to all supported datasets", _copyToAllSupported = new DelegateCommand<object>(
                Parameter => SelectedItems.Count > 0 && SelectedItems.All(n => n is VariableNodeVM vn && vn.Variable is SQLVariable),
                Parameter =>
                {
                    // Visible and hidden datasets are both targets.
                    var all = Project.Datasets.Concat(Project.HiddenDatasets).ToArray();
                    foreach (VariableNodeVM varNode in SelectedItems)
                    {
                        foreach (var ds in all)
                        {
                            // This skips datasets already listed under the node. In per-dataset
                            // layout variable nodes have no children, so the check below does the
                            // real filtering.
                            if (varNode.Children.Cast<DatasetNodeVM>().FirstOrDefault(d => d.Dataset == ds) == null)
                            {
                                // This skips a dataset that already holds an identical derived
                                // variable, visible or hidden.
                                if (ds.AllVariables().OfType<DerivedVariable>().FirstOrDefault(d => DerivedEquals(d, (DerivedVariable)varNode.Variable)) == null)
                                {
                                    // The copy keeps the name and expression but is parsed against
                                    // the target dataset. It is added only if that parse reports
                                    // no errors. Inserting it raises Variables_CollectionChanged,
                                    // which adds it to the tree.
                                    var v = new SQLVariable(varNode.Variable.Name, ((SQLVariable)varNode.Variable).Expression, ds);
                                    if (v.Parser.Errors.Count == 0)
                                        ds.Variables.Insert(0, v);
                                }
                            }
                        }
                    }
                }
            ), true));

            // Selection changes can flip the copy command's enablement.
            SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;
        }

        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _copyToAllSupported.RaiseCanExecuteChanged(sender, e);
        }

        /// <summary>
        /// Each dataset is bound before its collection is subscribed. Visible and hidden
        /// collections share one handler, because a dataset is treated the same in either.
        /// </summary>
        private void Bind()
        {
            Project.PropertyChanged += Project_PropertyChanged;

            if (Project.Datasets != null)
            {
                foreach (var d in Project.Datasets)
                    Bind(d);
                _datasets = Project.Datasets;
                _datasets.CollectionChanged += _datasets_CollectionChanged;
            }

            if (Project.HiddenDatasets != null)
            {
                foreach (var d in Project.HiddenDatasets)
                    Bind(d);
                _hiddenDatasets = Project.HiddenDatasets;
                _hiddenDatasets.CollectionChanged += _datasets_CollectionChanged;
            }
        }

        /// <summary>
        /// The tree is cleared first, so the variable Unbind calls that follow find no nodes and
        /// only detach event handlers.
        /// </summary>
        private void Unbind()
        {
            Project.PropertyChanged -= Project_PropertyChanged;

            FirstGeneration.Children.Clear();

            if (_datasets != null)
            {
                _datasets.CollectionChanged -= _datasets_CollectionChanged;
                foreach (var d in _datasets)
                    Unbind(d);
            }
            if (_hiddenDatasets != null)
            {
                _hiddenDatasets.CollectionChanged -= _datasets_CollectionChanged;
                foreach (var d in _hiddenDatasets)
                    Unbind(d);
            }
        }

        /// <summary>
        /// The dataset goes into _allDatasets before any variable is bound, because Bind(Variable)
        /// looks up the owner there. The two synthetic property-change calls bind the current
        /// contents through the same path used when a collection is replaced.
        /// </summary>
        private void Bind(Dataset Dataset)
        {
            _allDatasets.Add(Dataset);

            Dataset.Variables.CollectionChanged += Variables_CollectionChanged;
            Dataset.HiddenVariables.CollectionChanged += Variables_CollectionChanged;
            Dataset.PropertyChanged += Dataset_PropertyChanged;
            Dataset_PropertyChanged(Dataset, new PropertyChangedEventArgs(nameof(Dataset.Variables)));
            Dataset_PropertyChanged(Dataset, new PropertyChangedEventArgs(nameof(Dataset.HiddenVariables)));
        }

        /// <summary>
        /// The dataset leaves _allDatasets first, so the per-variable Unbind(Variable) sees its
        /// dataset nodes as stale and removes them.
        /// </summary>
        private void Unbind(Dataset Dataset)
        {
            _allDatasets.Remove(Dataset);

            Dataset.Variables.CollectionChanged -= Variables_CollectionChanged;
            Dataset.HiddenVariables.CollectionChanged -= Variables_CollectionChanged;
            Dataset.PropertyChanged -= Dataset_PropertyChanged;

            foreach (var v in Dataset.AllVariables())
                Unbind(v);
            _varsPerDataset.Remove(Dataset);
            _hiddenVarsPerDataset.Remove(Dataset);
        }

        /// <summary>
        /// Replace handles only the first old item and the first new item.
        /// </summary>
        private void _datasets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (Dataset d in e.NewItems)
                        Bind(d);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (Dataset d in e.OldItems)
                        Unbind(d);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    Unbind((Dataset)e.OldItems[0]);
                    Bind((Dataset)e.NewItems[0]);
                    break;
                // After a reset the stored collections no longer list the old datasets, so
                // Unbind() alone would miss them. Those still in _allDatasets are unbound from a
                // copy, because Unbind(Dataset) removes from _allDatasets during the loop.
                case NotifyCollectionChangedAction.Reset:
                    Unbind();
                    foreach (var d in _allDatasets.ToList())
                        Unbind(d);
                    Bind();
                    break;
            }
        }

        /// <summary>
        /// This one handler serves datasets' Variables and HiddenVariables and groups'
        /// InnerVariables. A Reset from any of them rebuilds the whole tree.
        /// </summary>
        private void Variables_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (Variable v in e.NewItems)
                        Bind(v);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (Variable v in e.OldItems)
                        Unbind(v);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    Unbind((Variable)e.OldItems[0]);
                    Bind((Variable)e.NewItems[0]);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    Unbind();
                    Bind();
                    break;
            }
        }



        /// <summary>
        /// This runs both for real property changes and for the synthetic calls in Bind(Dataset).
        /// On those calls the dataset has no dictionary entry yet, so only the binding half runs,
        /// and Dictionary.Add cannot meet a duplicate key.
        /// </summary>
        private void Dataset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var dataset = (Dataset)sender;

            if (e.PropertyName.Equals("Variables"))
            {
                if (_varsPerDataset.TryGetValue(dataset, out var oldVars))
                {
                    oldVars.CollectionChanged -= Variables_CollectionChanged;
                    foreach (var v in oldVars)
                        Unbind(v);
                    _varsPerDataset.Remove(dataset);
                }

                if (dataset.Variables != null)
                {
                    // Removing before adding keeps a single subscription, since Bind(Dataset) has
                    // already attached this handler to the same collection.
                    dataset.Variables.CollectionChanged -= Variables_CollectionChanged;
                    dataset.Variables.CollectionChanged += Variables_CollectionChanged;
                    foreach (var v in dataset.Variables)
                        Bind(v);
                    _varsPerDataset.Add(dataset, dataset.Variables);
                }
            }
            else if (e.PropertyName.Equals("HiddenVariables"))
            {
                // Hidden variables follow the same swap, but collection events are not touched
                // here.
                if (_hiddenVarsPerDataset.TryGetValue(dataset, out var oldVars))
                {
                    foreach (var v in oldVars)
                        Unbind(v);
                    _hiddenVarsPerDataset.Remove(dataset);
                }

                if (dataset.HiddenVariables != null)
                {
                    foreach (var v in dataset.HiddenVariables)
                        Bind(v);
                    _hiddenVarsPerDataset.Add(dataset, dataset.HiddenVariables);
                }
            }
        }

        /// <summary>
        /// Only derived variables get nodes. Group variables are walked for the derived variables
        /// they contain, and other variables are ignored.
        /// </summary>
        private void Bind(Variable Variable)
        {

            if (!(Variable is DerivedVariable dv))
            {
                // not a derived variable
                if (Variable is GroupVariable group)
                    Bind(group);

                return;
            }

            // The owner is the first bound dataset whose variables, visible or hidden, contain
            // this instance. First throws if no bound dataset holds it.
            var dataset = _allDatasets.First(d => d.AllVariables().Contains(Variable));

            if (PerDerived)
            {
                // Identical derived variables from different datasets share one node. For example,
                // the same SQL expression in datasets A and B gives one variable node with
                // children A and B.
                var existing = FirstGeneration.Children.Cast<VariableNodeVM>().FirstOrDefault(v => DerivedEquals((DerivedVariable)v.Variable, dv));
                if (existing != null)
                {
                    if (existing.Children.Cast<DatasetNodeVM>().FirstOrDefault(dsNode => dsNode.Dataset == dataset) == null)
                        existing.Children.Add(new DatasetNodeVM(dataset));
                }
                else
                {
                    var varNode = new VariableNodeVM(dv);
                    varNode.Children.Add(new DatasetNodeVM(dataset));
                    FirstGeneration.Children.Add(varNode);
                }
            }
            else
            {
                var dsNode = FirstGeneration.Children.Cast<DatasetNodeVM>().FirstOrDefault(ds => ds.Dataset == dataset);
                // A dataset node is created lazily when its first derived variable arrives, so
                // datasets without derived variables never appear.
                if (dsNode == null)
                {
                    dsNode = new DatasetNodeVM(dataset);
                    FirstGeneration.Children.Add(dsNode);
                }
                else
                {
                    // This returns before subscribing Updated when an identical variable is
                    // already shown under this dataset.
                    var existingNode = dsNode.Children.Cast<VariableNodeVM>().FirstOrDefault(v => DerivedEquals((DerivedVariable)v.Variable, dv));
                    if (existingNode != null)
                        return;
                }
                dsNode.Children.Add(new VariableNodeVM(dv));
            }
            // Updated is subscribed only for variables that reached the tree in this call or were
            // merged into an existing variable node.
            dv.Updated += dv_Updated;
        }



        /// <summary>
        /// This runs after the variable has left its collection. In per-variable layout nodes are
        /// removed by checking for stale datasets, not by looking up the variable itself.
        /// </summary>
        private void Unbind(Variable Variable)
        {
            if (!(Variable is DerivedVariable delVar))
            {
                if (Variable is GroupVariable group)
                    Unbind(group);
                return;
            }

            if (PerDerived)
            {
                // The break after a removal ends the enumeration before the modified collection is
                // read again.
                foreach (VariableNodeVM existing in FirstGeneration.Children)
                {
                    // This removes the first dataset node whose dataset is no longer bound or no
                    // longer holds a variable identical to the node's variable. It removes at most
                    // one dataset node per call.
                    var datasetNode = existing.Children.Cast<DatasetNodeVM>().FirstOrDefault(ds => !_allDatasets.Contains(ds.Dataset) || !ds.Dataset.AllVariables().OfType<DerivedVariable>().Any(v => DerivedEquals(v, (DerivedVariable)existing.Variable)));
                    if (datasetNode == null)
                        continue;

                    existing.Children.Remove(datasetNode);
                    if (existing.Children.Count == 0)
                        FirstGeneration.Children.Remove(existing);
                    break;
                }
            }
            else
            {
                // In per-dataset layout the variable node is matched by reference. The method
                // returns right after RemoveAt, so the shifted indices are never read.
                for (var v = 0; v < FirstGeneration.Children.Count; v++)
                    for (var ds = 0; ds < FirstGeneration.Children[v].Children.Count; ds++)
                        if (((VariableNodeVM)FirstGeneration.Children[v].Children[ds]).Variable == delVar)
                        {
                            FirstGeneration.Children[v].Children.RemoveAt(ds);
                            if (FirstGeneration.Children[v].Children.Count == 0)
                                FirstGeneration.Children.RemoveAt(v);
                            return;
                        }
            }
            delVar.Updated -= dv_Updated;
        }

        /// <summary>
        /// Only the per-variable layout rebuilds here, because there grouping depends on the
        /// variable's content. Unbind detaches Updated and Bind attaches it again, so the
        /// subscription count stays the same.
        /// </summary>
        private void dv_Updated(DerivedVariable obj)
        {
            if (PerDerived)
            {
                Unbind(obj);
                Bind(obj);
            }
        }

        /// <summary>
        /// SQL variables are matched by IsIdentical, so separate instances in different datasets
        /// can count as one. Any other pair falls back to Equals.
        /// </summary>
        private bool DerivedEquals(DerivedVariable A, DerivedVariable B)
        {
            if (A is SQLVariable sA && B is SQLVariable sB)
                return sA.IsIdentical(sB);
            return A.Equals(B);
        }

        /// <summary>
        /// The inner collection is recorded so that a later replacement can unbind it.
        /// Dictionary.Add throws if the group is already bound.
        /// </summary>
        private void Bind(GroupVariable Group)
        {
            Group.InnerVariables.CollectionChanged += Variables_CollectionChanged;
            Group.PropertyChanged += Group_PropertyChanged;
            _boundGroupVariables.Add(Group, Group.InnerVariables);

            foreach (var v in Group.InnerVariables)
                Bind(v);
        }

        /// <summary>
        /// This mirrors Bind(GroupVariable): it detaches the handlers, forgets the collection and
        /// unbinds each inner variable.
        /// </summary>
        private void Unbind(GroupVariable Group)
        {
            Group.InnerVariables.CollectionChanged -= Variables_CollectionChanged;
            Group.PropertyChanged -= Group_PropertyChanged;
            _boundGroupVariables.Remove(Group);

            foreach (var v in Group.InnerVariables)
                Unbind(v);
        }

        private void Group_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When a group replaces its inner collection, the handler moves from the recorded old
            // collection to the new one. The old contents are unbound and the new contents bound
            // before the record is updated.
            if (e.PropertyName.Equals(nameof(GroupVariable.InnerVariables)))
            {
                var g = (GroupVariable)sender;
                _boundGroupVariables[g].CollectionChanged -= Variables_CollectionChanged;
                g.InnerVariables.CollectionChanged += Variables_CollectionChanged;
                foreach (var v in _boundGroupVariables[g])
                    Unbind(v);
                foreach (var v in g.InnerVariables)
                    Bind(v);
                _boundGroupVariables[g] = g.InnerVariables;
            }
        }

        private void Project_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Replacing either dataset collection on the project triggers a full rebuild. Unbind
            // detaches from the stored old collections.
            if (e.PropertyName.Equals(nameof(Project.Datasets)) || e.PropertyName.Equals(nameof(Project.HiddenDatasets)))
            {
                Unbind();
                Bind();
            }
        }
    }
}
