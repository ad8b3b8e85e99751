/*
 * Routes WPF mouse and drag-and-drop input to overridable handlers. The click and double-click
 * commands pass their mouse arguments on to the Click and DoubleClick events. Drag handling
 * accepts a drop when IsValidFormat approves any dropped file path, and the drop's can-execute
 * check itself calls OnDrop. Subclasses override the virtual members to set format rules and drop
 * behavior.
 */
namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    using Pellenex.ValvaRo.Collections.Utilities;
    using Pellenex.ValvaRo.Collections.Utilities.IO;

    public class ControlViewModel : BindableObject
    {
        private bool isSaveRequired = false;

        public event EventHandler<MouseButtonEventArgs> Click;

        public event EventHandler<MouseButtonEventArgs> DoubleClick;

        /// <summary>
        /// Each read of this property builds a new RelayCommand, so a binding gets a fresh instance
        /// every time it reads the command.
        /// </summary>
        public ICommand ClickCommand { get => new RelayCommand<MouseButtonEventArgs>(OnClick); }

        public ICommand DoubleClickCommand { get => new RelayCommand<MouseButtonEventArgs>(OnDoubleClick); }

        public virtual ICommand OpenParentFolderCommand { get => new RelayCommand<object>(OnExplore, IsItemSelected); }

        public ICommand DropCommand { get => new RelayCommand<DragEventArgs>(OnDrop, CanDrop); }

        public ICommand DragCommand { get => new RelayCommand<DragEventArgs>(OnDrag, CanDrag); }

        public bool IsSelectedForSave { get; set; }

        public bool IsSaveRequired
        {
            get => isSaveRequired;

            set => isSaveRequired = value;
        }

        public virtual void OnExplore(object parameter)
        {
            // The parameter's ToString() value is used as the directory path, so a null parameter
            // throws before anything is logged or opened.
            CollectionLogger.Instance.Log("Exploring collections Directory", parameter.ToString());
            Folder.OpenDirectory(parameter.ToString());
        }

        protected virtual void OnSave(object parameter)
        {
            this.IsSaveRequired = false;
        }

        protected virtual void OnClick(MouseButtonEventArgs parameter)
        {
            this.Click?.Invoke(this, parameter);
        }

        protected virtual void OnDoubleClick(MouseButtonEventArgs parameter)
        {
            this.DoubleClick?.Invoke(this, parameter);

            CollectionLogger.Instance.Log("On Double Click", string.Empty);
        }

        /// <summary>
        /// This version rejects every path, so CanDrag refuses all file drops until a subclass
        /// overrides it.
        /// </summary>
        protected virtual bool IsValidFormat(string path)
        {
            return false;
        }

        protected virtual bool IsItemSelected(object parameter)
        {
            return true;
        }

        protected virtual void OnDrop(DragEventArgs parameter)
        {
        }

        private static string[] GetItems(DragEventArgs eve)
        {
            // Passing false accepts only data already in file-drop form, with no conversion; any
            // other data yields null.
            if (eve.Data.GetDataPresent(DataFormats.FileDrop, false))
            {
                return (string[])eve.Data.GetData(DataFormats.FileDrop);
            }

            return null;
        }

        private bool CanDrop(DragEventArgs parameter)
        {
            // The drop happens here, inside the can-execute check, while the drag still carries an
            // effect. Effects is then cleared and false is returned, so the command's execute path
            // never runs.
            if (parameter.Effects != DragDropEffects.None)
            {
                this.OnDrop(parameter);

                parameter.Effects = DragDropEffects.None;
            }

            return false;
        }

        private void OnDrag(DragEventArgs parameter)
        {
        }

        private bool CanDrag(DragEventArgs parameter)
        {
            var items = GetItems(parameter);

            // For example, three dropped paths with one accepted give true, while a non-file drag
            // gives null items and false.
            var valid = items != null && System.Linq.Enumerable.Any(items, item => this.IsValidFormat(item));

            parameter.Effects = valid ? DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Scroll : DragDropEffects.None;

            parameter.Handled = true;

            return valid;
        }
    }
}
