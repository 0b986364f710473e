using System;
using System.Windows.Input;

namespace CommonWPF.Commands
{
    /// <summary>
    /// Command over a can-execute and an execute delegate. A missing can-execute delegate means
    /// always executable, a missing execute delegate does nothing. Execute does not test
    /// CanExecute; callers and WPF ask CanExecute first.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Func<object, bool> _canExecute;
        private readonly Action<object> _execute;

        /// <summary>
        /// Raised only through RaiseCanExecuteChanged; the command never polls its state.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        protected DelegateCommand(Func<object, bool> canExecute, Action<object> execute)
        {
            _canExecute = canExecute;
            _execute = execute;
        }

        public virtual bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public virtual void Execute(object parameter)
        {
            _execute?.Invoke(parameter);
        }

        /// <summary>
        /// Tells the bound controls to ask CanExecute again; a null e is sent as EventArgs.Empty.
        /// </summary>
        public void RaiseCanExecuteChanged(object sender, EventArgs e)
        {
            CanExecuteChanged?.Invoke(sender, e ?? EventArgs.Empty);
        }
    }

    /// <summary>
    /// Command whose parameter is a T. WPF asks CanExecute with null before a CommandParameter is
    /// bound, so for any T but object a null or non-T parameter gives false and is not executed;
    /// for T = object every parameter, null included, reaches the delegates.
    /// </summary>
    public class DelegateCommand<T> : DelegateCommand
    {
        public DelegateCommand(Action<T> execute)
            : this(null, execute)
        {
        }

        /// <summary>
        /// The can-execute delegate comes first.
        /// </summary>
        public DelegateCommand(Func<T, bool> canExecute, Action<T> execute)
            : base(canExecute == null ? null : new Func<object, bool>(p => canExecute((T)p)),
                   execute == null ? null : new Action<object>(p => execute((T)p)))
        {
        }

        public override bool CanExecute(object parameter)
        {
            return Accepts(parameter) && base.CanExecute(parameter);
        }

        public override void Execute(object parameter)
        {
            if (Accepts(parameter))
            {
                base.Execute(parameter);
            }
        }

        private static bool Accepts(object parameter)
        {
            return parameter is T || (parameter == null && typeof(T) == typeof(object));
        }
    }
}
