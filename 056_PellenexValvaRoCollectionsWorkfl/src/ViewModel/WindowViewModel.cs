/*
 * Serves as the base view model for dialog windows: it exposes Yes, No, Ok and Cancel commands
 * that forward to virtual hooks a subclass overrides. Only Cancel acts by default, closing the
 * dialog with a false result through Exit. Ok is gated by the overridable CanExecute, which allows
 * it unless a subclass decides otherwise.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Pellenex.ValvaRo.Collections.Utilities;

namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    public class WindowViewModel : BindableObject
    {
        private readonly Window window;
        
        public WindowViewModel(Window window, string title, bool controlBox = true)
        {
            this.window = window;
        }

        public ICommand YesCommand
        {
            get
            {
                return new RelayCommand<object>(this.OnYes);
            }
        }

        public ICommand NoCommand
        {
            get
            {
                return new RelayCommand<object>(this.OnNo);
            }
        }

        public ICommand OkCommand
        {
            get
            {
                // Ok is the only command with an execute check, so overriding CanExecute disables
                // only the Ok button.
                return new RelayCommand<object>(this.OnOk, this.CanExecute);
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand<object>(this.OnCancel);
            }
        }

        protected virtual bool CanExecute(object parameter)
        {
            return true;
        }

        protected virtual void OnYes(object parameter)
        {
        }

        protected virtual void OnNo(object parameter)
        {
        }

        protected virtual void OnOk(object parameter)
        {
        }

        /// <summary>
        /// Cancel closes the dialog with a false result by default.
        /// </summary>
        protected virtual void OnCancel(object parameter)
        {
            this.Exit(false);
        }

        protected virtual void OnClosing(CancelEventArgs parameter)
        {
        }

        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog closes it and returns the value
        /// to the caller.
        /// </summary>
        protected void Exit(bool dialogResult)
        {
            this.window.DialogResult = dialogResult;
        }
    }
}
