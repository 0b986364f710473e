/*
 * Clickable options entry: a left mouse press sets IsSelected and then raises Selected with the
 * original sender and mouse arguments. Nothing here ever clears IsSelected, so whoever handles
 * Selected must deselect the other items.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Data_Viewer.Views.Windows.Options
{
    /// <summary>
    /// Interaction logic for OptionsItem.xaml
    /// </summary>
    public partial class OptionsItem : UserControl
    {
        public event Action<object, EventArgs> Selected;

        public static readonly DependencyProperty IsSelectedProperty = 
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(OptionsItem), new PropertyMetadata(false));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(OptionsItem), new PropertyMetadata(string.Empty));

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }


        public OptionsItem()
        {
            InitializeComponent();
            this.MouseLeftButtonDown += OptionsItem_MouseLeftButtonDown;
        }

        /// <summary>
        /// Runs on every press, even when the item is already selected, so Selected can fire
        /// repeatedly.
        /// </summary>
        private void OptionsItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Set before the event is raised so handlers already see this item as selected.
            IsSelected = true;

            if (Selected != null)
                Selected(sender, e);            
        }
    }
}
