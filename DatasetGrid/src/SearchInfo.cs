using System;
using System.ComponentModel;

namespace DatasetGrid
{
    /// <summary>
    /// Information about current search in the DataGrid.
    /// </summary>
    public class SearchInfo : INotifyPropertyChanged
    {
        private string _text;
        private bool _isCaseSensitive;
        private CellInfo _foundObject;

        /// <summary>
        /// String which is used for searching in DataGrid.
        /// </summary>
        public string Text
        {
            get => _text;
            // Any assignment, even of the same text, raises Text first and then drops the last
            // found cell, so the next search starts over.
            set
            {
                _text = value;
                OnPropertyChanged(nameof(Text));
                FoundObject = null;
            }
        }
        /// <summary>
        /// Whether the search in the DataGrid is case-sensitive.
        /// </summary>
        public bool IsCaseSensitive
        {
            get => _isCaseSensitive;
            set
            {
                _isCaseSensitive = value;
                // Case-sensitive search uses an exact ordinal match and the other mode uses
                // ordinal ignoring case, so no culture rules apply either way.
                Comparison = _isCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                OnPropertyChanged(nameof(IsCaseSensitive));
                FoundObject = null;
            }
        }

        /// <summary>
        /// Information about last found cell.
        /// </summary>
        public CellInfo FoundObject
        {
            get => _foundObject;
            set
            {
                _foundObject = value;
                OnPropertyChanged(nameof(FoundObject));
            }
        }

        /// <summary>
        /// Used comparer to successfully search string in DataGrid. Depends on <see cref="IsCaseSensitive"/>
        /// </summary>
        public StringComparison Comparison { get; private set; }
        
        /// <summary>
        /// Creates empty search info. 
        /// </summary>
        public SearchInfo() : this(string.Empty, false)
        {

        }

        public SearchInfo(string Text, bool IsCaseSensitive)
        {
            this.Text = Text;
            // This is always assigned here, so Comparison is set through the setter rather than
            // left at its default.
            this.IsCaseSensitive = IsCaseSensitive;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string VariableName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(VariableName));
        }
    }
}
