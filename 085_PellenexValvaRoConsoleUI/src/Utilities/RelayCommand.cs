namespace Pellenex.ValvaRo.ConsoleUI.Utilities
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// Command built from delegates. execute must not be null; a null canExecute means the command
    /// can always run.
    /// </summary>
    public class RelayCommand<T> : ICommand
    { 
        #region Fields 
        readonly Action<T> execute = null; 
        readonly Predicate<T> canExecute = null; 
        #endregion Fields 
        #region Constructor 
        public RelayCommand ( Action<T> execute ) : this ( execute, null ) { }

        public RelayCommand ( Action<T> execute, Predicate<T> canExecute )
        { 
            if ( execute == null ) 
                throw new ArgumentNullException ( "execute" ); 
            this.execute = execute; 
            this.canExecute = canExecute; 
        } 
        #endregion Constructor 
        #region ICommand Members 
        ///<summary> 
        ///Defines the method that determines whether the command can execute in its current state. 
        ///</summary> 
        ///<param name="parameter">Data used by the command. 
        ///If the command does not require data to be passed, this object can be set to a null reference</param> 
        ///<returns>true if this command can be executed; otherwise, false.</returns> 
        [System.Diagnostics.DebuggerStepThrough] 
        public bool CanExecute ( object parameter ) 
        { 
            // The cast throws if the parameter is not a T. A null parameter casts only when T is a
            // reference or nullable type.
            return this.canExecute == null || this.canExecute ( ( T ) parameter ); 
        }

        /// <summary> 
        /// Occurs when changes occur that affect whether the command should execute. 
        /// </summary> 
        public event EventHandler CanExecuteChanged
        { 
            // Handlers are forwarded to CommandManager.RequerySuggested, so WPF re-queries
            // CanExecute on its own input events. This class has no member to raise the event
            // directly.
            add { CommandManager.RequerySuggested += value; } 
            remove { CommandManager.RequerySuggested -= value; } 
        }

        /// <summary> 
        /// Defines the method to be called when the command is invoked. 
        /// </summary> 
        /// <param name="parameter">Data used by the command. 
        /// If the command does not require data to be passed, this object can be set to a null reference</param>
        public void Execute ( object parameter )
        { 
            // The same cast rule as CanExecute applies here.
            execute ( ( T ) parameter ); 
        } 
        #endregion ICommand Members
    }
}
