/*
 * A bordered drop area for a new dataset, backed by its XAML layout and one bool dependency
 * property, IsDraggingOver, which starts false and can be set or bound while a drag passes over
 * it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Data_Viewer.Views
{
    /// <summary>
    /// Interaction logic for AddDistinctDatasetArea.xaml
    /// </summary>
    public partial class AddDistinctDatasetArea : Border
    {
        public static readonly DependencyProperty IsDraggingOverProperty = DependencyProperty.Register("IsDraggingOver", typeof(bool), typeof(AddDistinctDatasetArea), new PropertyMetadata(false));
        public bool IsDraggingOver
        {
            get { return (bool)GetValue(IsDraggingOverProperty); }
            set { SetValue(IsDraggingOverProperty, value); }
        }
        public AddDistinctDatasetArea()
        {
            InitializeComponent();
        }
    }
}
