/*
 * Shows a sentence describing a VariableFilterReference, rebuilding its inlines whenever the
 * Filter dependency property changes. A contents filter shows a fixed phrase followed by the
 * filter text in italics. Any other filter lists the excluded values in italics, separated by
 * commas. Filter values are coloured with a frozen light-blue brush that each control creates
 * once.
 */
using DatasetGrid;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Data_Viewer.Views.TextBoxes {
    /// <summary>
    /// Represents a described view of a Filter, e.g.:
    /// 
    /// 'Filtering values that contain' [filter contents]
    /// </summary>
    public class FilterDescriptionTextBlock : TextBlock {
        /// <summary>
        /// Registered with a change callback, so every new Filter value, null included, triggers a
        /// rebuild.
        /// </summary>
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register(
            "Filter", typeof(VariableFilterReference), typeof(FilterDescriptionTextBlock),
            new PropertyMetadata(null, FilterPropertyChanged)
        );
        public VariableFilterReference Filter {
            get {
                return (VariableFilterReference)GetValue(FilterProperty);
            }
            set {
                SetValue(FilterProperty, value);
            }
        }

        protected SolidColorBrush ValuesBrush {
            get;
            private set;
        }

        public FilterDescriptionTextBlock() {
            // Frozen so the brush is read-only and can be shared by every Run this control
            // creates.
            ValuesBrush = new SolidColorBrush(Color.FromRgb(163, 189, 227));
            ValuesBrush.Freeze();
        }

        /// <summary>
        /// Rebuilds all inlines from scratch on each call. A null Filter leaves the text empty.
        /// </summary>
        private void Update() {
            Inlines.Clear();

            if (Filter == null) {
                return;
            }

            if (Filter.IsContentsFilter) {
                Inlines.Add(new Run("Filtering values that contain "));
                Inlines.Add(new Italic(new Run(Filter.Variable.ContentsFilter) { Foreground = ValuesBrush }));
            } else {
                Inlines.Add(new Run("Filtering values "));
                // Example: exclusions A, B and C produce "Filtering values A, B, C", with a comma
                // after every value but the last; an empty list leaves only the leading phrase.
                for (int i = 0; i < Filter.Variable.ExcludeFilters.Count; i++) {
                    Inlines.Add(new Italic(new Run(Filter.Variable.ExcludeFilters[i]) { Foreground = ValuesBrush }));

                    if (i != Filter.Variable.ExcludeFilters.Count - 1) {
                        Inlines.Add(new Run(", "));
                    }
                }
            }

            // Wrapping is set only when a filter is shown; a null Filter returns before reaching
            // this line.
            TextWrapping = TextWrapping.Wrap;
        }

        /// <summary>
        /// The property is registered only on this type, so the sender cast holds.
        /// </summary>
        private static void FilterPropertyChanged(DependencyObject Sender, DependencyPropertyChangedEventArgs Args) {
            FilterDescriptionTextBlock tb = (FilterDescriptionTextBlock)Sender;
            tb.Update();
        }
    }
}
