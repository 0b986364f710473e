using System.Windows;
using System.Windows.Input;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement;
using DataModel.Data.DataManagement.Actions;

namespace CommonWPF.Views
{
    /// <summary>
    /// Indicator for the formats applicable to a variable
    /// </summary>
    public partial class FormatsIndicator
    {
        /// <summary>
        /// Gets or sets the variable this control represents
        /// </summary>
        public Variable Variable
        {
            get { return (Variable)GetValue(VariableProperty); }
            set { SetValue(VariableProperty, value); }
        }

        /// <summary>
        /// Backing-field  for the DependencyProperty VariableProperty
        /// </summary>
        public static readonly DependencyProperty VariableProperty =
            DependencyProperty.Register("Variable", typeof(Variable), typeof(FormatsIndicator), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the visibility used
        /// when the variable is not active
        /// </summary>
        public Visibility InactiveVisibility
        {
            // Defaults to Collapsed when not set, per the property metadata.
            get { return (Visibility)GetValue(InactiveVisibilityProperty); }
            set { SetValue(InactiveVisibilityProperty, value); }
        }

        /// <summary>
        /// Backing-field for the DependencyProperty InactiveVisibilityProperty
        /// </summary>
        public static readonly DependencyProperty InactiveVisibilityProperty =
            DependencyProperty.Register("InactiveVisibility", typeof(Visibility), typeof(FormatsIndicator), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatsIndicator"/> class.
        /// </summary>
        public FormatsIndicator()
        {
            InitializeComponent();
            // The control subscribes to its own event, so clicks on any child also bubble here.
            MouseLeftButtonDown += FormatsIndicator_MouseLeftButtonDown;
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the FormatsIndicator control.
        /// Executes a format action on the variable when a format applies to it.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        private void FormatsIndicator_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Without a variable or an applicable format the click does nothing and stays
            // unhandled, so it keeps bubbling to parent elements.
            if (Variable == null || Variable.ApplicableFormat == null) return;

            DataManager.Default.Execute(new FormatAction(Variable));
            // Marked handled only after the action runs, so ancestors never also react to a click
            // that formatted the variable.
            e.Handled = true;
        }
    }
}
