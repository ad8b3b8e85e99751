using System;

namespace Pellenex.Wpf.Themes.Common
{
    /// <summary>
    /// The relay command its callers look for in this namespace: Pellenex.Wpf's, under this name.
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
