using DataModel.Data.DataFiles.Variables;
using System;
using System.Windows.Media;

namespace Data_Viewer.ViewModels.Trees.Nodes
{
    /// <summary>
    /// Represents a variable node in a tree
    /// </summary>
    public class ColorNodeVM : NodeVM
    {
        /// <summary>
        /// Backing field
        /// </summary>
        private Variable _variable;

        /// <summary>
        /// Backing field
        /// </summary>
        private int _index;

        /// <summary>
        /// Backing field
        /// </summary>
        private SolidColorBrush _color;

        /// <summary>
        /// Gets or sets the variable
        /// </summary>
        public Variable Variable
        {
            // Variable, Index and Color raise no change notification in this class, so a later
            // change is not pushed to bindings from here.
            get { return _variable; }
            set { _variable = value; }
        }

        /// <summary>
        /// Gets or sets the index of the variable
        /// </summary>
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }
        
        /// <summary>
        /// Gets or sets the color of the node
        /// </summary>
        public SolidColorBrush Color
        {
            get { return _color; }
            set { _color = value; }
        }

        /// <summary>
        /// Creates a new ColorNodeVM object
        /// </summary>
        /// <param name="Name">Node name</param>
        /// <param name="Index">Index of the variable this node represents</param>
        /// <param name="Color">Color</param>
        public ColorNodeVM(string Name, int Index, SolidColorBrush Color)
        {
            // The constructor leaves Variable unset, so it is null until assigned.
            this.Name = Name;
            this.Color = Color;
            this.Index = Index;
        }
    }
}
