namespace Data_Viewer.Views.TextBoxes {
    /// <summary>
    /// Interaction logic for SelectableTextBlock.xaml
    /// </summary>
    public partial class SelectableTextBlock : System.Windows.Controls.TextBox {
        /// <summary>
        /// The XAML makes this a read-only, borderless, transparent TextBox, so it looks like a
        /// TextBlock but its text can be selected and copied.
        /// </summary>
        public SelectableTextBlock() {
            InitializeComponent();
        }
    }
}
