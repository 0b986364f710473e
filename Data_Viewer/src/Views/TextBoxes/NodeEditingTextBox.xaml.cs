/*
 * Text box for renaming a tree node in place. It takes focus and selects all its text once loaded.
 * Editing ends by setting the bound NodeVM's IsEditing to false, either when Return is pressed or
 * when keyboard focus leaves the box.
 */
using Data_Viewer.ViewModels.Trees.Nodes;
using System.Windows;
using System.Windows.Input;

namespace Data_Viewer.Views.TextBoxes {
    /// <summary>
    /// Interaction logic for NodeEditingTextBox.xaml
    /// </summary>
    public partial class NodeEditingTextBox : System.Windows.Controls.TextBox {
        public static readonly DependencyProperty NodeProperty = DependencyProperty.Register(
            "Node", typeof(NodeVM), typeof(NodeEditingTextBox), new PropertyMetadata(null)
        );
        public NodeVM Node {
            get {
                return (NodeVM)GetValue(NodeProperty);
            }
            set {
                SetValue(NodeProperty, value);
            }
        }

        public NodeEditingTextBox() {
            // Focus is requested here and again on Loaded, where FocusManager makes this box the
            // focused element of its parent's focus scope.
            Focus();
            InitializeComponent();
            IsKeyboardFocusWithinChanged += NodeEditingTextBox_IsKeyboardFocusWithinChanged;
            KeyDown += NodeEditingTextBox_KeyDown;
            Loaded += NodeEditingTextBox_Loaded;
        }

        private void NodeEditingTextBox_Loaded(object sender, RoutedEventArgs e) {
            FocusManager.SetFocusedElement(Parent , this);
            SelectAll();
        }

        /// <summary>
        /// Return ends editing; Node is expected to be set by then. The key is handled, so the
        /// tree's Enter binding does not also open the node.
        /// </summary>
        private void NodeEditingTextBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                Node.IsEditing = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Fires on both gaining and losing focus. Only a loss ends editing, and a missing Node is
        /// skipped here, unlike on the Return path.
        /// </summary>
        private void NodeEditingTextBox_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (IsKeyboardFocusWithin) {
                return;
            }

            if (Node == null) { return; }
            Node.IsEditing = false;
        }
    }
}
