using CommonWPF.Views.Buttons;
using CommonWPF.Views.Windows;
using DatasetGrid;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Utilities.Collections;

namespace Data_Viewer.Views.Windows
{
    /// <summary>
    /// An interactive window displaying a list of current variable filters.
    /// </summary>
    public partial class VariableFiltersWindow : ChromeWindow
    {
        /// <summary>
        /// A dependency property representing the filters.
        /// </summary>
        public static readonly DependencyProperty FiltersProperty = DependencyProperty.Register("Filters", typeof(BulkObservableCollection<VariableFilterReference>), typeof(VariableFiltersWindow), new PropertyMetadata(null, FiltersCollectionChanged));

        /// <summary>
        /// Gets or sets an observable collection of VariableFilters. Supports change notification.
        /// </summary>
        public BulkObservableCollection<VariableFilterReference> Filters { get { return (BulkObservableCollection<VariableFilterReference>)GetValue(FiltersProperty); } set { SetValue(FiltersProperty, value); } }

        /// <summary>
        /// A dependency property representing the filter window subtitle.
        /// </summary>
        public static readonly DependencyProperty SubTitleProperty = DependencyProperty.Register("SubTitle", typeof(string), typeof(VariableFiltersWindow), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets a string to display below the title. Generally, this will be used to provide the user
        /// with an informative description of the variables associated with the filter list.
        /// </summary>
        public string SubTitle { get { return (string)GetValue(SubTitleProperty); } set { SetValue(SubTitleProperty, value); } }

        /// <summary>
        /// Initializes a new instance of the VariableFiltersWindow class.
        /// </summary>
        public VariableFiltersWindow()
        {
            // InitializeComponent runs before the size-to-content behaviour is switched on, so the
            // first sizing measures the generated content.
            this.InitializeComponent();

            // Causes the sizing of the window to adapt to its content.
            CommonWPF.Behaviours.ChromeSizeToContent.SetChromeSizeToContent(this, true);
        }

        /// <summary>
        /// Initializes a new instnace of the VariableFiltersWindow class.
        /// </summary>
        /// <param name="Filters">A bulk observable collection of variable filter references.</param>
        /// <param name="SubTitle">A subtitle to display beneath the window title.</param>
        public VariableFiltersWindow(BulkObservableCollection<VariableFilterReference> Filters, string SubTitle) : this()
        {
            // Assigning Filters runs FiltersCollectionChanged, which subscribes this window to the
            // new collection's changes.
            this.Filters = Filters;
            this.SubTitle = SubTitle;
        }

        /// <summary>
        /// Handles the Click event from the DeleteFilter button.
        /// </summary>
        private void DeleteFilterClick(object sender, RoutedEventArgs e)
        {
            // Get the view model from the data context.
            VariableFilterReference Filter = (VariableFilterReference)((CircularButton)sender).DataContext;

            // Remove the filter.
            if (Filter.IsContentsFilter)
                Filter.Variable.ContentsFilter = string.Empty;
            else
                Filter.Variable.ExcludeFilters.Clear();
        }

        /// <summary>
        /// Handles the Filter changed event of the Filters dependency property.
        /// </summary>
        private static void FiltersCollectionChanged(DependencyObject Sender, DependencyPropertyChangedEventArgs Args)
        {
            VariableFiltersWindow T = (VariableFiltersWindow)Sender;

            // Update the event subscriptions.
            BulkObservableCollection<VariableFilterReference> OldValue = Args.OldValue as BulkObservableCollection<VariableFilterReference>;
            BulkObservableCollection<VariableFilterReference> NewValue = Args.NewValue as BulkObservableCollection<VariableFilterReference>;
            // The old collection is unsubscribed so that changes to a replaced collection no
            // longer resize this window. The instance handler shares this method's name but
            // differs in signature.
            if (OldValue != null)
                OldValue.CollectionChanged -= T.FiltersCollectionChanged;
            if (NewValue != null)
                NewValue.CollectionChanged += T.FiltersCollectionChanged;
        }

        /// <summary>
        /// Private field declarations.
        /// </summary>
        private bool _waitingForGenerationToResize = false;

        /// <summary>
        /// Handles the Collection changed event of the Filters dependency property.
        /// </summary>
        private void FiltersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only wait for regeneration if we are not already waiting.
            if (!this._waitingForGenerationToResize)
            {
                // The flag keeps this to a single StatusChanged subscription. Several collection
                // changes before containers are generated would otherwise attach the handler
                // several times.
                this._waitingForGenerationToResize = true;
                this.IC.ItemContainerGenerator.StatusChanged += this.ItemContainerGenerator_StatusChanged;
            }
        }

        /// <summary>
        /// Handles the staus changed event of the IC items control.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, System.EventArgs e)
        {
            // StatusChanged also fires for intermediate statuses such as GeneratingContainers.
            // Only once containers exist can the new content be measured.
            if (this.IC.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                // Unsubscribe first, so later generator activity not caused by a filter change
                // does not resize the window.
                this.IC.ItemContainerGenerator.StatusChanged -= this.ItemContainerGenerator_StatusChanged;

                // Switching the behaviour off and back on forces a re-measure. Setting true while
                // it is already true is no value change and would raise no property callback.
                CommonWPF.Behaviours.ChromeSizeToContent.SetChromeSizeToContent(this, false);
                CommonWPF.Behaviours.ChromeSizeToContent.SetChromeSizeToContent(this, true);

                // Cleared only after the resize, so the next collection change subscribes again.
                this._waitingForGenerationToResize = false;
            }
        }
    }
}
