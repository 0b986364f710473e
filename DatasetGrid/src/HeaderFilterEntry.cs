/*
 * Holds one checkbox row of a column header filter. Text is the shown and searched label, Value is
 * what gets matched against a variable's exclude filters (it falls back to Text when unset or
 * null), and IsChecked tracks the box. Equality and hashing use Text alone, so two entries with
 * the same label but different values count as equal.
 */
using System;
using System.Windows;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement.Actions;

using CommonWPF.Views;

namespace DatasetGrid
{
    public class HeaderFilterEntry : ListOptionItem
    {
        string _text;

        public string Text
        {
            get { return _text; }
            set { _text = value; OnPropertyChanged("Text"); }
        }

        public override string SearchID
        {
            get { return Text; }
        }

        bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; OnPropertyChanged("IsChecked"); }
        }

        string _value;
        public string Value
        {
            // The fallback gives entries built with the parameterless constructor, or with a null
            // value, a usable Value.
            get { return _value ?? Text; }
            set { _value = value; OnPropertyChanged("Value"); }
        }

        public HeaderFilterEntry()
        {

        }

        public HeaderFilterEntry(string Text) : this(Text, Text) { }

        public HeaderFilterEntry(string Text, string Value)
        {
            this.Text = Text;
            this.Value = Value;
        }

        public override int GetHashCode()
        {
            return Text.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            HeaderFilterEntry entry = obj as HeaderFilterEntry;
            if (entry == null)
                return false;
            return Text.Equals(entry.Text);
        }
    }
}
