/*
 * Wraps delegates as WPF ICommand objects. Execute runs the stored action, and CanExecute runs the
 * optional check, returning true when no check was given. CanExecuteChanged hands its subscribers
 * to CommandManager.RequerySuggested. The generic form passes the command parameter cast to T, and
 * the non-generic parameter form is that with T fixed to object.
 */
using System;
using System.Windows.Input;

namespace RenveDex.Helpers
{
    /// <summary>
    /// ICommand over an action and an optional can-execute check; WPF re-queries the check through
    /// CommandManager.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // A null check makes the command always executable.
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            // With a null action Execute does nothing, while CanExecute can still report true.
            _execute?.Invoke();
        }
    }

    /// <summary>
    /// ICommand whose action receives the command parameter.
    /// </summary>
    public class DelegateCommandWithParam : DelegateCommandWithParam<object>
    {
        public DelegateCommandWithParam(Action<object> execute, Func<bool> canExecute = null) : base(execute, canExecute)
        {
        }
    }

    /// <summary>
    /// The can-execute check takes no parameter, so it can't depend on the value later passed to
    /// Execute.
    /// </summary>
    public class DelegateCommandWithParam<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommandWithParam(Action<T> execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        /// <summary>
        /// A non-null parameter that is not a T makes the cast throw InvalidCastException.
        /// </summary>
        public void Execute(object parameter)
        {
            // A missing parameter reaches the action as the default of T.
            _execute?.Invoke(parameter == null ? default(T) : (T)parameter);
        }
    }
}
