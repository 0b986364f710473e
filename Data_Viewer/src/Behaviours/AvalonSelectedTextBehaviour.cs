/*
 * Keeps a two-way bindable string in step with the text selected in an AvalonEdit TextEditor. Once
 * attached, the behaviour listens to the editor's key-up and preview left-mouse-up events. Each of
 * these events copies the editor's current selection into GiveMeTheSelectedText, which binds
 * two-way by default so a bound source receives it. Detaching removes the same handlers. Values
 * flow only from editor to property, since setting the property leaves the editor's selection
 * untouched.
 */
using ICSharpCode.AvalonEdit;
using System;
using System.Windows;
using System.Windows.Interactivity;

namespace Data_Viewer.Behaviours
{
    public sealed class AvalonSelectedTextBehaviour : Behavior<TextEditor>
    {
        /// <summary>
        /// A bindable string property
        /// </summary>
        public static readonly DependencyProperty GiveMeTheSelectedTextProperty =
            DependencyProperty.Register("GiveMeTheSelectedText", typeof(string), typeof(AvalonSelectedTextBehaviour), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallback));

        /// <summary>
        /// Notifies us when the property changed
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
        }

        public string GiveMeTheSelectedText
        {
            get { return (string)GetValue(GiveMeTheSelectedTextProperty); }
            set { SetValue(GiveMeTheSelectedTextProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            if (AssociatedObject != null)
            {
                // Both events share one handler, which reads the selection from the event's
                // sender, the editor these handlers are attached to.
                AssociatedObject.KeyUp += AssociatedObjectOnTextChanged;
                AssociatedObject.PreviewMouseLeftButtonUp += AssociatedObjectOnTextChanged;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (AssociatedObject != null)
            {
                AssociatedObject.KeyUp -= AssociatedObjectOnTextChanged;
                AssociatedObject.PreviewMouseLeftButtonUp -= AssociatedObjectOnTextChanged;
            }
        }

        /// <summary>
        /// Sets [GiveMeTheSelectedText] to the currently selected text (Throws out old value, no matter what)
        /// </summary>
        private void AssociatedObjectOnTextChanged(object sender, EventArgs eventArgs)
        {
            var assoc = sender as TextEditor;

            if (assoc != null)
            {
                // A null selection leaves the previous value in place, while any non-null string
                // replaces it, empty included, even if unchanged.
                if (assoc.SelectedText != null) GiveMeTheSelectedText = assoc.SelectedText;
            }
        }
    }
}
