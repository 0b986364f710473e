/*
 * Builds the checkbox list that lets a user choose which distinct values of a grid column stay
 * visible, and turns each check or uncheck into an ExcludeFilterAction. Each action is executed
 * through the column owner's DataManager and appended to the dataset's Actions. When visibility
 * changes to Visible, UpdateEntries rebuilds Entries from the column's variable. The list is a
 * leading "Select All" entry followed by one entry per distinct value, checked unless that value
 * is excluded. Both checkbox handlers share one flag, so check states they set on other entries do
 * not issue further actions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement.Actions;

namespace DatasetGrid
{
    public partial class HeaderFiltersList
    {
        public static readonly DependencyProperty ColumnProperty =
            DependencyProperty.Register("Column", typeof(Column), typeof(HeaderFiltersList));

        public Column Column
        {
            get { return (Column)GetValue(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        public static readonly DependencyProperty EntriesProperty =
            DependencyProperty.Register("Entries", typeof(ObservableCollection<object>), typeof(HeaderFiltersList));

        public ObservableCollection<object> Entries
        {
            get { return (ObservableCollection<object>)GetValue(EntriesProperty); }
            set { SetValue(EntriesProperty, value); }
        }

        /// <summary>
        /// A single instance kept for the control's lifetime, so the handlers can recognise it by
        /// reference; it is reinserted at index 0 on every rebuild.
        /// </summary>
        protected HeaderFilterEntry All = new HeaderFilterEntry("Select All");

        public HeaderFiltersList()
        {

            InitializeComponent();

            IsVisibleChanged += HeaderFiltersList_IsVisibleChanged;
        }

        void HeaderFiltersList_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Visibility == Visibility.Visible)
                UpdateEntries();
        }

        void UpdateEntries()
        {
            List<HeaderFilterEntry> data = new List<HeaderFilterEntry>();

            // Numeric variables sort by numeric value, so 2 comes before 10, whereas the string
            // ordering below puts "10" before "2".
            if (Column.Variable.Type == VariableType.Numeric)
            {
                foreach (VariableContent c in Column.Variable.Values.Distinct().OrderBy(v => Convert.ToDouble(v.Content)))
                {
                    // The label goes through DataFormat when one is set, and a rendered "NULL"
                    // shows as an empty label, while Value keeps the raw content's string so
                    // exclude filters match raw content.
                    string text = VariableContent.ToText(Column.Variable.DataFormat?.GetValue(c.Content) ?? c.Content);
                    if (text.Equals("NULL"))
                        text = string.Empty;
                    data.Add(new HeaderFilterEntry(VariableContent.ToText(text), c.Content.ToString()));
                }
            }
            else
            {
                foreach (VariableContent c in Column.Variable.Values.Distinct().OrderBy(v => v.Content.ToString()))
                {
                    string text = VariableContent.ToText(Column.Variable.DataFormat?.GetValue(c.Content) ?? c.Content);
                    if (text.Equals("NULL"))
                        text = string.Empty;
                    data.Add(new HeaderFilterEntry(VariableContent.ToText(text), c.Content.ToString()));
                }
            }


            data.Insert(0, All);

            // Skip(1) leaves out Select All. Select All ends up checked only when no value is
            // excluded: with 5 values and 1 excluded, 4 are checked and Select All stays
            // unchecked.
            HeaderFilterEntry[] cs = data.Skip(1).Where(fe => !Column.Variable.ExcludeFilters.Contains(fe.Value)).ToArray();
            foreach (HeaderFilterEntry fe in cs)
            {
                fe.IsChecked = true;
            }
            
            All.IsChecked = cs.Length == data.Count - 1;
            Entries = new ObservableCollection<object>(data);
        }

        /// <summary>
        /// Set while a handler runs, so Checked or Unchecked events raised by the IsChecked changes
        /// it makes on other entries return at once instead of executing their own actions.
        /// </summary>
        bool _disabledChecks = false;

        void CheckBox_Checked(object sender, RoutedEventArgs args)
        {
            if (_disabledChecks) return;
            _disabledChecks = true;
            HeaderFilterEntry entry = (HeaderFilterEntry)((CheckBox)sender).DataContext;
            // Checking Select All re-checks every value entry but executes only one action,
            // passing null rather than one value per entry.
            if (entry==All)
            {
                foreach (HeaderFilterEntry checkboxEntry in lb.Items)
                {
                    if (checkboxEntry != All)
                        checkboxEntry.IsChecked = true;
                }
                ExcludeFilterAction a = new ExcludeFilterAction(Column.Variable, false, null);
                Column.Owner.DataManager.Execute(a);
                Column.Owner.Dataset.Actions.Add(a);
            }
            else
            {
                ExcludeFilterAction a = new ExcludeFilterAction(Column.Variable, false, entry.Value);
                Column.Owner.DataManager.Execute(a);
                Column.Owner.Dataset.Actions.Add(a);
                // After one value is re-included, Select All is checked again once the variable
                // has no exclude filters left.
                if (Column.Variable.ExcludeFilters.Count == 0)
                    All.IsChecked = true;
            }
            _disabledChecks = false;
        }

        void CheckBox_Unchecked(object sender, RoutedEventArgs args)
        {
            if (_disabledChecks) return;
            _disabledChecks = true;
            HeaderFilterEntry entry = (HeaderFilterEntry)((CheckBox)sender).DataContext;
            if (entry == All)
            {
                foreach (HeaderFilterEntry checkboxEntry in lb.Items)
                {
                    if (checkboxEntry == entry)
                        continue;
                    if (checkboxEntry.IsChecked)
                        checkboxEntry.IsChecked = false;
                }

                // One action excludes every listed entry's Value, including Select All's own,
                // which is its Text because it was built with no separate value.
                ExcludeFilterAction a = new ExcludeFilterAction(Column.Variable, true, lb.Items.Cast<HeaderFilterEntry>().Select(e => e.Value).ToArray());
                Column.Owner.DataManager.Execute(a);
                Column.Owner.Dataset.Actions.Add(a);
            }
            else
            {
                //unset all
                All.IsChecked = false;

                // Clearing Select All here raises no action because the flag is set; only the
                // unchecked value is excluded.
                ExcludeFilterAction a = new ExcludeFilterAction(Column.Variable, true, entry.Value);
                Column.Owner.DataManager.Execute(a);
                Column.Owner.Dataset.Actions.Add(a);
            }
            _disabledChecks = false;
        }
    }
}
