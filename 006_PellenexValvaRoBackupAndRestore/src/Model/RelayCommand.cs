using System;

namespace Pellenex.ValvaRo.BackupAndRestore.Model
{
    /// <summary>
    /// The relay command the wizard looks for in this namespace: Pellenex.Wpf's, under this name.
    /// </summary>
    public class RelayCommand<T> : Pellenex.Wpf.RelayCommand<T>
    {
        public RelayCommand(Action<T> execute)
            : base(execute)
        {
        }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
            : base(execute, canExecute)
        {
        }
    }
}
