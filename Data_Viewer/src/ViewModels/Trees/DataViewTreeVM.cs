/*
 * Keeps a tree of folders holding saved data views and replays a chosen view against the open
 * project. A data view file is a Deflate-compressed binary list of recorded dataset actions. The
 * folder list lives in an XML file under the user's roaming application data, and LoadDataViews
 * rebuilds Folders from it, recursing through nested Path elements. Saving a view, adding a folder
 * and dropping views all change files on disk and then call LoadDataViews again. Replaying reads
 * the file with FromByteArray, moves a dataset rename to the front, and for each stored action
 * finds the matching dataset or variable by name in the live project. It then builds a fresh
 * action and runs it through the data manager on the UI thread.
 */
using Microsoft.VisualBasic.ApplicationServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Utilities.Collections;
using CommonWPF.Commands;
using Data_Viewer.Commands;
using Data_Viewer.ViewModels.Trees.Nodes;
using System.Xml;
using System.IO;
using DataModel.Data.DataFiles.IO;
using System.IO.Compression;
using DataModel.Data.DataManagement.Actions;
using Data_Viewer.ViewModels.Core;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataManagement;
using MoreLinq.Extensions;
using Microsoft.WindowsAPICodePack.Dialogs;
using Data_Viewer.ViewModels.Windows;
using Data_Viewer.ViewModels.Tabs;
using CommonWPF.Views.Messages;
using DataModel.Extensions;
using Data_Viewer.ViewModels.Trees.EventArguments;

namespace Data_Viewer.ViewModels.Trees
{
    /// <summary>
    /// Tree of folder nodes with view nodes beneath them. Actions is shared by ExecuteNode, which
    /// fills it from a file, and SaveView, which fills it from the selected dataset.
    /// </summary>
    public class DataViewTreeVM : FilterableTreeVM
    {
        /// <summary>
        /// Replaced as a whole by ExecuteNode and SaveView; ExecuteActions reorders whatever list
        /// it is given in place.
        /// </summary>
        public List<BaseAction> Actions { get; set; }
        private BulkObservableCollection<FolderNodeVM> _folders;
        /// <summary>
        /// LoadDataViews clears and refills this same collection instead of assigning a new one, so
        /// the setter only runs once, in the constructor.
        /// </summary>
        public BulkObservableCollection<FolderNodeVM> Folders
        {
            get
            {
                return _folders;
            }
            protected set
            {
                _folders = value;
                OnPropertyChanged("Folders");
            }
        }
        /// <summary>
        /// Set true for the length of a replay in ExecuteNode and reset when it ends or when the
        /// file cannot be read; ExecuteActions also clears it from inside a worker task when an
        /// action throws.
        /// </summary>
        public bool IsProcessing
        {
            get
            {
                return _isProcessing;
            }
            set
            {
                _isProcessing = value;
                OnPropertyChanged("IsProcessing");
            }
        }

        /// <summary>
        /// Default view folder. LoadDataViews creates it if missing and lists it in the XML when
        /// that file has no Path entries, and SaveView writes every new view here.
        /// </summary>
        public string DataViewsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MidaLia\DataViews";
        /// <summary>
        /// XML layout: a RootNode element holding one Paths element, whose Path children carry a
        /// folder in their Path attribute; a Path nested inside another Path becomes a subfolder of
        /// it.
        /// </summary>
        public string XMLFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MidaLia\viewpaths.xml";
        bool _isProcessing = false;

        /// <summary>
        /// Loading at the end of construction means that building the tree creates the default
        /// folder and the XML file when they are missing.
        /// </summary>
        public DataViewTreeVM() 
        {
            Folders = new BulkObservableCollection<FolderNodeVM>();
            DropCommand = new DelegateCommand<DragEventArgs>(CanDropItem, DropItem);
            ItemsAreDraggable = true;
            Actions = new List<BaseAction>();
            ContextMenu = new DataViewTreeContextMenu() { Tree = this };
            NodeExecuteCommand = new DelegateCommand<ViewNodeVM>(ExecuteNode);
            LoadDataViews();
        }

        /// <summary>
        /// SearchNode awaits only itself and does no asynchronous I/O, so each await here gets an
        /// already completed task and the whole load runs synchronously on the calling thread.
        /// </summary>
        public async void LoadDataViews()
        {
            // Clearing first makes every reload, after a save, an added folder or a drop, replace
            // the whole tree with what is now on disk and in the XML.
            Folders.Clear();

            if (!Directory.Exists(DataViewsPath))
            {
                Directory.CreateDirectory(DataViewsPath);
            }
            
            XmlDocument xmlDoc = new XmlDocument();

            // First run: writes a file whose single entry is the default folder. The Path element
            // is built before Paths but only appended under it afterwards, so order of creation
            // does not matter.
            if (!File.Exists(XMLFilePath))
            {
                XmlNode rootNode = xmlDoc.CreateElement("RootNode");
                XmlNode pathNode = xmlDoc.CreateElement("Path");
                XmlNode pathsNode = xmlDoc.CreateElement("Paths");
                xmlDoc.AppendChild(rootNode);
                rootNode.AppendChild(pathsNode);
                XmlAttribute nsAttribute = xmlDoc.CreateAttribute("Path");
                nsAttribute.Value = DataViewsPath;
                pathNode.Attributes.Append(nsAttribute);
                pathsNode.AppendChild(pathNode);
                xmlDoc.Save(XMLFilePath);
            }

            if (File.Exists(XMLFilePath))
            {
                xmlDoc.Load(XMLFilePath);
                // The absolute path selects only the top-level Path elements; deeper ones are
                // reached by SearchNode recursing into each of these.
                XmlNodeList pathsNodes = xmlDoc.SelectNodes("//RootNode/Paths/Path");

                // An empty Paths element gets the default folder re-added and saved, and the
                // selection is repeated so the tree starts from at least one root.
                if (pathsNodes.Count == 0)
                {
                    XmlNode rootNodes = xmlDoc.SelectSingleNode("//RootNode/Paths");
                    XmlNode newNode = xmlDoc.CreateElement("Path");
                    XmlAttribute newAttribute = xmlDoc.CreateAttribute("Path");
                    newAttribute.Value = DataViewsPath;
                    newNode.Attributes.Append(newAttribute);
                    rootNodes.AppendChild(newNode);
                    xmlDoc.Save(XMLFilePath);

                    pathsNodes = xmlDoc.SelectNodes("//RootNode/Paths/Path");
                }

                // Each top-level entry becomes one root folder, in document order.
                foreach (XmlNode pathNode in pathsNodes)
                {
                    Folders.Add(await SearchNode(pathNode));
                }
            }
        }

        /// <summary>
        /// Builds one folder node from the Path attribute, named by the path's last segment, so
        /// "C:\Views\Sales" shows as "Sales". AcceptsChild limits what may be dropped into it to
        /// view nodes.
        /// </summary>
        private static async Task<FolderNodeVM> SearchNode(XmlNode xmlNode)
        {
            string rootNodePath = xmlNode.Attributes["Path"].Value;
            string FolderName = Path.GetFileName(rootNodePath);
            FolderNodeVM folder = new FolderNodeVM(FolderName)
            {
                IsExpanded = true,
                Path = rootNodePath,
                AcceptsChild = n => n is ViewNodeVM
            };

            try
            {
                // GetFiles is not recursive: only files directly inside the folder are listed, and
                // subfolders on disk appear only when the XML lists them as nested Path elements.
                string[] queries = Directory.GetFiles(rootNodePath);

                foreach (string file in queries)
                {
                    // The comparison is exact and case-sensitive, so a file ending in ".DataView"
                    // is not shown.
                    if (Path.GetExtension(file) == ".dataview")
                        folder.Children.Add(new ViewNodeVM(Path.GetFileNameWithoutExtension(file)) { CanBeMoved = true, CanBeRenamed = true, IsExpanded = true, Path = file });
                }

                // Enumerating an XmlNode yields its child nodes; each nested Path element is
                // turned into a subfolder by the same method.
                foreach (XmlNode pathNode in xmlNode)
                {
                    FolderNodeVM subfolder = await SearchNode(pathNode);
                    folder.Children.Add(subfolder);
                }
            }
            catch
            {
                // When the folder cannot be listed, for example because it no longer exists, the
                // node still appears with no views, and its nested entries are still built.
                foreach (XmlNode pathNode in xmlNode)
                {
                    FolderNodeVM subfolder = await SearchNode(pathNode);

                    folder.Children.Add(subfolder);
                }
            }
            return folder;
        }

        /// <summary>
        /// Does nothing for a node without a parent or when the project has no datasets in its
        /// Datasets list. Otherwise it reads the file into Actions and replays it, holding
        /// IsProcessing true throughout.
        /// </summary>
        public async void ExecuteNode(ViewNodeVM Node)
        {
            if (Node.Parent == null)
                return;
            if (CoreVM.Instance.DataManager.Project.Datasets.Count == 0)
                return;

            IsProcessing = true;

            try
            {
                // FromByteArray turns any read or decode failure into an IOException, whose
                // message is appended here with no separator.
                Actions = FromByteArray(File.ReadAllBytes(Node.Path));
            }
            catch (Exception ex) 
            {
                MessageBox.Show("Unable to read data view file." + ex.Message);
                IsProcessing = false;
                return;
            }

            // IsProcessing is reset here once all actions have run, whether or not some of them
            // failed.
            await ExecuteActions(Actions);

            IsProcessing = false;
        }

        /// <summary>
        /// Only the first DatasetRenameAction found is moved to index 0, so that rename runs before
        /// any other action; further renames keep their places. The list passed in is changed in
        /// place.
        /// </summary>
        public async Task ExecuteActions(List<BaseAction> Actions)
        {
            var datasetrenameitem = Actions.Where(a => a is DatasetRenameAction).FirstOrDefault();

            if (datasetrenameitem != null)
            {
                Actions.Remove(datasetrenameitem);
                Actions.Insert(0, datasetrenameitem);
            }

            // Each action runs on the thread pool but is awaited before the next starts, so the
            // stored order is kept; the UI work inside ExecuteAction is marshalled back with
            // Dispatcher.Invoke.
            foreach (BaseAction action in Actions)
            {
                await Task.Run(() =>
                {
                    var Action = (DataAction)action;

                    try
                    {
                        // A failing action shows a message and clears IsProcessing, and the loop
                        // still goes on with the next action.
                        ExecuteAction(Action);
                    }
                    catch (Exception ex) 
                    {
                        MessageBox.Show("An error occured applying the data view. For best results when applying data views, ensure no prior actions have been performed.\r\n\r\n" + ex.Message);
                        IsProcessing = false;
                    }
                });
            }
        }


        /// <summary>
        /// Dispatches on the action's type, testing the branches in the order written. Most
        /// branches find their target in the live project by name, skip silently when nothing
        /// matches, then on the UI thread create a new action, run it through the data manager and
        /// add it to the dataset's Actions. This makes the replayed steps available to a later
        /// save. Dispatcher.Invoke is synchronous, so each action finishes before this method
        /// returns.
        /// </summary>
        public void ExecuteAction(DataAction dataAction)
        {
            if (dataAction is VariableRenameAction)
            {
                // Variables are searched in the dataset of the selected tab, not by stored dataset
                // name, and matched by the name before the rename; this assumes the selected tab
                // is a dataset tab.
                var variable = ((DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem).DataGridVM.Dataset.Variables.Where(v => ((VariableRenameAction)dataAction)._oldName == v.Name).FirstOrDefault();
                if (variable != null)
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        var Action = new VariableRenameAction(variable, ((VariableRenameAction)dataAction).Name);
                        CoreVM.Instance.DataManager.Execute(Action);
                        ((DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem).DataGridVM.Dataset.Actions.Add(Action);
                    }));
            }
            else if (dataAction is SortAction)
            {
                // Datasets are matched by name across AllDatasets, and the first match wins.
                var dataset = CoreVM.Instance.DataManager.Project.AllDatasets().Where(d => d.Name == ((SortAction)dataAction).Dataset.Name).FirstOrDefault();
                if (dataset != null)
                {
                    var variable = dataset.Variables.Where(v => ((SortAction)dataAction).Variable?.Name == v.Name).FirstOrDefault();
                    // A stored "Clear all sorting" has no variable and replays as one.
                    if (variable != null || ((SortAction)dataAction).Variable == null)
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // A stored sort without a variable replays through the single-argument
                            // constructor; otherwise the stored Clear and Ascending flags are
                            // carried over.
                            var Action = variable == null ? new SortAction(dataset) : new SortAction(dataset, variable, ((SortAction)dataAction).Clear, ((SortAction)dataAction).Ascending);
                            CoreVM.Instance.DataManager.Execute(Action);
                            dataset.Actions.Add(Action);
                        }));
                }
            }
            else if (dataAction is ExcludeFilterAction)
            {
                // Looks the variable up in the selected tab's dataset by name and copies the
                // stored Add flag and Filters onto a new action for it.
                var variable = ((DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem).DataGridVM.Dataset.Variables.Where(v => ((ExcludeFilterAction)dataAction).Variable.Name == v.Name).FirstOrDefault();
                if (variable != null)
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        var Action = new ExcludeFilterAction(variable, ((ExcludeFilterAction)dataAction).Add, ((ExcludeFilterAction)dataAction).Filters);
                        CoreVM.Instance.DataManager.Execute(Action);
                        ((DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem).DataGridVM.Dataset.Actions.Add(Action);
                    }));           
            }
            else if (dataAction is AddVariableAction)
            {
                var dataset = CoreVM.Instance.DataManager.Project.AllDatasets().Where(d => d.Name == ((AddVariableAction)dataAction).Dataset.Name).FirstOrDefault();
                if (dataset != null)
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // The stored variable object and index are passed through as stored;
                            // only the dataset is swapped for the live one.
                            var Action = new AddVariableAction(dataset, ((AddVariableAction)dataAction).Variable, ((AddVariableAction)dataAction).Index);
                            CoreVM.Instance.DataManager.Execute(Action);
                            dataset.Actions.Add(Action);
                        }));
            }
            else if (dataAction is AddDatasetAction)
            {
                // No lookup: the stored dataset is added to the project's Datasets list.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    CoreVM.Instance.DataManager.Execute(new AddDatasetAction(((AddDatasetAction)dataAction).Dataset, CoreVM.Instance.DataManager.Project.Datasets));
                }));
            }
            else if (dataAction is DatasetMoveAction)
            {
                DatasetMoveAction Action;
                // The dataset here is used without a null check, unlike the other branches.
                var dataset = CoreVM.Instance.DataManager.Project.AllDatasets().Where(d => d.Name == ((DatasetMoveAction)dataAction).Dataset.Name).FirstOrDefault();
                // Source and destination are the project's own lists: the source is the list that
                // holds the dataset now, and a recorded move between lists goes to the other one.
                var project = CoreVM.Instance.DataManager.Project;
                var sourceContainer = project.HiddenDatasets.Contains(dataset) ? project.HiddenDatasets : project.Datasets;
                // Worked case: if the recorded Source and Destination were the same list, the move
                // is a reorder inside the dataset's current list using the stored OldIndex and
                // NewIndex; otherwise a dataset now in HiddenDatasets goes to Datasets, and one in
                // Datasets goes to HiddenDatasets.
                var sourceDestination = ((DatasetMoveAction)dataAction).Source == ((DatasetMoveAction)dataAction).Destination ? sourceContainer : (sourceContainer == project.Datasets ? project.HiddenDatasets : project.Datasets);
                
                if (sourceContainer == sourceDestination)
                {
                    Action = new DatasetMoveAction(dataset, sourceContainer, ((DatasetMoveAction)dataAction).OldIndex, ((DatasetMoveAction)dataAction).NewIndex);
                }
                else
                {
                    Action = new DatasetMoveAction(dataset, sourceContainer, sourceDestination);
                }

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    CoreVM.Instance.DataManager.Execute(Action);
                    dataset.Actions.Add(Action);
                }));
            }
            else if (dataAction is VariableMoveAction)
            {
                // Two forms: with a variable the move is between the visible and hidden lists;
                // without one it is a reorder by index inside a single list.
                var dataset = CoreVM.Instance.DataManager.Project.AllDatasets().Where(d => d.Name == ((VariableMoveAction)dataAction).Dataset.Name).FirstOrDefault();
                if (dataset != null)
                {
                    if (((VariableMoveAction)dataAction).Variable != null)
                    {
                        var sourceVar = dataset.AllVariables().Where(v => v.Name == ((VariableMoveAction)dataAction).Variable.Name).FirstOrDefault();
                        // The hidden list is taken as the source when any variable in the recorded
                        // Source list has the name tested here, and the destination is always the
                        // other list.
                        var sourceContainer = ((VariableMoveAction)dataAction).Source.Any(v => v.Name == "DSTNCT") ? dataset.HiddenVariables : dataset.Variables;
                        var destContainer = sourceContainer == dataset.HiddenVariables ? dataset.Variables : dataset.HiddenVariables;

                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // The variable is found by name in AllVariables, and the stored
                            // NewIndex gives its place in the destination list.
                            var Action = new VariableMoveAction(dataset, sourceVar, sourceContainer, destContainer, ((VariableMoveAction)dataAction).NewIndex);
                            CoreVM.Instance.DataManager.Execute(Action);
                            dataset.Actions.Add(Action);
                        }));
                    }
                    else
                    {
                        var sourceContainer = ((VariableMoveAction)dataAction).Source.Any(v => v.Name == "DSTNCT") ? dataset.HiddenVariables : dataset.Variables;

                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // Reorder inside the chosen list, from the stored OldIndex to the
                            // stored NewIndex.
                            var Action = new VariableMoveAction(dataset, sourceContainer, ((VariableMoveAction)dataAction).OldIndex, ((VariableMoveAction)dataAction).NewIndex);
                            CoreVM.Instance.DataManager.Execute(Action);
                            dataset.Actions.Add(Action);
                        }));
                    }
                }
            }
            else if (dataAction is FormatAction)
            {
                // With no variable, the format applies to the whole dataset with the stored Apply
                // flag; with one, the variable in the selected tab gets a new FormatAction built
                // from the variable alone.
                if (((FormatAction)dataAction).Variable == null)
                {
                    var dataset = CoreVM.Instance.DataManager.Project.AllDatasets().Where(d => d.Name == ((FormatAction)dataAction).Dataset.Name).FirstOrDefault();
                    if (dataset != null)
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            var Action = new FormatAction(dataset, ((FormatAction)dataAction).Apply);
                            CoreVM.Instance.DataManager.Execute(Action);
                            dataset.Actions.Add(Action);
                        }));
                }
                else
                {
                    var variable = ((DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem).DataGridVM.Dataset.Variables.Where(v => ((FormatAction)dataAction).Variable.Name == v.Name).FirstOrDefault();
                    if (variable != null)
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            var Action = new FormatAction(variable);
                            CoreVM.Instance.DataManager.Execute(Action);
                            ((DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem).DataGridVM.Dataset.Actions.Add(Action);
                        }));
                }
            }
            else if (dataAction is GroupAction)
            {
                var dataset = CoreVM.Instance.DataManager.Project.AllDatasets().Where(d => d.Name == ((GroupAction)dataAction).Dataset.Name).FirstOrDefault();
                if (dataset != null)
                {
                    // Where is lazy and never null, so the check below always passes; ToArray
                    // inside the Invoke gives an empty array when no stored names match.
                    var variables = dataset.Variables.Where(v => ((GroupAction)dataAction).Variables.Any(va => va.Name == v.Name));
                    if (variables != null)
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // The group is rebuilt from the live dataset's Variables list, holding
                            // those variables whose names appear in the stored group.
                            var Action = new GroupAction(dataset, dataset.Variables, variables.ToArray());
                            CoreVM.Instance.DataManager.Execute(Action);
                            dataset.Actions.Add(Action);
                        }));
                }
            }
            else if (dataAction is AutoGroupAction)
            {
                var dataset = CoreVM.Instance.DataManager.Project.AllDatasets().Where(d => d.Name == ((AutoGroupAction)dataAction).Dataset.Name).FirstOrDefault();
                if (dataset != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Auto-grouping carries no stored parameters; only the dataset is looked
                        // up.
                        var Action = new AutoGroupAction(dataset, new object());
                        CoreVM.Instance.DataManager.Execute(Action);
                        dataset.Actions.Add(Action);
                    }));
                }
            }
            else if (dataAction is ClearVariableFiltersAction)
            {
                var dataset = CoreVM.Instance.DataManager.Project.AllDatasets().Where(d => d.Name == ((ClearVariableFiltersAction)dataAction).Dataset.Name).FirstOrDefault();
                if (dataset != null)
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Likewise takes nothing from the stored action except the dataset name.
                        var Action = new ClearVariableFiltersAction(dataset, new object());
                        CoreVM.Instance.DataManager.Execute(Action);
                        dataset.Actions.Add(Action);
                    }));
            }
            else if (dataAction is DatasetFilterAction)
            {
                var dataset = CoreVM.Instance.DataManager.Project.AllDatasets().Where(d => d.Name == ((DatasetFilterAction)dataAction).Dataset.Name).FirstOrDefault();
                if (dataset != null)
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // The stored filter Value is copied onto the live dataset.
                        var Action = new DatasetFilterAction(dataset, ((DatasetFilterAction)dataAction).Value);
                        CoreVM.Instance.DataManager.Execute(Action);
                        dataset.Actions.Add(Action);
                    }));
            }
            else if (dataAction is DatasetRenameAction)
            {
                // Matched by the name before the rename, so it only finds a dataset that still has
                // that name; ExecuteActions puts the first such action ahead of all others.
                var dataset = CoreVM.Instance.DataManager.Project.AllDatasets().Where(v => ((DatasetRenameAction)dataAction)._oldName == v.Name).FirstOrDefault();
                if (dataset != null)
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        var Action = new DatasetRenameAction(dataset, ((DatasetRenameAction)dataAction).Name);
                        CoreVM.Instance.DataManager.Execute(Action);
                        dataset.Actions.Add(Action);
                    }));
            }
            else if (dataAction is MarkDatasetFormats)
            {
                var dataset = CoreVM.Instance.DataManager.Project.AllDatasets().Where(d => d.Name == ((MarkDatasetFormats)dataAction).Dataset.Name).FirstOrDefault();
                if (dataset != null)
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Copies the stored IsFormats flag onto the live dataset.
                        var Action = new MarkDatasetFormats(dataset, ((MarkDatasetFormats)dataAction).IsFormats);
                        CoreVM.Instance.DataManager.Execute(Action);
                        dataset.Actions.Add(Action);
                    }));
            }
            else if (dataAction is MultiDataAction)
            {
                // Each inner action goes back through this same dispatch on the current thread, so
                // nested multi-actions unfold recursively and in order.
                foreach (var multiAction in ((MultiDataAction)dataAction).Actions)
                    ExecuteAction(multiAction);
            }
            else if (dataAction is UngroupAction)
            {
                var dataset = CoreVM.Instance.DataManager.Project.AllDatasets().Where(d => d.Name == ((UngroupAction)dataAction).Dataset.Name).FirstOrDefault();
                if (dataset != null)
                {
                    // The variable whose name matches the stored group is cast to GroupVariable,
                    // so a plain variable with that name makes the cast throw.
                    var variable = (GroupVariable)dataset.Variables.Where(v => ((UngroupAction)dataAction).Group.Name == v.Name).FirstOrDefault();
                    if (variable != null)
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // The description is built from the live group's name.
                            var Action = new UngroupAction(dataset, dataset.Variables, variable) { Description = "Ungroup variables in group " + variable.Name };
                            CoreVM.Instance.DataManager.Execute(Action);
                            dataset.Actions.Add(Action);
                        }));
                }
            }
            else if (dataAction is UngroupAllAction)
            {
                var dataset = CoreVM.Instance.DataManager.Project.AllDatasets().Where(d => d.Name == ((UngroupAllAction)dataAction).Dataset.Name).FirstOrDefault();
                if (dataset != null)
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Ungroups everything in the matched dataset; nothing else is read from
                        // the stored action.
                        var Action = new UngroupAllAction(dataset, new object());
                        CoreVM.Instance.DataManager.Execute(Action);
                        dataset.Actions.Add(Action);
                    }));
            }
            else if (dataAction is VariableRelabelAction)
            {
                // Matched by the old label rather than by name, casting each variable of the
                // selected tab to SASVariable while searching; the first variable with that label
                // is relabelled.
                var variable = (SASVariable)((DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem).DataGridVM.Dataset.Variables.Where(v => ((VariableRelabelAction)dataAction)._oldLabel == ((SASVariable)v).Label).FirstOrDefault();
                if (variable != null)
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        var Action = new VariableRelabelAction(variable, ((VariableRelabelAction)dataAction).Label);
                        CoreVM.Instance.DataManager.Execute(Action);
                        ((DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem).DataGridVM.Dataset.Actions.Add(Action);
                    }));
            }
        }

        /// <summary>
        /// Serialises the actions with UTF-16 text encoding, rewinds so Compress copies from the
        /// start, and returns the compressed stream positioned at its end, so callers must reset
        /// Position before reading it.
        /// </summary>
        public Stream ToByteArray(List<BaseAction> Actions)
        {
            using (var writer = new DataBinaryWriter(new MemoryStream(), Encoding.Unicode, true))
            {
                writer.Write(Actions);
                writer.BaseStream.Position = 0;
                return Compress(writer.BaseStream);
            }
        }

        /// <summary>
        /// leaveOpen is true so disposing the DeflateStream writes its last block without closing
        /// output; output is returned with its position at the end.
        /// </summary>
        static Stream Compress(Stream input)
        {
            Stream output = new MemoryStream();

            using (var writer = new DeflateStream(output, CompressionMode.Compress, true))
                input.CopyTo(writer);

            return output;
        }

        /// <summary>
        /// Inflates the whole byte array into memory, then rewinds so the reader starts at the
        /// first byte.
        /// </summary>
        static Stream Decompress(byte[] input)
        {
            MemoryStream output = new MemoryStream();

            using (MemoryStream compressedInput = new MemoryStream(input))
            {
                using (var reader = new DeflateStream(compressedInput, CompressionMode.Decompress))
                    reader.CopyTo(output);
            }

            output.Position = 0;

            return output;

        }

        /// <summary>
        /// Inverse of ToByteArray. A file that ends early is reported as "Not enough data", and any
        /// other failure as an IOException carrying the original message.
        /// </summary>
        public List<BaseAction> FromByteArray(byte[] Data)
        {
            try
            {
                var inputdata = Decompress(Data);
                using (var reader = new DataBinaryReader(inputdata, Encoding.Unicode, false))
                    return new List<BaseAction>(reader.ReadActions<BaseAction>());
            }
            catch (EndOfStreamException)
            {
                throw new IOException("Not enough data");
            }
            catch (Exception ex)
            {
                throw new IOException("Unable to read file. " + ex.Message);
            }
        }

        ICommand _saveCommand;
        public ICommand SaveCommand
        {
            // Created on first use and reused; the command always executes SaveView and ignores
            // its parameter.
            get { return _saveCommand ?? (_saveCommand = new ExecuteCommands(param => SaveView(), true)); }
        }

        /// <summary>
        /// Order: licence gate, dataset tab check, collecting actions, naming prompt, write, then
        /// reload. Any step can end the save early.
        /// </summary>
        public void SaveView()
        {
            // Saving is unlimited when the premium expiry is still in the future or the build is
            // not the commercial one; otherwise a limit of five views applies.
            bool openflag = MainWindowVM.Instance.DataslyAccount.PremiumExpiration > DateTime.Now || !App.CommercialVersion;

            bool continueExecution = true;

            if (!openflag)
            {
                // The count and dialogs run synchronously on the UI thread, so continueExecution
                // is final before it is checked below.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    int views = 0;

                    foreach (var folder in Folders)
                    {
                        // Counts direct children of each root folder, which includes subfolder
                        // nodes; views inside subfolders are not counted. With roots holding 3 and
                        // 1 children the total is 4 and the user is asked; with 5 the save is
                        // refused.
                        views += folder.Children.Count;
                    }

                    if (views < 5)
                    {
                        int result = MessageDialog.Show("Info", null, $"The free version of Datasly will permit to save 5 data views.", new string[] { "Learn more", "Continue", "Cancel" });
                        // Button indexes: 0 opens a web page and stops, 1 continues, 2 stops.
                        if (result == 0)
                        {
                            System.Diagnostics.Process.Start("https://midalia.com/datasly#pricing");
                            continueExecution = false;
                        }
                        if (result == 1) { }
                        if (result == 2)
                        {
                            continueExecution = false;
                        }
                    }
                    else if (views >= 5)
                    {
                        MessageDialog.Show("Message", null, $"You have reached the limit to the number of data views that can be saved in the free version");

                        continueExecution = false;
                    }
                }));
            }

            if (!continueExecution)
                return;

            // Only a dataset tab can be saved; any other selected tab ends the save silently.
            if (!(MainWindowVM.Instance.TabControlVM.SelectedItem is DatasetTabItemVM dataset)) 
                return;

            string Name;

            // Keeps the first action for each description; two sorts both described the same way
            // are saved once. With MoreLinq's DistinctBy, all actions whose description is null
            // also collapse into one.
            Actions = GetDistinctActions(dataset.DataGridVM.Dataset);

            string actionsString = null;

            // Builds the preview shown in the prompt: one line per action, "-" plus its
            // description, or an empty line when it has none.
            foreach (DataAction action in Actions)
            {
                actionsString = actionsString + System.Environment.NewLine + (action.Description == null ? "" : "-" + action.Description);
            }

            actionsString += System.Environment.NewLine;

            // The dataset name is offered as the default; an empty or cancelled answer saves
            // nothing.
            Name = MessageDialog.ShowPrompt("Save Data View", null, $"This will save all actions you've performed on the dataset to a file which you can load back into similar datasets to restore the same actions performed.\r\n{actionsString}", dataset.DataGridVM.Dataset.Name);

            if (!String.IsNullOrEmpty(Name))
            {
                if (System.IO.File.Exists(System.IO.Path.Combine(DataViewsPath, Name + ".dataview")))
                {
                    // If the name is kept, File.Create below overwrites the existing file. An empty
                    // or cancelled answer saves nothing here either.
                    Name = MessageDialog.ShowPrompt("Save Data View", null, "A data view with the same name already exists. Enter a new name below or keep it as is to overwrite the existing file.", Name);
                    if (String.IsNullOrEmpty(Name)) return;
                }

                var result = ToByteArray(Actions);
                // Compress leaves the stream at its end, so it is rewound before copying to the
                // file.
                result.Position = 0;

                try
                {
                    // New views are always written to DataViewsPath, whatever folder is selected.
                    // A failure here is shown, and the tree is then not reloaded.
                    using (var fileStream = System.IO.File.Create(System.IO.Path.Combine(DataViewsPath, Name + ".dataview")))
                    {
                        result.CopyTo(fileStream);
                    }
                    // Reloads the tree so the new file shows, then brings the data view pane
                    // forward.
                    LoadDataViews();
                    MainWindowVM.Instance.ShowDataViewPane();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Unable to save data view file." + ex.Message);
                }
            }
        }

        public List<BaseAction> GetDistinctActions(Dataset Dataset)
        {
            // Also used by SaveView to pick what gets written: duplicates by Description are
            // dropped, keeping the earliest.
            return Dataset.Actions.DistinctBy(x => x.Description).ToList();
        }

        /// <summary>
        /// Visibility is reset to all-visible first, then each view is tested against the filter
        /// and those that fail are hidden.
        /// </summary>
        protected override void ApplyFilter(String Filter)
        {
            PreviewFilter(String.Empty);

            // Only the direct children of root folders are tested: views in the root folders and
            // the subfolder nodes themselves, not views inside subfolders.
            IEnumerable<NodeVM> nodes = Folders.SelectMany(c => c.Children);
            List<NodeVM> passed = new List<NodeVM>();
            List<NodeVM> failed = new List<NodeVM>();
            foreach (NodeVM node in nodes)
            {
                if (NodePassesFilter(node, Filter))
                {
                    passed.Add(node);
                }
                else
                {
                    failed.Add(node);
                }
            }
            foreach (NodeVM node in failed)
                node.Visibility = Visibility.Collapsed;
        }

        protected override void PreviewFilter(String Filter)
        {
            // Same scope as ApplyFilter; here each node is made visible or collapsed from its own
            // test alone.
            IEnumerable<NodeVM> nodes = Folders.SelectMany(c => c.Children);
            foreach (NodeVM node in nodes)
            {
                if (NodePassesFilter(node, Filter))
                {
                    node.Visibility = Visibility.Visible;
                }
                else
                {
                    node.Visibility = Visibility.Collapsed;
                }
            }
        }

        ICommand _addviewpathcommand;
        public ICommand AddViewPathCommand
        {
            // The command parameter is typed object, so this calls the dialog overload; its value
            // is not used.
            get { return _addviewpathcommand ?? (_addviewpathcommand = new ExecuteCommands(param => AddViewPath(param), true)); }
        }

        private void AddViewPath(Object Path)
        {
            var dialog = new CommonOpenFileDialog();

            dialog.Title = "Choose a folder";
            dialog.IsFolderPicker = true;
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            dialog.AllowNonFileSystemItems = false;
            dialog.DefaultDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            dialog.EnsureFileExists = true;
            dialog.EnsurePathExists = true;
            dialog.EnsureReadOnly = false;
            dialog.EnsureValidNames = true;
            dialog.Multiselect = false;
            dialog.ShowPlacesList = true;

            // The chosen folder is a string, so this reaches the overload that records it in the
            // XML.
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                var folder = dialog.FileName;
                AddViewPath(folder);
            }
        }

        /// <summary>
        /// Records a folder as a new top-level entry and reloads. When the XML does not exist yet,
        /// it is created with this folder as its only entry, without the default folder.
        /// </summary>
        private void AddViewPath(String Path)
        {
            XmlDocument xmlDoc = new XmlDocument();

            XmlNode rootNode = xmlDoc.CreateElement("RootNode");
            XmlNode pathNode = xmlDoc.CreateElement("Path");
            XmlNode pathsNode = xmlDoc.CreateElement("Paths");

            if (!File.Exists(XMLFilePath))
            {
                xmlDoc.AppendChild(rootNode);
                rootNode.AppendChild(pathsNode);
                XmlAttribute nsAttribute = xmlDoc.CreateAttribute("Path");
                nsAttribute.Value = Path;
                pathNode.Attributes.Append(nsAttribute);
                pathsNode.AppendChild(pathNode);
                xmlDoc.Save(XMLFilePath);
            }
            else if (File.Exists(XMLFilePath))
            {
                bool Exists = false;

                xmlDoc.Load(XMLFilePath);
                
                XmlNodeList pathsNodes = xmlDoc.SelectNodes("//RootNode/Paths/Path");

                // Exists is set only when a Path element nested under a top-level entry already
                // carries this folder; break leaves the inner loop only.
                foreach (XmlNode node in pathsNodes)
                {
                    foreach (XmlNode childNode in node)
                    {
                        if (childNode.Attributes["Path"].Value == Path)
                        {
                            Exists = true;
                            break;
                        }
                    }
                }

                if (!Exists)
                {
                    pathNode = xmlDoc.CreateElement("Path");
                    XmlAttribute nsAttribute = xmlDoc.CreateAttribute("Path");
                    nsAttribute.Value = Path;
                    pathNode.Attributes.Append(nsAttribute);
                    // Appended to the Paths element, so the folder becomes a new root in the tree.
                    xmlDoc.DocumentElement.SelectSingleNode("//RootNode/Paths").AppendChild(pathNode);
                    xmlDoc.Save(XMLFilePath);
                }
            }

            // Runs in both cases, so the tree shows the new folder at once.
            LoadDataViews();
        }

        /// <summary>
        /// For a drag this tree does not treat as valid, it allows the drop only when the source
        /// tree's DataContext is a DataViewTreeVM and every dragged node is a view. Otherwise every
        /// node must pass CanMoveNode for the target.
        /// </summary>
        protected override Boolean CanDropItem(DragEventArgs e)
        {
            NodeDragEventArgs args = new NodeDragEventArgs(e, this);
            if (!args.IsValid)
            {
                if (args.Tree != null && args.Tree.DataContext is DataViewTreeVM)
                {
                    if (!args.Nodes.All(n => n is ViewNodeVM))
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }


            foreach (NodeVM n in args.Nodes)
            {
                if (!CanMoveNode(n, args.Target))
                {
                    return false;
                }
            }
            return true;
        }

        protected override void DropItem(DragEventArgs e)
        {
            NodeDragEventArgs args = new NodeDragEventArgs(e, this);

            if (!args.IsValid)
            {
                // Nodes coming from a different tree are not moved.
                return;
            }
            else if (args.IsValid)
            {
                // Each dragged node is cast to ViewNodeVM, and its file is moved on disk; the tree
                // is then rebuilt from disk rather than updated node by node.
                foreach (ViewNodeVM n in args.Nodes)
                {
                    try
                    {
                        // Both tests compare against the first dragged node's parent for every
                        // node. Dropping onto that same folder, or onto a view in it, moves
                        // nothing.
                        if (args.Target is FolderNodeVM && args.Target != args.Nodes[0].Parent)
                        {
                            // A file with the same name already in the target folder is reported,
                            // and that view stays where it is.
                            File.Move(n.Path, Path.Combine(((FolderNodeVM)args.Target).Path, Path.GetFileName(n.Path)));
                        }
                        else if (args.Target is ViewNodeVM && args.Target.Parent != args.Nodes[0].Parent)
                        {
                            // Dropping onto a view moves the file into the folder that holds that
                            // view.
                            File.Move(n.Path, Path.Combine(((FolderNodeVM)args.Target.Parent).Path, Path.GetFileName(n.Path)));
                        }
                    }
                    catch (IOException ex)
                    {
                        MessageBox.Show("Unable to move data view file." + ex.Message);
                    }
                }
                // Reloads even when a move failed, so the tree shows where the files actually are.
                LoadDataViews();
            }
        }
    }
}
