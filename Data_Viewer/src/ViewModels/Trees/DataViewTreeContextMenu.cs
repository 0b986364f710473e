/*
 * Provides the context menu for the data-view tree, with commands on the selected node to execute
 * a view, list the actions stored in a view's file, rename a node inline, and delete a view or
 * folder. Every command reads the Tree property when it is enabled or run, so Tree must be
 * assigned before the menu is used. The enable checks look at Tree.SelectedItems, and each command
 * works on its first element. Listing reads the node's file, turns it into actions through
 * Tree.FromByteArray and builds one text line per action. Rename and Delete keep the disk in step
 * with the tree: a renamed view's file is moved, a deleted view's file is removed, and deleting a
 * folder edits the XML file at Tree.XMLFilePath and rebuilds the tree.
 */
using CommonWPF;
using CommonWPF.Commands;
using CommonWPF.ViewModels.ContextMenus;
using Data_Viewer.ViewModels.Trees.Nodes;
using DataModel.Data.DataManagement;
using DataModel.Data.DataManagement.Actions;
using CommonWPF.Views.Messages;
using System.Xml.Linq;
using System.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xaml;

namespace Data_Viewer.ViewModels.Trees
{
    /// <summary>
    /// Items are added in the constructor in the order they are displayed. Apart from the inherited
    /// Items, the only state is Tree.
    /// </summary>
    public class DataViewTreeContextMenu : ContextMenuVM
    {

        /// <summary>
        /// The constructor does not set this property, and every enable check dereferences it, so
        /// the owner must assign it before the menu opens.
        /// </summary>
        public DataViewTreeVM Tree { get; set; }

        public DataViewTreeContextMenu() : base()
        {
            // Add apply view action on selected dataset
            this.Items.Add(new MenuItemVM("Apply on selected dataset", new DelegateCommand<object>(
                Parameter => { return Tree.SelectedItems.Count == 1 && Tree.SelectedItems[0].Parent != null; },
                Parameter =>
                {
                    // The enable check guarantees exactly one selected node that has a parent.
                    // That node is passed to ExecuteNode as a view node.
                    Tree.ExecuteNode(((ViewNodeVM)Tree.SelectedItems[0]));
                }
            ), ImageProvider.GetAbsoluteUrl("Resources/General/EditTextIcon.png", "Data_Viewer")));

            // Add list actions
            this.Items.Add(new MenuItemVM("List actions in data view", new DelegateCommand<object>(
                Parameter => { return Tree.SelectedItems.Count == 1 && Tree.SelectedItems[0].Parent != null; },
                Parameter =>
                {
                    List<BaseAction> actions = new List<BaseAction>();
                    try
                    {
                        // The file is the view node's own Path, in whichever folder it sits. A
                        // read or parse failure (a folder node has no file) shows a message and
                        // stops the command.
                        var bytes = File.ReadAllBytes(((ViewNodeVM)Tree.SelectedItems[0]).Path);
                        actions = Tree.FromByteArray(bytes);
                    }
                    catch
                    {
                        MessageBox.Show("Unable to read data view file.");
                        return;
                    }

                    // Appending onto null treats it as empty, so the text begins with a line break
                    // and each action adds another line. For example, two listed actions give a
                    // break, the first line, a break, and the second line. With no actions, or
                    // none of the types below, null reaches the dialog.
                    String output = null;
                    foreach (var action in actions)
                    {
                        // The runtime type is tested branch by branch and the first match wins, so
                        // a type that derives from an earlier-tested type is described by that
                        // earlier branch. A type matching no branch adds nothing. Most branches
                        // append the name directly after Description with no space, so any spacing
                        // has to come from the Description text.
                        var dataAcction = (DataAction)action;
                        if (dataAcction is VariableRenameAction)
                        {
                            // The rename line reads the description, the old name, " to ", and
                            // then the new name.
                            output += Environment.NewLine + dataAcction.Description + ((VariableRenameAction)dataAcction)._oldName +
                                " to " + ((VariableRenameAction)dataAcction).Name;
                        }
                        else if (dataAcction is SortAction)
                        {
                            output += Environment.NewLine + dataAcction.Description +
                                (((SortAction)dataAcction).Variable != null ? ((SortAction)dataAcction).Variable.Name : "");

                        }
                        else if (dataAcction is ExcludeFilterAction)
                        {
                            output += Environment.NewLine + dataAcction.Description +
                                (((ExcludeFilterAction)dataAcction).Variable != null ? ((ExcludeFilterAction)dataAcction).Variable.Name : "");
                        }
                        else if (dataAcction is AddVariableAction)
                        {
                            output += Environment.NewLine + dataAcction.Description +
                                (((AddVariableAction)dataAcction).Variable != null ? ((AddVariableAction)dataAcction).Variable.Name : "");
                        }
                        else if (dataAcction is AddDatasetAction)
                        {
                            output += Environment.NewLine + dataAcction.Description +
                                (((AddDatasetAction)dataAcction).Dataset != null ? ((AddDatasetAction)dataAcction).Dataset.Name : "");
                        }
                        else if (dataAcction is DatasetMoveAction)
                        {
                            output += Environment.NewLine + dataAcction.Description;
                        }
                        else if (dataAcction is VariableMoveAction)
                        {
                            if (((VariableMoveAction)dataAcction).Variable != null)
                            {
                                output += Environment.NewLine + dataAcction.Description +
                                    " " + ((VariableMoveAction)dataAcction).Variable.Name;
                            }
                            else
                            {
                                // Without a Variable, the name comes from the element of Source at
                                // NewIndex; for NewIndex 2 that is the third element. When Source
                                // is null, null is appended, which adds no text.
                                output += Environment.NewLine + dataAcction.Description +
                                    " " + (((VariableMoveAction)dataAcction).Source != null ? ((VariableMoveAction)dataAcction).Source.ElementAt(((VariableMoveAction)dataAcction).NewIndex).Name : null);
                            }
                        }
                        else if (dataAcction is FormatAction)
                        {
                            // A format line names the dataset when Variable is null and names the
                            // variable otherwise.
                            if (((FormatAction)dataAcction).Variable == null)
                            {
                                output += Environment.NewLine + dataAcction.Description +
                                    ((FormatAction)dataAcction).Dataset.Name;
                            }
                            else
                            {
                                output += Environment.NewLine + dataAcction.Description +
                                    ((FormatAction)dataAcction).Variable.Name;
                            }
                        }
                        else if (dataAcction is GroupAction)
                        {
                            // The variables are joined with ", ", and each one's text comes from
                            // its ToString. Three variables give "a, b, c" after the description.
                            output += Environment.NewLine + dataAcction.Description +
                               (((GroupAction)dataAcction).Variables != null ? String.Join(", ", ((GroupAction)dataAcction).Variables.ToList()) : null);
                        }
                        else if (dataAcction is AutoGroupAction)
                        {
                            output += Environment.NewLine + dataAcction.Description;
                        }
                        else if (dataAcction is ClearVariableFiltersAction)
                        {
                            output += Environment.NewLine + dataAcction.Description;
                        }
                        else if (dataAcction is DatasetFilterAction)
                        {
                            output += Environment.NewLine + dataAcction.Description +
                                (((DatasetFilterAction)dataAcction).Value != null ? ((DatasetFilterAction)dataAcction).Value.FullName : "");
                        }
                        else if (dataAcction is DatasetRenameAction)
                        {
                            // The " to " part is added only when a new name exists; otherwise the
                            // line holds only the description.
                            output += Environment.NewLine + dataAcction.Description +
                                (((DatasetRenameAction)dataAcction).Name != null ? " to " + ((DatasetRenameAction)dataAcction).Name : null);
                        }
                        else if (dataAcction is MarkDatasetFormats)
                        {
                            output += Environment.NewLine + dataAcction.Description +
                               (((MarkDatasetFormats)dataAcction).Dataset != null ? ((MarkDatasetFormats)dataAcction).Dataset.Name : "");
                        }
                        else if (dataAcction is MultiDataAction)
                        {
                            // A compound action contributes one line per inner action's
                            // Description, and its own description is not shown.
                            foreach (var ac in ((MultiDataAction)dataAcction).Actions)
                            {
                                output += Environment.NewLine + ac.Description;
                            }
                        }
                        else if (dataAcction is UngroupAction)
                        {
                            // This branch builds its text from a fixed phrase plus the group's
                            // name instead of from Description.
                            output += Environment.NewLine + "Ungroup variables in group " +
                                ((UngroupAction)dataAcction).Group.Name;
                        }
                        else if (dataAcction is UngroupAllAction)
                        {
                            output += Environment.NewLine + ((UngroupAllAction)action).Description;
                        }
                        else if (dataAcction is VariableRelabelAction)
                        {
                            output += Environment.NewLine + ((VariableRelabelAction)action).Description +
                                ((VariableRelabelAction)action)._oldLabel + " to " + ((VariableRelabelAction)action).Label;
                        }

                    }

                    // All collected lines are shown in a single dialog after the loop, so the
                    // whole list appears at once.
                    MessageDialog.Show("Actions", null, output, "Ok");
                }
            ), ImageProvider.GetAbsoluteUrl("Resources/General/EditTextIcon.png", "Data_Viewer")));

            // A null entry is placed in Items between the two viewing commands and the two editing
            // commands.
            this.Items.Add(null);

            // Add Rename
            this.Items.Add(new MenuItemVM("Rename", new DelegateCommand<object>(
                Parameter => { return Tree.SelectedItems.Count == 1 && Tree.SelectedItems[0].Parent != null; },
                Parameter =>
                {
                    // Let them edit text directly on the tree
                    var node = Tree.SelectedItems[0];
                    String oldValue = node.Name;
                    node.IsEditing = true;

                    // The handler uses the node that was selected when Rename was chosen.
                    node.EditFinished += () =>
                    {
                        // If text edited, then rename the data view file
                        node.Name = node.EditingValue;

                        // See if file exists, then rename it. A view's file is its node's Path, in
                        // whichever folder it sits; a folder node has none. With no file, only the
                        // node name changes. If the move fails, for example because the target
                        // name exists, the node keeps its new name.
                        String FilePath = (node as ViewNodeVM)?.Path;
                        // File.Exists returns false for a null path, so a folder node, or a view
                        // whose file is gone, skips the move.
                        if (File.Exists(FilePath))
                        {
                            try
                            {
                                // The new file stays in the old folder and takes the edited name
                                // plus ".dataview". For example, "views\Sales.dataview" renamed to
                                // "Q1" becomes "views\Q1.dataview". Path is updated only after
                                // Move succeeds, so on failure the node still points at the old
                                // file.
                                File.Move(FilePath, Path.Combine(Path.GetDirectoryName(FilePath), node.Name + ".dataview"));
                                ((ViewNodeVM)node).Path = Path.Combine(Path.GetDirectoryName(FilePath), node.Name + ".dataview");
                            }
                            catch(Exception Ex)
                            {
                                MessageBox.Show("Unable to rename file.\n\r" + Ex.Message);
                            }
                        }
                    };
                }
            ), ImageProvider.GetAbsoluteUrl("Resources/General/EditTextIcon.png", "Data_Viewer")));

            // Add Delete
            this.Items.Add(new MenuItemVM("Delete", new DelegateCommand<object>(
                Parameter => { return Tree.SelectedItems.Count == 1; },
                Parameter =>
                {
                    // Only view and folder nodes are handled, and any other node type makes the
                    // command do nothing. Unlike the other commands, Delete's enable check does
                    // not require a parent.
                    String NodePath=null;
                    if (Tree.SelectedItems[0] is ViewNodeVM)
                    {
                        // The node is taken out of its parent before the file is deleted. If the
                        // deletion fails, the node stays gone from the tree while the file remains
                        // on disk.
                        NodePath = ((ViewNodeVM)Tree.SelectedItems[0]).Path;

                        // Remove the node from the tree
                        Tree.SelectedItems[0].Parent.Children.Remove(Tree.SelectedItems[0]);

                        // See if file exists, then delete it
                        if (File.Exists(NodePath))
                        {
                            try
                            {
                                File.Delete(NodePath);
                            }
                            catch (Exception Ex)
                            {
                                MessageBox.Show("Unable to delete file.\n\r" + Ex.Message);
                            }
                        }
                    }
                    else if(Tree.SelectedItems[0] is FolderNodeVM)
                    {
                        // For a folder, no directory on disk is deleted; instead its entries are
                        // removed from the XML file at Tree.XMLFilePath.
                        NodePath = ((FolderNodeVM)Tree.SelectedItems[0]).Path;

                        // Load the XML file
                        XDocument doc = XDocument.Load(Tree.XMLFilePath);
                        // Every "Path" element at any depth whose first attribute equals the
                        // folder's path is removed, so duplicate entries go together. When nothing
                        // matches, the file is simply saved again unchanged.
                        doc.Descendants("Path").Where(n => n.FirstAttribute.Value == NodePath).Remove();
                        // The document is saved before the tree reload, so the tree is rebuilt
                        // only after the file on disk has changed.
                        doc.Save(Tree.XMLFilePath);

                        // Reload the tree
                        Tree.LoadDataViews();
                    }
                }
            ), ImageProvider.GetAbsoluteUrl("Resources/General/AddVariableIcon.png", "Data_Viewer")));
        }

    }
}
