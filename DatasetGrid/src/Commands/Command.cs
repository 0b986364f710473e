using System;
using System.Windows.Input;

namespace DatasetGrid.Commands
{
    /// <summary>
    /// A command over two delegates, the execute delegate first. WPF asks CanExecute again
    /// whenever the command manager suggests a requery.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public Command(Action<object> Execute, Func<object, bool> CanExecute)
        {
            _execute = Execute;
            _canExecute = CanExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
