/*
 * Generic ICommand that forwards Execute and CanExecute to delegates supplied at construction.
 * CanExecuteChanged is wired to CommandManager.RequerySuggested, so bound controls re-check
 * availability whenever WPF requeries rather than on explicit notifications.
 */
namespace MessageRenameHelper
{
    using System;
    using System.Windows.Input;

    public class RelayCommand<T> : ICommand
    {
        readonly Action<T> execute;
        readonly Predicate<T> canExecute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {

            // With no predicate the command is always enabled; the parameter is cast to T, so a
            // parameter of another type throws InvalidCastException.
            return canExecute == null ? true : canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            this.execute((T)parameter);
        }
    }
}
