/*
 * Tree node for one variable. It keeps Name and Icon in step with the variable's PropertyChanged
 * events, and it turns an inline rename into a VariableRenameAction. Setting Variable unbinds the
 * old variable and binds the new one through the virtual Bind and Unbind, which subclasses extend.
 */
using DataModel.Data.DataFiles.Variables;
using Data_Viewer.ViewModels.Trees;
using Data_Viewer.ViewModels.Core;
using Data_Viewer.ViewModels.Windows;
using DataModel.Data.DataManagement;
using DataModel.Data.DataManagement.Actions;
using Utilities;
using Data_Viewer.ViewModels.Tabs;
using Data_Viewer.Commands;

namespace Data_Viewer.ViewModels.Trees.Nodes.VariableNodes
{
    public class VariableNodeVM : NodeVM
    {
        private Variable _variable;

        public Variable Variable
        {
            get { return _variable; }
            // Unbind needs the old variable still in the field, so it runs before the assignment.
            set
            {
                if (_variable != null)
                {
                    Unbind();
                }
                _variable = value;
                if (_variable != null)
                {
                    Bind();
                }
            }
        }

        public VariableNodeVM() : base()
        {
            
        }

        public VariableNodeVM(Variable Variable) : this()
        {
            this.Variable = Variable;
        }

        protected override void OnEditStarting()
        {
            EditingValue = Variable.Name;
        }

        protected override void OnEditFinished()
        {
            VariableRenameAction Action = new VariableRenameAction(Variable, EditingValue);
            // The action is run through the DataManager and then recorded on the dataset of the
            // selected tab. This cast requires that tab to be a DatasetTabItemVM.
            CoreVM.Instance.DataManager.Execute(Action);

            ((DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem).DataGridVM.Dataset.Actions.Add(Action);
        }

        protected virtual void Bind()
        {
            Name = Variable.Name;
            Variable.PropertyChanged += Variable_PropertyChanged;
            UpdateIcon();
        }

        /// <summary>
        /// A "Type" change updates only the icon. A "Name" change updates the text, which
        /// subclasses can override to add more.
        /// </summary>
        protected virtual void Variable_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Name"))
            {
                Name = Variable.Name;
            }
            else if (e.PropertyName.Equals("Type"))
            {
                UpdateIcon();
            }
        }

        private void UpdateIcon()
        {
            Icon = DynamicImages.GetImage(Variable);
        }

        protected virtual void Unbind()
        {
            Variable.PropertyChanged -= Variable_PropertyChanged;
        }
    }
}
