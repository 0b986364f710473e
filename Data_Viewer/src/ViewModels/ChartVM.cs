/*
 * Builds charts for the dataset in the selected tab by writing the chosen variables into a hidden
 * Excel workbook through COM interop and exporting the chart Excel draws as a PNG in the temp
 * folder. The constructor fills two checkable item lists, one for the X axis and one for the Y
 * axis, from the dataset's variables. Setting XText or YText turns the checked items into
 * XAxisVariable and YAxisVariables. Generate() checks these, copies and trims the dataset so the X
 * variable comes first, then calls Generate(Dataset), which fills the sheet, picks the Excel chart
 * type and loads the exported image into ChartImage. The workbook, Excel instance and temp image
 * file are kept across calls; Generate() and CloseExcel() close them.
 */
using ComboCheckBox;
using Common;
using DataModel;
using DataModel.Data.Analysis;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using Data_Viewer.Commands;
using Data_Viewer.ViewModels.Tabs;
using Data_Viewer.ViewModels.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using Utilities.Collections;

namespace Data_Viewer.ViewModels
{
    /// <summary>
    /// View model for the charting tab; every public property raises PropertyChanged so WPF
    /// bindings refresh when it is set.
    /// </summary>
    internal class ChartVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the bindable properties below; the two ICollectionView fields hold
        /// the views over the X and Y item lists built in the constructor.
        /// </summary>
        private string _selectedyaxisvar;
        private string _charttype;
        private BitmapImage _chartimage;
        private double _chartWidth;
        private double _chartHeight;
        private string _chartImagePath;
        private bool _activated;
        private ICollectionView _xdatasouorce;
        private ICollectionView _ydatasouorce;
        private string _xtext;
        private string _ytext;

        public string SelectedYAxisVariable
        {
            get
            {
                return _selectedyaxisvar;
            }
            set
            {
                _selectedyaxisvar = value;
                this.OnPropertyChanged("SelectedYAxisVariable");
            }
        }

        public string ChartType
        {
            get
            {
                return _charttype;
            }
            set
            {
                _charttype = value;
                OnPropertyChanged("ChartType");
            }
        }

        public BitmapImage ChartImage
        {
            get
            {
                return _chartimage;
            }
            set
            {
                _chartimage = value;
                OnPropertyChanged("ChartImage");
            }
        }

        public double ChartWidth
        {
            get
            {
                return _chartWidth;
            }
            set
            {
                _chartWidth = value;
                OnPropertyChanged("ChartWidth");
            }
        }

        public double ChartHeight
        {
            get
            {
                return _chartHeight;
            }
            set
            {
                _chartHeight = value;
                OnPropertyChanged("ChartHeight");
            }
        }

        public string ChartImagePath
        {
            get
            {
                return _chartImagePath;
            }
            set
            {
                _chartImagePath = value;
                OnPropertyChanged("ChartImagePath");
            }
        }

        public bool Activated
        {
            get
            {
                return _activated;
            }
            set
            {
                _activated = value;
                OnPropertyChanged("Activated");
            }
        }

        public ICollectionView XAxisDataSource
        {
            get
            {
                return _xdatasouorce;
            }
            set
            {
                _xdatasouorce = value;
                OnPropertyChanged("XAxisDataSource");
            }
        }
        public ICollectionView YAxisDataSource
        {
            get
            {
                return _ydatasouorce;
            }
            set
            {
                _ydatasouorce = value;
                OnPropertyChanged("YAxisDataSource");
            }
        }

        public string XText
        {
            get
            {
                return _xtext;
            }
            set
            {
                _xtext = value;
                OnPropertyChanged("XText");

                // Assigning the view to itself raises PropertyChanged for XAxisDataSource, so
                // controls bound to the list refresh after the text changes.
                XAxisDataSource = XAxisDataSource;
                // Only the first checked item becomes the X variable; if nothing is checked
                // XAxisVariable becomes null, and Generate() then stops with a message.
                XAxisVariable = XAxisDataSource.Cast<Item>().Where(v => v.IsChecked).FirstOrDefault();
            }
        }

        public string YText
        {
            get
            {
                return _ytext;
            }
            set
            {
                _ytext = value;
                OnPropertyChanged("YText");

                // Re-raises PropertyChanged for the Y list so bound controls refresh.
                YAxisDataSource = YAxisDataSource;
                // Every checked item, in list order, becomes a Y series; a new list is built each
                // time, so earlier references to YAxisVariables do not see later changes.
                YAxisVariables = new List<Item>(YAxisDataSource.Cast<Item>().Where(v => v.IsChecked));
            }
        }

        // Storing the variables as an easier, non-wpf dependant type.
        public Item XAxisVariable = null;
        /// <summary>
        /// These are plain fields, not properties, so changing them raises no PropertyChanged; they
        /// are refreshed only through the XText and YText setters.
        /// </summary>
        public List<Item> YAxisVariables = null;

        // Used to check if the user has purchased the necessary features.
        private bool premiumEnabled = MainWindowVM.Instance.DataslyAccount.PremiumExpiration > DateTime.Now || !App.CommercialVersion;

        // Interops Workbook and Worksheet used to dynamically view, hide and edit the Excel file.
        public Workbook wb;
        /// <summary>
        /// The Excel application is created in Generate(Dataset) and quit by Generate() or
        /// CloseExcel(); ShowExcel() reads its Workbooks, so it must not be null when a chart image
        /// exists.
        /// </summary>
        public Worksheet sheet;
        public Microsoft.Office.Interop.Excel.Application excel = null;

        // Commands to be used in View (xaml) and the appropiate action methods to execute.
        private ICommand _clickGenerateCommand;
        /// <summary>
        /// Each command is created on first read and then cached; its can-execute flag is passed by
        /// value at that moment, so later changes to the bool fields do not reach an already
        /// created command.
        /// </summary>
        private ICommand _clickExcelCommand;
        private ICommand _setChartCommand;
        private ICommand _deleteSeriesCommand;

        private bool _canExecuteGenerate;
        private bool _canExecuteExcel;
        private bool _canExecuteSetChart;
        private bool _canExecuteDeleteSeries;

        public ICommand ClickGenerateCommand
        {
            get
            {
                // The parameterless Generate() runs the validation and dataset preparation, not
                // Generate(Dataset) directly.
                return _clickGenerateCommand ?? (_clickGenerateCommand = new ChartCommands(param => this.Generate(), _canExecuteGenerate));
            }
        }
        public ICommand ClickExcelCommand
        {
            get
            {
                return _clickExcelCommand ?? (_clickExcelCommand = new ChartCommands(param => this.ShowExcel(), _canExecuteExcel));
            }
        }
        public ICommand SetChartCommand
        {
            get
            {
                return _setChartCommand ?? (_setChartCommand = new ChartCommands(param => this.SetChart(param), _canExecuteSetChart));
            }
        }
        public ICommand DeleteSeriesCommand
        {
            get
            {
                return _deleteSeriesCommand ?? (_deleteSeriesCommand = new ChartCommands(param => this.DeleteSeries(param), _canExecuteDeleteSeries));
            }
        }

        /// <summary>
        /// Passed to COM methods in place of an optional argument so Excel applies its own default.
        /// </summary>
        private static object useDefault = Type.Missing;

        /// <summary>
        /// Needs the selected tab to be a DatasetTabItemVM; otherwise the cast below throws and no
        /// view model is created.
        /// </summary>
        public ChartVM()
        {
            YAxisVariables = new List<Item>();
            // Scatter is the starting chart type, so the dropdown image matches it.
            ChartImagePath = "/Data_Viewer;component/Resources/ChartingDropdown/scatter.png";
            ChartType = "Scatter";

            _canExecuteGenerate = true;
            _canExecuteExcel = true;
            _canExecuteSetChart = true;
            _canExecuteDeleteSeries = true;

            // Displaying the variables in the X and Y axis drag and drop areas at the top of the charting tab.
            var datax = new ObservableCollection<Item>();
            // The X and Y lists get separate Item objects for each variable, so checking a
            // variable on one axis does not check it on the other.
            var datay = new ObservableCollection<Item>();
            var currentds = (DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem;
            // Boolean and Date variables are skipped, so they can never be placed on either axis.
            foreach (var item in currentds.DataGridVM.Dataset.Variables)
            {
                // Only SAS variables carry a label; for other variable types the label stays null.
                var sasitem = item as SASVariable;

                if (item.Type == VariableType.Boolean)
                    continue;
                else if (item.Type == VariableType.Date)
                    continue;
                
                datax.Add(new Item
                {
                    Name = item.Name,
                    Label = sasitem?.Label,
                    IsChecked = false
                });
                datay.Add(new Item
                {
                    Name = item.Name,
                    Label = sasitem?.Label,
                    IsChecked = false
                });
            }

            // The default views wrap the collections, so checking an item in the UI changes the
            // same Item objects that the XText and YText setters read.
            XAxisDataSource = CollectionViewSource.GetDefaultView(datax);
            YAxisDataSource = CollectionViewSource.GetDefaultView(datay);
        }     

        /// <summary>
        /// Generate finds the inputs used for charting, verifies them, creates a smaller Dataset with only the necessary variables, and calls the respective charting function.
        /// </summary>
        private void Generate()
        {
            // Checks run in order X, Y, chart type, and the first one missing shows its message
            // and ends the call without touching the current chart.
            if (XAxisVariable == null)
            {
                var dialog = CommonWPF.Views.Messages.MessageDialog.Show("Message", null, "Missing X-Axis variable. Please drag a variable to the X-Axis.", new[] { "OK" });
                return;
            }
            else if (YAxisVariables.Count == 0)
            {
                var dialog = CommonWPF.Views.Messages.MessageDialog.Show("Message", null, "Missing Y-Axis variable. Please drag a variable to the Y-Axis.", new[] { "OK" });
                return;
            }
            else if (ChartType == "Select")
            {
                var dialog = CommonWPF.Views.Messages.MessageDialog.Show("Message", null, "Missing chart type. Please select a chart type.", new[] { "OK" });
                return;
            }
            // Deleting the previous chart's image.
            if (ChartImage != null)
            {
                // Clears the backing field and then the property, so bindings get PropertyChanged
                // with a null image.
                _chartimage = null;
                ChartImage = null;
            }
            // Deleting the previously generated chart if there is one.
            if (excel != null)
            {
                // The previous workbook is closed without saving and Excel is quit before a new
                // instance is created in Generate(Dataset).
                if (excel.Workbooks.Count != 0)
                {
                    if(wb != null)
                    {
                        wb.Close(false, Type.Missing, Type.Missing);
                    }
                    excel.Quit();
                }
            }

            var currentds = (DatasetTabItemVM)MainWindowVM.Instance.TabControlVM.SelectedItem;

            try
            {
                // Copy the dataset to create the chart without altering it.
                var newds = currentds.DataGridVM.Dataset.Copy();
                // Clear the variables that have been hidden because they shouldn't be part of the graph.
                newds.HiddenVariables.Clear();
                // Get the variables that compose the X and the Y axis and create a new dataset with only those variables.
                HashedObservableCollection<Variable> selectedvariables = new HashedObservableCollection<Variable>(newds.Variables.Where(vname => vname.Name == XAxisVariable.Name || YAxisVariables.Any(iname => iname.Name == vname.Name)));
                // Only the X variable and the checked Y variables remain, in the dataset's own
                // order, so the Y columns later written to the sheet follow that order.
                newds.Variables = selectedvariables;

                // If the X axis is not first in the ObservableCollection of Variables then move it up to the top.
                if (selectedvariables[0].Name != XAxisVariable.Name)
                {
                    // Generate(Dataset) treats Variables[0] as the X axis and writes it to column
                    // A, so X is moved to index 0; for example the order Y1, X, Y2 becomes X, Y1,
                    // Y2.
                    int xindex = selectedvariables.IndexOf(selectedvariables.First(v => v.Name == XAxisVariable.Name));
                    selectedvariables.Move(xindex, 0);
                }

                // Call the corresponding charting function with the new Dataset
                Generate(newds);
            }
            catch (OutOfMemoryException)
            {
                // Out-of-memory errors get their own message; any other exception from copying,
                // filtering or drawing falls to the generic message below.
                MessageBox.Show("Datasly ran out of memory during generating of the chart. Consider installing the 64-bit version of Datasly to solve this issue.");
            }
            catch (Exception)
            {
                MessageBox.Show("An error occured when generating the chart.");
            }
        }

        /// <summary>
        /// SetChart is used to select the chart type.
        /// </summary>
        /// <param name="param">Parameter represents the chart type. Examples include Line, Boxplot, Bar, Scatter, Bubble, Pie.</param>
        private void SetChart(object param)
        {
            // The type is stored whatever the text; an unknown value such as "Select" keeps the
            // previous image path, and Generate() refuses "Select".
            ChartType = param.ToString();

            switch (ChartType)
            {
                case "Boxplot":
                    ChartImagePath = "/Data_Viewer;component/Resources/ChartingDropdown/boxplot.png";
                    break;
                case "Line":
                    ChartImagePath = "/Data_Viewer;component/Resources/ChartingDropdown/line.png";
                    break;
                case "Bar":
                    ChartImagePath = "/Data_Viewer;component/Resources/ChartingDropdown/column.png";
                    break;
                case "Scatter":
                    ChartImagePath = "/Data_Viewer;component/Resources/ChartingDropdown/scatter.png";
                    break;
                case "Pie":
                    ChartImagePath = "/Data_Viewer;component/Resources/ChartingDropdown/pie.png";
                    break;
                case "Bubble":
                    ChartImagePath = "/Data_Viewer;component/Resources/ChartingDropdown/bubble.png";
                    break;
                case "Area":
                    ChartImagePath = "/Data_Viewer;component/Resources/ChartingDropdown/area.png";
                    break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Delete series in charting.
        /// </summary>
        /// <param name="param">Parameter name is the name of the variable to be erased from the charting series.</param>
        private void DeleteSeries(object param)
        {
            if (param == null) return;

            string series = param.ToString();

            var elementtobedeleted = YAxisDataSource.Cast<Item>().Where(v => v.Name == series).FirstOrDefault();
            // Unchecking the item removes it from the Y selection. Setting the Y text then
            // notifies bound controls and rebuilds YAxisVariables, also while the Y list was
            // never opened.
            elementtobedeleted.IsChecked = false;

            // Rebuilds the comma-separated Y text from the items still checked, for example "A, C"
            // when A and C stay checked; the YText setter then rebuilds YAxisVariables.
            YText = string.Join(", ", YAxisDataSource.Cast<Item>().Where(v => v.IsChecked).Select(v => v.Name));

            // When series remain, the last one becomes the selected Y variable and the chart is
            // redrawn; when none remain, the image is cleared and no chart is drawn.
            if (YAxisVariables.Count != 0)
            {
                SelectedYAxisVariable = YAxisVariables[YAxisVariables.Count - 1].Name;
                this.Generate();
            }
            else
            {
                SelectedYAxisVariable = "";
                this.ChartImage = null;
            }
        }
        
        /// <summary>
        /// ShowExcel checks the active tab and the dataset it contains, calls the Generate function if there are no previously created charts and shows it to the user.
        /// Otherwise just shows excel with the generated chart.
        /// </summary>
        private void ShowExcel()
        {
            // The premium dialog runs inside a dispatcher call and can only set this flag to
            // false; returning button index 0 opens the pricing page and index 1 cancels.
            bool continueExecution = true;

            if (!premiumEnabled)
            {
                System.Windows.Application.Current.Dispatcher.Invoke((System.Action)(() =>
                {
                    var dialog = CommonWPF.Views.Messages.MessageDialog.Show("Info", null, "To view your chart in Excel you must purchase the Data Analytics feature.", new[] { "Learn more", "Cancel" });
                    if (dialog == 0)
                    {
                        System.Diagnostics.Process.Start("https://vendor.example/pricing");
                        continueExecution = false;
                    }
                    if (dialog == 1)
                    {
                        continueExecution = false;
                    }
                }));

            }


            if (!continueExecution) return;

            // A chart must be on screen first; when a workbook already exists Excel is only made
            // visible, otherwise the chart is generated again before showing Excel.
            if (ChartImage == null)
            {
                CommonWPF.Views.Messages.MessageDialog.Show("Message", null, "You must generate a chart before being able to view it in Excel.", new[] { "OK" });
                return;
            }
            else if (excel.Workbooks.Count != 0)
                excel.Visible = true;
            else // No charts were created, generate a chart.
            {
                Generate();
                excel.Visible = true;
            }
        }
        
        /// <summary>
        /// Create an Excel file with the values of the Dataset in parenthesis. Then calls the respective chart functions depending on the selected chart type.
        /// </summary>
        /// <param name="Dataset">Dataset of the current SelectedTab in DatasetTabControlVM.</param>
        public void Generate(Dataset Dataset)
        {
            // A new hidden Excel instance is started on every call; the caller is expected to have
            // quit the previous one.
            excel = new Microsoft.Office.Interop.Excel.Application();
            excel.Visible = false;

            // Workbook is created to store the symmetrical Dataset as worksheet.
            wb = excel.Workbooks.Add(useDefault);
            // Sheets is 1-based in Excel interop, so index 1 is the first sheet.
            sheet = wb.Sheets[1];

            // Deletes all the worksheets but one since it is not necessary.
            excel.Calculation = XlCalculation.xlCalculationManual;
            // Sheets are deleted from the last index down to 2, so removing one does not shift the
            // index of the next one to delete.
            for (int i = wb.Worksheets.Count; i >= 2; i--)
                (wb.Worksheets[i]).Delete();

            sheet.Name = Dataset.Name;
            // Screen updating is turned off along with manual calculation while the sheet is
            // filled, and both are turned back on at the end of the method.
            excel.ScreenUpdating = false;
            // Number of columns is equal to the number of variables.
            int numcol = Dataset.Variables.Count;
            // Row to start writing variables.
            int startrow = 1;
            // Number of rows is equal to the maximum number of values in one of the variables.
            int numrow = Dataset.Variables.Max(v => v.Values.Count);

            // Only add the variables that have observations.
            if (numcol > 0)
            {
                // This local is not read again in the method.
                bool isSASDataset = Dataset is SASDataset;

                // Row 0 holds the headers and rows 1 to numrow the values; the whole block is
                // written to the sheet in one Range.Value assignment instead of cell by cell.
                var valuearray = new object[startrow + numrow, numcol];

                for (var c = 0; c < Dataset.Variables.Count; c++)
                {
                    // Label variable.
                    string label = null;
                    // The header is the name plus the SAS label in parentheses when there is one,
                    // for example "AGE (Age in years)"; Boolean variables never get a label.
                    if (Dataset.Variables[c].Type == VariableType.Boolean)
                        label = "";
                    else
                        label = string.IsNullOrEmpty((Dataset.Variables[c] as SASVariable)?.Label) ? "" : " (" + ((SASVariable)Dataset.Variables[c]).Label + ")";

                    valuearray[0, c] = Dataset.Variables[c].Name + label;

                    // Add variables to the array.
                    for (var r = 0; r < numrow; r++)
                    {
                        // Values are read up to numrow, the longest variable's count, for every
                        // column.
                        var currvalue = Dataset.Variables[c].Values[r].Content;

                        if (Dataset.Variables[c].DataFormat != null)
                        {
                            // A data format, when present, turns the raw content into its
                            // formatted value before it is written.
                            currvalue = Dataset.Variables[c].DataFormat.GetValue(currvalue);
                        }

                        if (Dataset.Variables[c].Type == VariableType.String)
                        {
                            var txt = VariableContent.ToText(currvalue);
                            // The text "NULL" is written as an empty cell.
                            if (txt.Equals("NULL"))
                            {
                                txt = String.Empty;
                            }

                            valuearray[r + startrow, c] = txt;
                        }
                        else if (Dataset.Variables[c].Type == VariableType.Numeric)
                        {
                            DateTime date;
                            double number;
                            if (!double.TryParse(VariableContent.ToText(currvalue), out number) && DateTime.TryParse(VariableContent.ToText(currvalue), out date))
                            {
                                var txt = VariableContent.ToText(currvalue);
                                if (txt.Equals("NULL"))
                                {
                                    txt = String.Empty;
                                }

                                valuearray[r + startrow, c] = txt;
                            }
                            else
                            {
                                double newdouble = Convert.ToDouble(currvalue);
                                // Negative infinity is written as an empty cell; any other double,
                                // such as 3.5, is written as a number.
                                if (newdouble.Equals(double.NegativeInfinity))
                                    valuearray[r + startrow, c] = "";
                                else
                                    valuearray[r + startrow, c] = newdouble;

                            }
                        }
                    }
                }

                // New range from the first cell to all the Dataset's variables being represented with a start at A1.
                Range range = ((Range)sheet.Cells[1, 1]).Resize[valuearray.GetLength(0), valuearray.GetLength(1)];
                // The entire range is rewritten as a whole.
                range.Value = valuearray;

                // Freezes the header row so it stays visible while scrolling.
                sheet.Application.ActiveWindow.SplitRow = 1;
                sheet.Application.ActiveWindow.FreezePanes = true;

                // Selects A2, the first data cell, only when there is at least one data row.
                if (numrow > 0)
                {
                    Range range2 = sheet.Cells[(1 + startrow), 1];
                    range2.Select();
                }

                // Set the header row to be in bold and to wrap the words to fit the width of the cells.
                var range3 = sheet.Range["A1", Common.Extensions.GetColumnLetter(Dataset.Variables.Count) + startrow.ToString()];
                // Formats row 1 from A to the last variable's column letter, which covers exactly
                // the header cells.
                range3.Font.Bold = true;
                range3.WrapText = true;
                range3.HorizontalAlignment = XlHAlign.xlHAlignCenter;

                // Format the values in General format so that they are right aligned automatically.
                sheet.Columns.NumberFormat = "General";

                // Default chart type changed to a weird one to avoid problems.
                var xlcharttype = XlChartType.xl3DArea;

                // Boxplot is built by a VBA macro inside the workbook; every other type only picks
                // an Excel chart type here and is drawn after the switch.
                switch (ChartType)
                {
                    case "Boxplot":
                        try
                        {
                            dynamic xlModule;
                            xlModule = wb.VBProject.VBComponents.Add(Microsoft.Vbe.Interop.vbext_ComponentType.vbext_ct_StdModule);
                            dynamic xlCodeMod;
                            xlCodeMod = xlModule.CodeModule;
                            // New code is appended after any lines the module already has.
                            int intCodeLine = xlCodeMod.CountOfLines + 1;
                            string procName = "Create_Boxplot";
                            string vbaCode = "Public Sub " + procName + "()" + "\r\n";
                            // Widths are written with the invariant culture so the VBA source
                            // always uses a decimal point; the chart is placed at 250, 70 like the
                            // non-boxplot charts.
                            vbaCode += "  ActiveSheet.Shapes.AddChart2(-1, xlBoxwhisker, 250, 70, " + ChartWidth.ToString(CultureInfo.InvariantCulture) + ", " + ChartHeight.ToString(CultureInfo.InvariantCulture) + ", True).Select" + "\r\n";
                            vbaCode += "  ActiveChart.HasLegend = True" + "\r\n";
                            vbaCode += "  ActiveChart.HasTitle = True" + "\r\n\r\n";
                            for (int i = 0; i < YAxisVariables.Count; i++)
                            {
                                // Quotes in the series name are doubled so the name stays a valid
                                // VBA string literal.
                                vbaCode += "  ActiveChart.FullSeriesCollection(" + (i + 1).ToString() + ").Name = \"" + (YAxisVariables[i].Name + " by " + XAxisVariable.Name).Replace("\"", "\"\"") + "\"" + "\r\n";
                                // Y series i reads column i+2 (B, C, ...) from row 2 to the X
                                // variable's count + 1; with 10 values and one Y variable that is
                                // $B$2:$B$11.
                                vbaCode += "  ActiveChart.FullSeriesCollection(" + (i + 1).ToString() + ").Values = \"$" + Common.Extensions.GetColumnLetterFixed(i + 2) + "$2:$" + Common.Extensions.GetColumnLetterFixed(i + 2) + "$" + (Dataset.Variables[0].Values.Count + 1).ToString() + "\"" + "\r\n";
                                vbaCode += "  ActiveChart.FullSeriesCollection(" + (i + 1).ToString() + ").XValues = \"$A$2:$A$" + (Dataset.Variables[0].Values.Count + 1).ToString() + "\"" + "\r\n";
                            }
                            // The macro ends by exporting the chart to chart.png in the temp
                            // folder, which is loaded just below.
                            vbaCode += "  ActiveChart.ApplyLayout 5, XlChartType.xlBoxwhisker" + "\r\n\r\n";
                            vbaCode += "  ActiveChart.Export \"" + Path.GetTempPath() + "chart.png\"" + "\r\n"
                            + "End Sub";
                            xlCodeMod.InsertLines(intCodeLine, vbaCode);
                            // Runs the macro by its workbook-qualified name; the 30 missing
                            // arguments fill Run's optional parameter list.
                            excel.Run(string.Format("{0}!{1}.{2}", wb.Name, xlModule.Name, procName),
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                            BitmapImage newchartimg = new BitmapImage();
                            using (FileStream chartstream = File.OpenRead(Path.GetTempPath() + "chart.png"))
                            {
                                newchartimg.BeginInit();
                                // OnLoad reads the whole image into memory before the stream is
                                // disposed, so the temp file is not kept open and can be
                                // overwritten or deleted later.
                                newchartimg.CacheOption = BitmapCacheOption.OnLoad;
                                newchartimg.StreamSource = chartstream;
                                newchartimg.EndInit();
                            }

                            // When Activated is false the image gets the watermark overlay before
                            // it is shown.
                            if (!this.Activated)
                            {
                                newchartimg = AddOverlayToBitmap(newchartimg);
                            }

                            this.ChartImage = newchartimg;
                        }
                        catch (Exception e)
                        {
                            // Excel refuses VBProject access unless trust for the VBA project
                            // object model is on, so that specific message gets instructions
                            // instead of the raw error.
                            if (e.Message.Contains("Programmatic access to Visual Basic Project is not trusted"))
                                CommonWPF.Views.Messages.MessageDialog.Show("Error", null, "Please enable programmatic access to Visual Basic in Excel to use the Boxplot feature.\n\nThis can be accessed at File > Options > Trust Center > Trust Center Settings > Macro Settings > Trust access to the VBA project object model.", new[] { "OK" });
                            else
                                MessageBox.Show("Error generating Boxplot chart\r\n" + e.Message);

                            // A temp image left from this or an earlier run is deleted so it is
                            // not loaded later as the chart.
                            if (File.Exists(Path.GetTempPath() + "chart.png"))
                            {
                                File.Delete(Path.GetTempPath() + "chart.png");
                            }
                        }
                        break;
                    case "Line":
                        xlcharttype = XlChartType.xlLine;
                        break;
                    case "Bar":
                        xlcharttype = XlChartType.xlColumnClustered;
                        break;
                    case "Scatter":
                        xlcharttype = XlChartType.xlXYScatter;
                        break;
                    case "Pie":
                        xlcharttype = XlChartType.xlPie;
                        break;
                    case "Bubble":
                        xlcharttype = XlChartType.xlBubble;
                        break;
                    case "Area":
                        xlcharttype = XlChartType.xlArea;
                        break;
                    default:
                        break;
                }

                // ChartObject manages the ChartType (in this case new ChartObject type defined as the static charttype by user)
                if (ChartType != "Boxplot")
                {
                    ChartObjects xlCharts = (ChartObjects)sheet.ChartObjects();
                    // Position 250, 70 and the ChartWidth and ChartHeight sizes are in points, as
                    // for the boxplot macro.
                    ChartObject myChart = (ChartObject)xlCharts.Add(250, 70, ChartWidth, ChartHeight);
                    Chart chartPage = myChart.Chart;
                    chartPage.ChartType = xlcharttype;

                    // X values run from A2 down to row count + 1 because row 1 holds the headers;
                    // 10 values give A2:A11.
                    Range XRange = sheet.Range["A2", "A" + (Dataset.Variables[0].Values.Count + 1).ToString()];

                    SeriesCollection seriesCollection = chartPage.SeriesCollection();

                    // One series per Y variable, reading column i+2 over the same rows as the X
                    // range.
                    for (int i = 0; i < YAxisVariables.Count; i++)
                    {
                        Series series = seriesCollection.NewSeries();
                        series.Name = YAxisVariables[i].Name + " by " + XAxisVariable.Name;
                        series.XValues = XRange;
                        series.Values = sheet.Range[Common.Extensions.GetColumnLetterFixed(i + 2) + "2", Common.Extensions.GetColumnLetterFixed(i + 2) + (Dataset.Variables[0].Values.Count + 1).ToString()];
                    }

                    // Activate the chart and export the chart as image and save it in the TEMP folder.
                    myChart.Activate();
                    // The export overwrites chart.png in the temp folder; the file is then read
                    // back into a BitmapImage.
                    chartPage.Export(Path.GetTempPath() + "chart.png", "PNG", false);

                    // Show the chart in the window
                    BitmapImage newchartimg = new BitmapImage();
                    using (FileStream chartstream = File.OpenRead(Path.GetTempPath() + "chart.png"))
                    {
                        newchartimg.BeginInit();
                        newchartimg.CacheOption = BitmapCacheOption.OnLoad;
                        newchartimg.StreamSource = chartstream;
                        newchartimg.EndInit();
                    }

                    if (!this.Activated)
                    {
                        newchartimg = AddOverlayToBitmap(newchartimg);
                    }

                    this.ChartImage = newchartimg;
                }
                
            }

            // Restores normal calculation and screen updating that were turned off at the start.
            excel.Calculation = XlCalculation.xlCalculationAutomatic;
            excel.ScreenUpdating = true;
            _canExecuteExcel = true;
        }

        /// <summary>
        /// Draws the logo resource onto a copy of the chart image and returns it as a new
        /// BitmapImage; the input image is not changed.
        /// </summary>
        private BitmapImage AddOverlayToBitmap(BitmapImage bi)
        {
            Bitmap source = null;

            using (var outStream = new MemoryStream())
            {
                // The WPF image is encoded to BMP in memory so System.Drawing can read it.
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bi));
                enc.Save(outStream);
                var tmpImg = new Bitmap(outStream);

                // The copy no longer depends on outStream, which is disposed when the using block
                // ends.
                source = new Bitmap(tmpImg);
            }

            var watermark = Data_Viewer.Properties.Resources.midalia_logo_300x58_transparent;
            watermark.MakeTransparent();

            using (Graphics grD = Graphics.FromImage(source))
            {
                // The logo's top-left corner is placed at the middle of the chart size; for a 600
                // by 400 chart that is (300, 200).
                grD.DrawImage(watermark, (float)(this.ChartWidth / 2), (float)(this.ChartHeight / 2));
            }

            MemoryStream ms = new MemoryStream();
            // The result is encoded back to BMP; the stream is rewound before it becomes the
            // source of the new BitmapImage.
            source.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);

            BitmapImage bmpimg = new BitmapImage();
            bmpimg.BeginInit();
            ms.Seek(0, SeekOrigin.Begin);
            bmpimg.StreamSource = ms;
            bmpimg.EndInit();

            return bmpimg;
        }

        /// <summary>
        /// Draws a box plot with the Windows Forms chart control and saves it to chart.png in the
        /// temp folder; Variables[0] gives the X groups and only Variables[1] gives the Y values.
        /// </summary>
        private void boxplot(Dataset ds)
        {
            var chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            chart1.Series.Add("S1");
            chart1.ChartAreas.Add("ChartArea1");
            chart1.ChartAreas[0].Visible = true;
            chart1.ChartAreas[0].Position.Auto = true;
            chart1.Series[0].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.BoxPlot;
            // Indexed X values space the boxes evenly whatever the X numbers are.
            chart1.Series[0].IsXValueIndexed = true;
            chart1.Height = Convert.ToInt32(ChartHeight);
            chart1.Width = Convert.ToInt32(ChartWidth);

            System.Windows.Forms.DataVisualization.Charting.Series series = new System.Windows.Forms.DataVisualization.Charting.Series
            {
                Name = "X-Axis",
                BorderWidth = 1,
                IsVisibleInLegend = false,
                ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.BoxPlot,
                IsXValueIndexed = true
            };

            List<double> xaxisvaluelist = new List<double>();
            for (int i = 0; i < ds.Variables[0].Values.Count; i++)
            {
                List<double> Yaxislist = new List<double>();
                double currentxaxisvalue = Convert.ToDouble(ds.Variables[0].Values[i].Content);

                // Each distinct X value is handled once; for X values 1, 1, 2 with Y values 4, 6,
                // 5, X=1 gets the box for [4, 6] and X=2 the box for [5].
                if (xaxisvaluelist.Contains(currentxaxisvalue))
                {
                    continue;
                }

                Yaxislist = GetYAxisValues(ds, currentxaxisvalue);
                xaxisvaluelist.Add(Convert.ToDouble(ds.Variables[0].Values[i].Content));

                double median = Statistics.GetMedian(Yaxislist.ToArray());
                double min = Yaxislist.ToArray().Min();
                double max = Yaxislist.ToArray().Max();
                double average = Yaxislist.ToArray().Average();
                double q1 = Statistics.Qi(Yaxislist.ToArray(), 0.25);
                double q3 = Statistics.Qi(Yaxislist.ToArray(), 0.75);
                // The BoxPlot point takes its six Y values in this order: lower whisker, upper
                // whisker, lower box, upper box, average, median.
                double[] y = { min, max, q1, q3, average, median };

                series.Points.Add(new System.Windows.Forms.DataVisualization.Charting.DataPoint(currentxaxisvalue, y));
            }

            series.Legend = "Legend1";
            series.IsVisibleInLegend = true;
            chart1.Series.Add(series);
            chart1.SaveImage(System.IO.Path.GetTempPath() + "chart.png", System.Windows.Forms.DataVisualization.Charting.ChartImageFormat.Png);
        }

        /// <summary>
        /// Gathers the second variable's values on every row whose X value equals the given one
        /// exactly, in row order.
        /// </summary>
        private List<double> GetYAxisValues(Dataset ds, double currentxaxisvalue)
        {
            List<double> list = new List<double>();
            for (int i = 0; i < ds.Variables[0].Values.Count; i++)
            {
                if (Convert.ToDouble(ds.Variables[0].Values[i].Content) != currentxaxisvalue)
                {
                    continue;
                }

                list.Add(Convert.ToDouble(ds.Variables[1].Values[i].Content));
            }

            return list;
        }

        /// <summary>
        /// Closes the workbook without saving, quits Excel and removes the exported image from the
        /// temp folder.
        /// </summary>
        public void CloseExcel()
        {
            if (excel != null)
            {
                if (wb != null)
                {
                    wb.Close(false, Type.Missing, Type.Missing);
                }

                excel.Quit();
            }

            if (File.Exists(Path.GetTempPath() + "chart.png"))
            {
                File.Delete(Path.GetTempPath() + "chart.png");
            }
        }

        /// <summary>
        /// Property changed event for data binding of enabled and visible.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string PropName)
        {
            // The handler is checked for null, so raising the event with no subscribers does
            // nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }
    }
}
