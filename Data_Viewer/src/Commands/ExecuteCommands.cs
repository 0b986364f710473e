using System;
using System.Windows.Input;

namespace Data_Viewer.Commands
{
    /// <summary>
    /// A command over an action. CanExecute returns the flag given at construction, and
    /// CanExecuteChanged is never raised.
    /// </summary>
    public class ExecuteCommands : ICommand
    {
        private readonly Action<object> _execute;
        private readonly bool _canExecute;

        public event EventHandler CanExecuteChanged;

        public ExecuteCommands(Action<object> execute, bool canExecute)
        {
            this._execute = execute;
            this._canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
