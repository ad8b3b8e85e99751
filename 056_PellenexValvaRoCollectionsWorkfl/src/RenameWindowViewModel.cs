/*
 * Rename dialog model that pre-fills EnteredText with the collection's current name and raises
 * RenameCollection with the text on OK. The window closes only if a handler sets Handled on the
 * args, so a rejected name keeps the dialog open.
 */
using System;
using System.Windows;
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Utilities.Model;
using Pellenex.ValvaRo.Collections.Workflow.ViewModel;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    public class RenameWindowViewModel : WindowViewModel
    {
        public RenameWindowViewModel(Window window, CollectionPanelItem item, string title)
            : base(window, title)
        {
            this.EnteredText = item.Collection;
            this.RenameDialog = true;
        }

        public event EventHandler<ItemEventArgs<string>> RenameCollection;

        public string EnteredText { get; set; }

        public bool RenameDialog { get; set; }

        protected override void OnOk(object parameter)
        {
            if (this.RaiseEvent(this.RenameCollection))
            {
                this.Exit(true);
            }
        }

        private bool RaiseEvent(EventHandler<ItemEventArgs<string>> handler)
        {
            var args = new ItemEventArgs<string>(this.EnteredText);

            // Handlers run synchronously, so any Handled they set is seen by the return below.
            if (handler != null)
                handler(this, args);

            return args.Handled;
        }
    }
}
