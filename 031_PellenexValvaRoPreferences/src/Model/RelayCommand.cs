using System;
using System.Diagnostics;
using System.Windows.Input;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// This class is used for communication between the view and view model.
    /// </summary>
    /// <typeparam name="T">Type of command. Window specific type referencing to the view.</typeparam>
    public class RelayCommand<T> : ICommand
    {
        #region Private variables

        /// <summary>
        /// Action performed when executing an action.
        /// </summary>
        private readonly Action<T> execute = null;

        /// <summary>
        /// A method to determine whether an action can be performed or not.
        /// </summary>
        private readonly Predicate<T> canExecute = null;

        #endregion Private variables

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand{T}"/> class.
        /// </summary>
        /// <param name="execute">method to perform execute actions on command.</param>
        public RelayCommand(Action<T> execute)
          : this(execute, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand{T}"/> class.
        /// </summary>
        /// <param name="execute">method to perform execute actions on command.</param>
        /// <param name="canExecute">predicate method to determine whether to execute the command.</param>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            // Execute is required. canExecute is optional, and null means the command is always
            // enabled.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            this.execute = execute;
            this.canExecute = canExecute;
        }

        #endregion Constructor

        #region Public functions

        /// <summary>
        /// Event to notify whether there is a change in state indicating to previous methods in the call
        /// stack that the action can now be performed or can't be performed.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Subscriptions are forwarded to CommandManager.RequerySuggested, so WPF re-evaluates
            // CanExecute on its own requery cycle. This class offers no way to raise the event
            // directly.
            add
            {
                CommandManager.RequerySuggested += value;
            }

            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        /// <summary>
        /// Function indicating whether an action can be performed or not.
        /// </summary>
        /// <param name="parameter">An object parameter used to attempt the state of the application.</param>
        /// <returns>boolean value impacting on the further execution.</returns>
        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // The parameter is cast to T. For a value-type T a null parameter throws, and a
            // parameter of another type throws InvalidCastException.
            return this.canExecute == null ? true : this.canExecute((T)parameter);
        }

        /// <summary>
        /// Function to perform the action.
        /// </summary>
        /// <param name="parameter">An object parameter used for the action to be performed.</param>
        public void Execute(object parameter)
        {
            // The same cast rules as CanExecute apply here.
            this.execute((T)parameter);
        }

        #endregion Public functions
    }
}
