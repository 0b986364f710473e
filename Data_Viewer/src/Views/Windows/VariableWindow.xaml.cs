/*
 * Shows a variable's properties as name/value rows and lets the user re-read a SAS data file with
 * a chosen number of format decimals. Assigning Variable fires VariablePropertyChanged, which
 * calls Update to rebuild the Properties rows. The two-argument constructor also stores the grid
 * view model and decides whether the decimal override is offered. Button_Click runs
 * UpdateColumnValues, which copies re-read values into the current variable, and then refreshes
 * the grid view.
 */
using CommonWPF.Views.Windows;
using DataModel.Data.DataFiles.Variables;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Data_Viewer.Views.Windows
{
    /// <summary>
    /// Interaction logic for VariableWindow.xaml
    /// </summary>
    public partial class VariableWindow : ChromeWindow
    {

        /// <summary>
        /// A dependency property for the Variable.
        /// </summary>
        public static readonly DependencyProperty VariableProperty = DependencyProperty.Register("Variable", typeof(Variable), typeof(VariableWindow), new PropertyMetadata(null, VariablePropertyChanged));
        
        /// <summary>
        /// Raw text of the decimal count; it is parsed into a short only in UpdateColumnValues.
        /// </summary>
        public string NumberOfDecimalValues
        {
            get; set;
        }

        /// <summary>
        /// Set once by the constructor; as a plain property, later changes raise no change
        /// notification.
        /// </summary>
        public bool ShowFormatDecimalOverride
        {
            get; set;
        }


        /// <summary>
        /// Gets or sets the variable underlying the variable window.
        /// </summary>
        public Variable Variable { get { return (Variable)GetValue(VariableProperty); } set { SetValue(VariableProperty, value); } }


        /// <summary>
        /// The setter is private so the same collection instance stays bound while Update clears
        /// and refills it.
        /// </summary>
        public ObservableCollection<Tuple<string, string>> Properties
        {
            get; private set;
        } = new ObservableCollection<Tuple<string, string>>();


        /// <summary>
        /// Set only by the two-argument constructor; used to find the dataset by name and to
        /// refresh the grid view.
        /// </summary>
        private ViewModels.Grids.DataGridVM DataGridVM;
        
        public VariableWindow()
        {
            InitializeComponent();
        }

        public VariableWindow(Variable Variable, ViewModels.Grids.DataGridVM DataGrid) : this()
        {
            // Assigning Variable runs Update right away, before DataGridVM is stored; Update does
            // not use DataGridVM.
            this.Variable = Variable;
            DataGridVM = DataGrid;

            //if variable is a sas variable, better check if the file is a sas file but set decimal
            //stuff wiw true when it is a sas variable
            //because thwere where some sas files where invalid so we need an extra check
            var dataset = Data_Viewer.ViewModels.Core.CoreVM.Instance.DataManager.Project.Datasets.FirstOrDefault(d => d.Name == DataGridVM.Dataset.Name);
            // Only the first project dataset with the grid's dataset name is used; with no match
            // the override stays hidden.
            if(dataset != null)
            {
                System.IO.FileInfo info = new System.IO.FileInfo(dataset.ID.Location);

                // Extension comparison is case-sensitive, so only a lowercase ".sas7bdat" file
                // counts as a SAS file here.
                if(info.Extension == ".sas7bdat")
                {
                    if (Variable.Type == VariableType.Numeric)
                        ShowFormatDecimalOverride = true;
                    else
                        ShowFormatDecimalOverride = false;

                }
                else
                {
                    ShowFormatDecimalOverride = false;
                }
            }
            else
            {
                ShowFormatDecimalOverride = false;
            }

        }

        private void Update()
        {
            // Rows are rebuilt in a fixed order: Name, then the SAS-only rows, then Type.
            Properties.Clear();
            Properties.Add(new Tuple<string, string>("Name", Variable.Name));

            if(Variable is SASVariable)
            {
                SASVariable A = (SASVariable)Variable;
                Properties.Add(new Tuple<string, string>("Label", A.Label));
                Properties.Add(new Tuple<string, string>("Length", A.Length.ToString()));
                Properties.Add(new Tuple<string, string>("Format", A.GetFullFormatString()));
                Properties.Add(new Tuple<string, string>("Informat", A.GetFullInformatString()));
            }

            Properties.Add(new Tuple<string, string>("Type", Variable.Type.ToString()));
        }

        /// <summary>
        /// Handles theVariable property changed event.
        /// </summary>
        private static void VariablePropertyChanged (DependencyObject Sender, DependencyPropertyChangedEventArgs Args)
        {
            // Update the information in the Window.
            VariableWindow T = (VariableWindow)Sender;
            T.Update();
        }

        private void UpdateColumnValues()
        {
            if (Variable is SASVariable sasVariable)
            {
                // Same name-based dataset lookup as the constructor.
                var dataset = Data_Viewer.ViewModels.Core.CoreVM.Instance.DataManager.Project.Datasets.FirstOrDefault(d => d.Name == DataGridVM.Dataset.Name);
                if (dataset != null)
                {
                    System.IO.FileInfo info = new System.IO.FileInfo(dataset.ID.Location);

                    if (info.Extension == ".sas7bdat")
                    {
                        IO.SASFileReader reader = new IO.SASFileReader();
                        short decimals;
                        try
                        {
                            // For example, "3" gives 3, while "abc" or "40000" (above the short
                            // maximum of 32767) shows the message and changes nothing.
                            decimals = Convert.ToInt16(NumberOfDecimalValues);
                        }
                        catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                        {
                            MessageBox.Show("The number of decimals must be a whole number.");
                            return;
                        }
                        reader.FormatNumberDecimals = decimals;
                        // The whole file is read again with the new decimal setting, and only its
                        // first dataset is searched by name.
                        DataModel.Data.DataFiles.DataFile Data_File = reader.ReadDataFile(dataset.ID.Location);
                        SASVariable variable = (SASVariable)Data_File.Datasets[0].Variables.FirstOrDefault(v => v.Name == Variable.Name);


                        // If no variable matches, the existing values are kept, but the rows are
                        // still rebuilt.
                        if (variable != null)
                        {
                            // Values are copied into the existing variable object, so the grid
                            // bound to it shows them after its view is refreshed.
                            sasVariable.Values = variable.Values;
                            sasVariable.FormatNumberDecimals = variable.FormatNumberDecimals;
                        }

                        Update();

                    }
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            UpdateColumnValues();
            // The refresh runs even when UpdateColumnValues returned early on bad input.
            DataGridVM.View.Refresh();
        }

    }
}
