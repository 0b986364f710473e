using CommonWPF;
using CommonWPF.Commands;
using CommonWPF.ViewModels.ContextMenus;
using CommonWPF.Views.Windows;
using DataModel.Data.Analysis;
using DataModel.Data.DataFiles.Variables;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Data_Viewer.Views.Windows
{
    /// <summary>
    /// An interactive window showing an anlysis summary and distribution plot.
    /// </summary>
    public partial class NumericDataSummaryWindow : ChromeWindow
    {
        /// <summary>
        /// A dependency property representing the underlying numeric data summary.
        /// </summary>
        public static readonly DependencyProperty SummaryProperty = DependencyProperty.Register("Summary", typeof(NumericDataSummary), typeof(NumericDataSummaryWindow), new PropertyMetadata(null, SummaryPropertyChanged));
         
        /// <summary>
        /// Gets or sets the underlying numeric data summary.
        /// </summary>
        public NumericDataSummary Summary { get { return (NumericDataSummary)GetValue(SummaryProperty); } set { SetValue(SummaryProperty, value); } }
          
        #region Events

        /// <summary>
        /// A dependency property for the InspectValuesCommand.
        /// </summary>
        public static readonly DependencyProperty InspectValuesCommandProperty = DependencyProperty.Register("InspectValuesCommand", typeof(ICommand), typeof(NumericDataSummaryWindow), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets a command that will open a grid filtered to include the values from a particular
        /// distribution.
        /// </summary>
        public ICommand InspectValuesCommand { get { return (ICommand)GetValue(InspectValuesCommandProperty); } set { SetValue(InspectValuesCommandProperty, value); } }

        /// <summary>
        /// A dependency property for the FilterKeepValuesCommand.
        /// </summary>
        public static readonly DependencyProperty FilterKeepValuesCommandProperty = DependencyProperty.Register("FilterKeepValuesCommand", typeof(ICommand), typeof(NumericDataSummaryWindow), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets a command that will provide an interface to keep only the values from the current summary.
        /// </summary>
        public ICommand FilterKeepValuesCommand { get { return (ICommand)GetValue(FilterKeepValuesCommandProperty); } set { SetValue(FilterKeepValuesCommandProperty, value); } }

        /// <summary>
        /// A dependency property for the FilterExcludeValuesCommand.
        /// </summary>
        public static readonly DependencyProperty FilterExcludeValuesCommandProperty = DependencyProperty.Register("FilterExcludeValuesCommand", typeof(ICommand), typeof(NumericDataSummaryWindow), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets a command that will provide an interface to exclude all the values from the current summary.
        /// </summary>
        public ICommand FilterExcludeValuesCommand { get { return (ICommand)GetValue(FilterExcludeValuesCommandProperty); } set { SetValue(FilterExcludeValuesCommandProperty, value); } }

        #endregion

        /// <summary>
        /// Defines some basic context menu options.
        /// </summary>
        public NumericDataSummaryWindow()
        {
            // Initialize components
            this.InitializeComponent();

            // Add the InspectValues plot context menu item.
            ContextMenuVM DistContextMenu = new ContextMenuVM();
            // Each command receives the plot item under the mouse when the menu opened, not the
            // menu parameter. The command properties are read at click time, so they may be
            // assigned after construction but must be set by then.
            DistContextMenu.Items.Add(new MenuItemVM("View values in grid", new DelegateCommand<object>((object Parameter) => { this.InspectValuesCommand.Execute(this.Plot.ContextMenuHitResult.HitResult.Item); })));
            // Keep and exclude share the same hit item as "View values in grid" and differ only in
            // the command they invoke.
            DistContextMenu.Items.Add(new MenuItemVM("Filter", 
                new MenuItemVM("Keep only this value", new DelegateCommand<object>((object Parameter) => { this.FilterKeepValuesCommand.Execute(this.Plot.ContextMenuHitResult.HitResult.Item); }), CommonWPF.ImageProvider.GetAbsoluteUrl("/Resources/Filtering/IncludeValuesIcon.png", "Data_Viewer")),
                new MenuItemVM("Exclude this value", new DelegateCommand<object>((object Parameter) => { this.FilterExcludeValuesCommand.Execute(this.Plot.ContextMenuHitResult.HitResult.Item); }), CommonWPF.ImageProvider.GetAbsoluteUrl("/Resources/Filtering/ExcludeValuesIcon.png", "Data_Viewer")) ) { Icon = CommonWPF.ImageProvider.GetAbsoluteUrl("Resources/General/FilterIcon.png", "Data_Viewer") }
            );

            // The menu view model becomes the DataContext of the series context menu, whose items
            // bind to it.
            this.Plot.SeriesContextMenu.DataContext = DistContextMenu;
        }

        /// <summary>
        /// Initializes a new instance of the NumericDataSummaryWindow.
        /// </summary>
        /// <param name="Variable">The variable summarized by the underlying summary.</param>
        /// <param name="Summary">The numeric data summary.</param>
        public NumericDataSummaryWindow(Variable Variable, NumericDataSummary Summary) : this()
        {
            // Update object fields.
            this.Summary = Summary;

            // (Re)Build the summary.
            this.UpdateTitle(Variable);
        }

        /// <summary>
        /// Converts a value to a double. This method parses strings if necessary.
        /// </summary>
        /// <param name="Value">The value to convert.</param>
        /// <returns>The value of the converted value.</returns>
        protected double? ToNumber(object Value)
        {
            // Check to see if we have a number.
            if (Utilities.Extensions.IsNumber(Value))
                return Convert.ToDouble(Value);

            // Check to see if we can parse it.
            double Result;
            // TryParse uses the current culture, so "1,5" reads as 1.5 under a comma-decimal
            // culture. Strings that do not parse give null and are dropped from the plot.
            if (double.TryParse(Value.ToString(), out Result))
                return Result;

            // Otherwise return null.
            return null;
        }

        /// <summary>
        /// A class containing properies to display in the properties control.
        /// </summary>
        protected class Property
        {
            /// <summary>
            /// The name of the property.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// The string representation of the value of the property.
            /// </summary>
            public string Value { get; set; }

            /// <summary>
            /// Initializes a new instance of the Property object.
            /// </summary>
            public Property() { }

            /// <summary>
            /// Initializes a new instance of the Property object.
            /// </summary>
            /// <param name="Name">The name of the property.</param>
            /// <param name="Value">An object to display.</param>
            public Property(string Name, object Value)
            {
                this.Name = Name;
                // ToString uses the current culture, so a rounded 2.346 may show as "2,346".
                this.Value = Value.ToString();
            }

            /// <summary>
            /// Initializes a new instance of the Property object.
            /// </summary>
            /// <param name="Name">The name of the property.</param>
            /// <param name="Value">A string to display.</param>
            public Property(string Name, string Value)
            {
                this.Name = Name;
                this.Value = Value;
            }
        }

        /// <summary>
        /// Updates the plot.
        /// </summary>
        private void UpdatePlot()
        {
            // Create the color of the points and the outline.
            // rgb(83, 195, 213)
            OxyPlot.OxyColor PointColor = OxyPlot.OxyColor.FromRgb(83, 195, 213);

            // Initialize a new model.
            Plot.Model = new OxyPlot.PlotModel();
            Plot.Model.TitleColor = OxyPlot.OxyColor.FromRgb(50, 50, 50);
            Plot.Model.SubtitleColor = OxyPlot.OxyColors.Gray;
            Plot.Model.PlotAreaBorderColor = PointColor;
            Plot.Model.PlotAreaBackground = OxyPlot.OxyColors.Transparent;

            // Create a series
            OxyPlot.Series.ScatterSeries Points = new OxyPlot.Series.ScatterSeries();

            // We want to convert each number to a double, filter any items that do not convert,
            // convert to an array to trigger the query, 
            // add it to the scatter series.
            Points.Points.AddRange(
                this.Summary.Data.
                Select(v => this.ToNumber(v)).
                Where(v => v != null).
                Cast<double>().
                ToArray().
                Select(n => new OxyPlot.Series.ScatterPoint(0, n) { Value = n })
                );

            // Set the display attributes of the scatter series.
            Points.MarkerType = OxyPlot.MarkerType.Circle;
            Points.MarkerFill = PointColor;
            Points.MarkerSize = 4;

            // Initialize the axis controls for the value axis.
            OxyPlot.Axes.LinearAxis ValueAxis = new OxyPlot.Axes.LinearAxis()
            {
                Position = OxyPlot.Axes.AxisPosition.Left,
                Minimum = this.Summary.Min - 1,
                Maximum = this.Summary.Max + 1
            };
            // The value axis is on the left. Its range pads the data by one unit on
            // each side, e.g. Min 2 and Max 10 give 1 to 11, so the extreme points are not drawn
            // on the border.
            ValueAxis.TextColor = OxyPlot.OxyColors.Gray;
            ValueAxis.FontSize = 13;

            // Initialize the secondary axis properties.
            OxyPlot.Axes.LinearAxis BottomAxis = new OxyPlot.Axes.LinearAxis()
            {
                Position = OxyPlot.Axes.AxisPosition.Bottom
            };
            // Every point sits at x = 0, making the plot a one-dimensional strip. The bottom axis
            // has no meaning, and its labels are hidden by drawing them transparent.
            BottomAxis.TextColor = OxyPlot.OxyColors.Transparent;

            // Add the axis controls to the plot model.
            Plot.Model.Axes.Clear();
            Plot.Model.Axes.Add(ValueAxis);
            Plot.Model.Axes.Add(BottomAxis);

            // Add the series to the plot model.
            Plot.Model.Series.Clear();
            Plot.Model.Series.Add(Points);

            // Check to see if premium is expired.
            bool Premium = ViewModels.Windows.MainWindowVM.Instance.LanririoAccount.PremiumExpiration > DateTime.Now
                || !App.CommercialVersion;
            // Premium holds while the account's expiration lies in the future, or always when this
            // is not the commercial version. Otherwise a faint logo is drawn behind the points.
            if (!Premium)
            {
                // Convert the midalia logo to a png and create an OxyImage instance of it.
                System.Drawing.Bitmap BackgroundImage = Data_Viewer.Properties.Resources.midalia_logo_300x58;
                // The bitmap is encoded to PNG in memory because OxyImage takes encoded image
                // bytes.
                System.IO.MemoryStream MS = new System.IO.MemoryStream();
                BackgroundImage.Save(MS, ImageFormat.Png);
                OxyPlot.OxyImage OXI = new OxyPlot.OxyImage(MS.ToArray());
                // ToArray has already copied the bytes, so closing the stream does not affect the
                // image.
                MS.Close();

                // Create the image annotation
                OxyPlot.Annotations.ImageAnnotation MidaliaIcon = new OxyPlot.Annotations.ImageAnnotation();
                MidaliaIcon.ImageSource = OXI;
                MidaliaIcon.Opacity = 0.2;
                // Position and size are fractions of the plot area. This centres the logo at half
                // its width and 0.4 of its height.
                MidaliaIcon.X = new OxyPlot.PlotLength(0.5, OxyPlot.PlotLengthUnit.RelativeToPlotArea);
                MidaliaIcon.Y = new OxyPlot.PlotLength(0.5, OxyPlot.PlotLengthUnit.RelativeToPlotArea);
                MidaliaIcon.Width = new OxyPlot.PlotLength(0.5, OxyPlot.PlotLengthUnit.RelativeToPlotArea);
                MidaliaIcon.Height = new OxyPlot.PlotLength(0.4, OxyPlot.PlotLengthUnit.RelativeToPlotArea);
                // BelowSeries keeps the data points drawn on top of the logo.
                MidaliaIcon.Layer = OxyPlot.Annotations.AnnotationLayer.BelowSeries;
                MidaliaIcon.HorizontalAlignment = OxyPlot.HorizontalAlignment.Center;
                MidaliaIcon.VerticalAlignment = OxyPlot.VerticalAlignment.Middle;
                MidaliaIcon.Interpolate = true;
                Plot.Model.Annotations.Add(MidaliaIcon);
            }

            // Add the difference properties control.
            List<Property> Properties = new List<Property>();
            // Total counts every data item, numbers or not. The numeric count comes from the
            // summary and can be smaller when some items are not numbers.
            Properties.Add(new Property("Total values", this.Summary.Data.Length));
            Properties.Add(new Property("Numeric values", this.Summary.NumericValues.Length));
            // Rounding to three decimals is for display only, e.g. 2.34567 shows as 2.346. The
            // summary keeps full precision.
            Properties.Add(new Property("Mean", Math.Round(this.Summary.Mean, 3)));
            Properties.Add(new Property("Geometric Mean", Math.Round(this.Summary.GeometricMean, 3)));
            Properties.Add(new Property("Min", Math.Round(this.Summary.Min, 3)));
            Properties.Add(new Property("Max", Math.Round(this.Summary.Max, 3)));
            Properties.Add(new Property("Median", Math.Round(this.Summary.Median, 3)));
            Properties.Add(new Property("Q1", Math.Round(this.Summary.FirstQuarter, 3)));
            Properties.Add(new Property("Q3", Math.Round(this.Summary.ThirdQuarter, 3)));

            // Ternary operator to consider which StdDev type we should display.
            double StdDev = (Data_Viewer.Properties.Settings.Default.UseSampleStandardDeviation) ? this.Summary.SampleStandardDeviation : this.Summary.PopulationStandardDeviation;
            // The same setting picks the sample or population deviation here and in the CV rows
            // below, so the displayed deviation and CVs always agree.
            Properties.Add(new Property("Standard Deviation", Math.Round(StdDev, 3)));

            // Check to see which CV type we should display.
            if (Data_Viewer.Properties.Settings.Default.UseSampleStandardDeviation)
            {
                Properties.Add(new Property("Arithmetic Mean CV", Math.Round(this.Summary.ArithmeticSampleCV, 3)));
                Properties.Add(new Property("Geometric Mean CV", Math.Round(this.Summary.GeometricSampleCV, 3)));
            }
            else
            {
                Properties.Add(new Property("Arithmetic Mean CV", Math.Round(this.Summary.ArithmeticPopulationCV, 3)));
                Properties.Add(new Property("Geometric Mean CV", Math.Round(this.Summary.GeometricPopulationCV, 3)));
            }

            // The list is rebuilt and replaced on each update rather than edited in place.
            this.PropControl.ItemsSource = Properties;
        }

        /// <summary>
        /// Updates the window title and subtitle with content from the underlying variable.
        /// </summary>
        /// <param name="Variable">The variable to use for naming.</param>
        private void UpdateTitle(Variable Variable)
        {
            // Update the title and subtitle.
            this.Plot.Model.Title = Variable?.Name;
            // Plot.Model must already exist here. It is created by UpdatePlot when Summary is
            // assigned, so Summary must be set before this runs. A subtitle exists only for SAS
            // variables; otherwise it stays null and is left out of the margin.
            this.Plot.Model.Subtitle = (Variable as SASVariable)?.Label;

            // Calculate the margin beneath the title and subtitle.
            if (this.Plot.Model.Title != null)
            {
                // Get the font metrics of the title.
                Typeface T = new Typeface(new FontFamily(this.Plot.Model.DefaultFont), new FontStyle(), new FontWeight(), new FontStretch());
                // The title is measured in the plot's default font and title size, using default
                // style, weight and stretch.
                FormattedText Content = new FormattedText(this.Plot.Model.Title, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, T, this.Plot.Model.TitleFontSize, Brushes.Black);
                // Text height plus one line height is reserved per title line. The margin then
                // adds 20 more, so the property panel starts below the titles.
                double Height = Content.Height + Content.LineHeight;

                // Get the font metrics of the subtitle.
                if (this.Plot.Model.Subtitle != null)
                {
                    // The subtitle is measured with the same typeface but its own font size.
                    FormattedText SubtitleContent = new FormattedText(this.Plot.Model.Subtitle, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, T, this.Plot.Model.SubtitleFontSize, Brushes.Black);
                    Height += SubtitleContent.Height + SubtitleContent.LineHeight;
                }

                // Set the margin.
                this.PropBorder.Margin = new Thickness(0, Height + 20, 12, 0);
            }
        }

        /// <summary>
        /// Handles the summary CLR property changed event.
        /// </summary>
        private static void SummaryPropertyChanged(DependencyObject Sender, DependencyPropertyChangedEventArgs Args)
        {
            // Recast our sender object.
            NumericDataSummaryWindow Window = (NumericDataSummaryWindow)Sender;

            // Update the plot and metrics.
            Window.UpdatePlot();
        }
    }
}
