using System;
using System.Windows.Input;

namespace Pellenex.ValvaRo.FilingUI.Commands
{
	/// <summary>
	/// Dynamic filing dialog command
	/// </summary>
	/// <typeparam name="T">command execute method parameter</typeparam>
	public class RelayCommand<T> : ICommand
	{
		#region Private Fields
		private readonly Action<T> execute;
		/// <summary>
		/// Optional; null means the command is always executable.
		/// </summary>
		private readonly Predicate<T> canExecute;
		#endregion

		#region Public Methods

		/// <summary>
		/// Creates RelayCommand
		/// </summary>
		/// <param name="execute">The execute.</param>
		public RelayCommand(Action<T> execute) : this(execute, null) { }

		/// <summary>
		/// Creates RelayCommand
		/// </summary>
		/// <param name="execute">The execute.</param>
		/// <param name="canExecute">The can execute.</param>
		public RelayCommand(Action<T> execute, Predicate<T> canExecute)
		{
			if (execute == null)
			{
				throw new ArgumentNullException("execute");
			}

			this.execute = execute;
			this.canExecute = canExecute;
		}

		/// <summary>
		/// Raised when the command manager requeries command state.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			// Delegates to CommandManager.RequerySuggested, so WPF re-evaluates CanExecute after
			// input and focus changes and this class never raises the event itself. That static
			// event holds handlers weakly.
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		/// <summary>
		/// Determines whether this <see cref="RelayCommand{T}"/>
		/// can execute in its current state.
		/// </summary>
		/// <param name="parameter">Dta used by the command.</param>
		/// <returns>Returns <c>true</c> if this command can be executed; otherwise, <c>false</c>.</returns>
		[System.Diagnostics.DebuggerStepThrough]
		public bool CanExecute(object parameter)
		{
			// (T)parameter throws InvalidCastException when the bound parameter is of another
			// type. A null parameter passes through as null for reference types.
			return canExecute == null ? true : canExecute((T)parameter);
		}

		/// <summary>
		/// Executes the command.
		/// </summary>
		/// <param name="parameter">Data used by the command.</param>
		public void Execute(object parameter)
		{
			execute((T)parameter);
		}
		#endregion
	}
}
