using System.ComponentModel;
using System.Windows.Input;

namespace CommonWPF.ViewModels.TextBoxes
{
    /// <summary>
    /// View model of a FuncTextBox: its text, the command run with the text on Enter and the one
    /// that clears it. Text starts empty.
    /// </summary>
    public class FuncTextBoxVM : INotifyPropertyChanged
    {
        private string _text = string.Empty;
        private ICommand _clearCommand;
        private ICommand _submitCommand;

        public string Text
        {
            get { return _text; }
            set { _text = value; OnPropertyChanged(nameof(Text)); }
        }

        public ICommand ClearCommand
        {
            get { return _clearCommand; }
            set { _clearCommand = value; OnPropertyChanged(nameof(ClearCommand)); }
        }

        public ICommand SubmitCommand
        {
            get { return _submitCommand; }
            set { _submitCommand = value; OnPropertyChanged(nameof(SubmitCommand)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
