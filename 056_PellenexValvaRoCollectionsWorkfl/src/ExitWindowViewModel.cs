/*
 * Drives an exit prompt with Yes, No and Cancel. Yes raises SaveonExit with the held items and
 * then exits only if ContinueExit is true. ContinueExit is set only by the handler for the static
 * WindowServices.OnSaveFromExitWindow event, so it must run before OnYes reads the flag. That
 * handler asks the user to confirm when some editors could not be committed. No exits with Exiting
 * true, and Cancel closes with Exiting false; the static subscription is removed when the window
 * starts closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Utilities.Model;
using Pellenex.ValvaRo.Collections.Workflow.ViewModel;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    [ExcludeFromCodeCoverage]
    internal class ExitWindowViewModel : WindowViewModel
    {
        public ExitWindowViewModel(Window window, List<BindableObject> items)
            : base(window, "Collections")
        {
            this.Items = items;
            window.Closing += this.Window_Closing;
            WindowServices.OnSaveFromExitWindow += this.WindowServices_OnSave;
        }

        public event EventHandler<ItemEventArgs<object>> SaveonExit;

        public List<BindableObject> Items { get; set; }

        public bool Exiting { get; private set; }

        private bool ContinueExit { get; set; }

        /// <summary>
        /// Builds the prompt, choosing singular or plural wording from the count and appending each
        /// editor's Filename on a new line. For example, two editors give the plural text followed
        /// by two newline-separated names.
        /// </summary>
        public string ConfirmatonMessage(List<Editor> items)
        {
            var result = string.Empty;

            var filetext = items.Count > 1 ? "files as they are" : "file as it is";
            var message = $"Changes cannot be commited to following collection {filetext} either modified after load/in use by another user. Do you want to continue with close?\n";
            foreach (var item in items)
            {
                result = result + "\n" + item.Filename;
            }

            return message + result;
        }

        protected override void OnYes(object parameter)
        {
            if (this.SaveonExit != null)
            {
                CollectionLogger.Instance.Log("Saving on exiting", string.Empty);
                this.SaveonExit(this, new ItemEventArgs<object>(this.Items));
            }

            if (this.ContinueExit)
            {
                this.Exiting = true;
                this.Exit(true);
            }
        }

        protected override void OnNo(object parameter)
        {
            // Exiting tells the caller that the user chose to leave, here without saving.
            this.Exiting = true;
            this.Exit(true);
        }

        protected override void OnCancel(object parameter)
        {
            // Cancel still closes the prompt, but Exiting false tells the caller to stay open.
            this.Exiting = false;
            this.Exit(true);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Unsubscribes from the static event so a closed window's view model is not kept alive
            // or called again.
            WindowServices.OnSaveFromExitWindow -= this.WindowServices_OnSave;
        }

        private void WindowServices_OnSave(object sender, ItemEventArgs<object> e)
        {
            var items = e.Item as List<Editor>;

            // An empty list means nothing was blocked, so the exit goes ahead without a question.
            if (items.Count > 0)
            {
                // The user's Yes or No answer decides whether OnYes goes on to exit.
                var result = CollectionsMessageBox.Show(this.ConfirmatonMessage(items), MessageBoxButton.YesNo);
                this.ContinueExit = result;
            }
            else
            {
                this.ContinueExit = true;
            }
        }
    }
}
