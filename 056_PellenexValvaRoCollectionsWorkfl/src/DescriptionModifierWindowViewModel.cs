using System.Windows;
using Pellenex.ValvaRo.Collections.Workflow.ViewModel;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    /// <summary>
    /// Represents the viewmodel for the popup shown on preview panel
    /// to enter the prefix or suffix
    /// </summary>
    public class DescriptionModifierWindowViewModel : WindowViewModel
    {
        private bool prefix;

        public DescriptionModifierWindowViewModel(Window window, Editor editor, bool prefix)
            : base(window, prefix ? "Add Prefix" : "Add Suffix", true)
        {
            this.Prefix = prefix;
            this.Editor = editor;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the Entered Text by user
        /// </summary>
        public string EnteredText { get; set; }

        /// <summary>
        /// Gets or sets indicator if description is prefixed or suffixed
        /// </summary>
        public bool Prefix
        {
            get
            {
                return this.prefix;
            }

            set
            {
                this.prefix = value;
                this.RaisePropertyChanged("Prefix");
            }
        }

        /// <summary>
        /// Gets or sets the editor to add the prefix or suffix
        /// </summary>
        private Editor Editor { get; set; }

        #endregion Properties

        /// <summary>
        /// Applies the entered text to the editor before closing, so the change has been made by
        /// the time the dialog result of true is seen.
        /// </summary>
        protected override void OnOk(object parameter)
        {
            this.Editor.ChangeDescription(this.Prefix, this.EnteredText);
            this.Exit(true);
        }
    }
}
