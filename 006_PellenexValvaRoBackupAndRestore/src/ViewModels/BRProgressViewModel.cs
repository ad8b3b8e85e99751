/*
 * View model for the final progress page: it owns a BRProgressModel that bindings can only read,
 * relabels the next button as Close, and lets the wizard move on once the model's counts match or
 * its Completed flag is Visible.
 */
using Pellenex.ValvaRo.BackupAndRestore.Model;
using Pellenex.ValvaRo.BackupAndRestore.Properties;
using System.Windows;

namespace Pellenex.ValvaRo.BackupAndRestore.ViewModels
{
    /// <summary>
    /// view model for backup and restore progress view
    /// </summary>
    public class BRProgressViewModel : BaseViewModel
    {
        public BRProgressViewModel()
            : base()
        {
            brProgressmodel = new BRProgressModel();
        }

        BRProgressModel brProgressmodel;

        public BRProgressModel BRProgressModel
        {
            get { return brProgressmodel; }
        }

        /// <summary>
        /// Gets the NextButton text.
        /// </summary>
        public override string NextButtonText
        {
            get
            {
                return Resources.Close;
            }
        }

        internal override bool IsValidPage()
        {
            // Example: TotalCount 5 and CurrentCount 5 is valid; TotalCount 5 and CurrentCount 3
            // is valid only if Completed is Visible. Two equal zero counts also pass.
            return (brProgressmodel.TotalCount == brProgressmodel.CurrentCount || brProgressmodel.Completed == Visibility.Visible);
        }

        bool disposed;

        /// <summary>
        /// The model is disposed only on an explicit dispose and only once; the flag makes repeated
        /// calls do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    brProgressmodel.Dispose();
                }

                disposed = true;

                base.Dispose(disposing);
            }
        }
    }
}
