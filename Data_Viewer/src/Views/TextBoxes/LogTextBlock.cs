/*
 * Relays changes inside a bound IBindingList as a PropertyChanged event for ListToBind, raised on
 * the text block itself. When the dependency property is reassigned, the ListChanged handler moves
 * from the old list to the new one, so only the current list's changes are forwarded.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Data_Viewer.Views.TextBoxes {
    /// <summary>
    /// A textblock that will notify whenever the string its assigned to is changed, rather than requiring the owning object to implement a property changed notification.
    /// This makes it ideal for logs that change rapidly.
    /// From: http://stackoverflow.com/questions/2484020/triggered-datacontext-update-for-a-wpf-textblock
    /// </summary>
    public class LogTextBlock : TextBlock, INotifyPropertyChanged {
        public static readonly DependencyProperty ListToBindProperty = DependencyProperty.Register(
            "ListToBind", typeof(IBindingList), typeof(LogTextBlock),
            new PropertyMetadata(null, new PropertyChangedCallback(ListToBindPropertyChangedCallback))
        );
        /// <summary>
        /// The old list is unsubscribed before the new one is subscribed, so a replaced list stops
        /// notifying this control. Identical old and new values are skipped, so one list never gets
        /// two handlers.
        /// </summary>
        private static void ListToBindPropertyChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            LogTextBlock tb = o as LogTextBlock;
            if (tb != null && e.NewValue != e.OldValue) {
                IBindingList oldList = e.OldValue as IBindingList;
                if (oldList != null) {
                    oldList.ListChanged -= new ListChangedEventHandler(tb.BindingListChanged);
                }

                IBindingList newList = e.NewValue as IBindingList;
                if (newList != null) {
                    newList.ListChanged += new ListChangedEventHandler(tb.BindingListChanged);
                }
            }
        }

        /// <summary>
        /// Every kind of list change raises the same notification; the event arguments are not
        /// inspected.
        /// </summary>
        private void BindingListChanged(object sender, ListChangedEventArgs e) {
            RaisePropertyChanged("ListToBind");
        }

        public IBindingList ListToBind {
            get {
                return (IBindingList)GetValue(ListToBindProperty);
            }
            set {
                SetValue(ListToBindProperty, value);
            }
        }

        private void RaisePropertyChanged(string propName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
