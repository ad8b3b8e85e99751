namespace Pellenex.ValvaRo.FilingUI.ViewModels
{
    using System;
    using System.Windows;
    using Pellenex.ValvaRo.CacheFiler;
    using Pellenex.ValvaRo.FilingUI.Commands;
    using Pellenex.ValvaRo.FilingUI.Model;
    using Pellenex.ValvaRo.FilingUI.Properties;
    using Pellenex.Wpf.Themes.CustomControls.MessageBox;

    /// <summary>
    /// This class is the main view model for filing dialog window
    /// </summary>
    public class FilingDialogViewModel : NotifyChange, IDisposable
    {
        #region Fields

        /// <summary>
        /// Indicates if resources have already been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Data processor
        /// </summary>
        private MessagesProcessor messageProcessor;

        /// <summary>
        /// The view model for options pane
        /// </summary>
        private OptionsViewModel optionsViewmodel;

        /// <summary>
        /// Instance of the Filing window
        /// </summary>
        private Window window;

        /// <summary>
        /// Contains the instance of the object used for communication between CPP and C#
        /// </summary>
        private WPFNativeMethods.Communicator communicator;

        /// <summary>
        /// Instance of the Filing window properties
        /// </summary>
        private FilingWindowProperties filingWindowProperties;

        /// <summary>
        /// Instance of the Filing application properties
        /// </summary>
        private FilingApplicationProperties filingApplicationProperties;

        /// <summary>
        /// Instance of the Filing application commands
        /// </summary>
        private FilingApplicationCommands filingApplicationCommands;

        /// <summary>
        /// Instance of the Filing window commands
        /// </summary>
        private FilingWindowCommands filingWindowCommands;

        /// <summary>
        /// Instance of the Filing data grid commands
        /// </summary>
        private FilingDataGridCommands filingDataGridCommands;

        /// <summary>
        /// Instance of the Filing window registry
        /// </summary>
        private FilingWindowRegistry filingWindowRegistry;

        /// <summary>
        /// Instance of the Filing window utilities
        /// </summary>
        private FilingWindowUtilities filingWindowUtilities;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FilingDialogViewModel"/> class.
        /// </summary>
        /// <param name="messageProcessor">Processor for all message items</param>
        /// <param name="filingMode">filing mode indicates state of filing</param>
        /// <param name="window">Filing window</param>
        /// <param name="communicator">Communicator between CPP and C# App domains.</param>
        public FilingDialogViewModel(MessagesProcessor messageProcessor, FilingMode filingMode, Window window, WPFNativeMethods.Communicator communicator)
        {
            this.window = window;
            this.messageProcessor = messageProcessor;
            // The options view model is created before the utilities that take it, and before
            // RefreshFilingOptions reads its drop-down list.
            this.optionsViewmodel = new OptionsViewModel(this.messageProcessor, communicator, filingMode);
            this.communicator = communicator;
            // The property and command objects are created before the notifications below, so they
            // can register for those messages before they are sent.
            this.filingWindowProperties = new FilingWindowProperties(this.communicator);
            this.filingApplicationProperties = new FilingApplicationProperties(this.communicator);
            this.filingApplicationCommands = new FilingApplicationCommands(this.communicator, this.filingApplicationProperties);
            this.filingWindowCommands = new FilingWindowCommands(this.communicator);
            this.filingDataGridCommands = new FilingDataGridCommands(this.communicator);
            this.filingWindowRegistry = new FilingWindowRegistry(this.communicator);
            // Filing mode, sent-item state and registry settings are pushed before the utilities
            // are built and before the file button text is set.
            this.communicator.Messenger.NotifyColleagues(MediatorMessages.InvokeSetFilingMode, filingMode);
            this.communicator.Messenger.NotifyColleagues(MediatorMessages.InvokeSetIsNowSentItem, this.messageProcessor.IsNowSentItem);
            this.communicator.Messenger.NotifyColleagues(MediatorMessages.GetSettingsFromRegistry, null);
            this.filingWindowUtilities = new FilingWindowUtilities(this.messageProcessor, this.optionsViewmodel, this.communicator, this.filingApplicationProperties, this.window);
            this.communicator.Messenger.NotifyColleagues(MediatorMessages.SetFileButtonText, null);
            // These registrations come after the initial notifications, so those early messages do
            // not trigger a refresh or the reload prompt.
            this.communicator.Messenger.Register(MediatorMessages.RaiseAttachmentOptionChange, this.RefreshFilingOptions);
            this.communicator.Messenger.Register(MediatorMessages.OpenReloadOrCancelWindow, this.CreateReloadOrCancelView);
            // Runs once now so the disable-filing state is correct before any attachment option
            // changes.
            this.RefreshFilingOptions(null);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the Options view model
        /// </summary>
        public OptionsViewModel OptionsViewModel
        {
            get
            {
                return this.optionsViewmodel;
            }
        }

        /// <summary>
        /// Gets the filing window utilities
        /// </summary>
        public FilingWindowUtilities FilingWindowUtilities
        {
            get
            {
                return this.filingWindowUtilities;
            }
        }

        /// <summary>
        /// Gets the filing application properties
        /// </summary>
        public FilingApplicationProperties FilingApplicationProperties
        {
            get
            {
                return this.filingApplicationProperties;
            }
        }

        /// <summary>
        /// Gets the filing window properties
        /// </summary>
        public FilingWindowProperties FilingWindowProperties
        {
            get
            {
                return this.filingWindowProperties;
            }
        }

        /// <summary>
        /// Gets the Filing application commands
        /// </summary>
        public FilingApplicationCommands FilingApplicationCommands
        {
            get
            {
                return this.filingApplicationCommands;
            }
        }

        /// <summary>
        /// Gets the Filing window comnmands
        /// </summary>
        public FilingWindowCommands FilingWindowCommands
        {
            get
            {
                return this.filingWindowCommands;
            }
        }

        /// <summary>
        /// Gets the Filing Datgrid commands
        /// </summary>
        public FilingDataGridCommands FilingDataGridCommands
        {
            get
            {
                return this.filingDataGridCommands;
            }
        }

        /// <summary>
        /// Gets the filing window registry
        /// </summary>
        public FilingWindowRegistry FilingWindowRegistry
        {
            get
            {
                return this.filingWindowRegistry;
            }
        }
        #endregion Properties

        #region Public methods

        /// <summary>
        /// Method for disposing resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Implementation of IDisposable pattern for disposing resources
        /// </summary>
        /// <param name="disposing">Indicates if dispose has been called</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Checking the property reads the same field that is disposed below.
                    if (this.FilingWindowRegistry != null)
                    {
                        this.filingWindowRegistry.Dispose();
                    }

                    if (this.filingWindowUtilities != null)
                    {
                        this.filingWindowUtilities.Dispose();
                    }

                    this.disposed = true;
                }
            }
        }
        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Open reload or cancel window to refresh filing dialog values.
        /// </summary>
        /// <param name="value">Empty argument</param>
        private void CreateReloadOrCancelView(object value)
        {
            // The options are reloaded only if the user answers Yes; No leaves the current values
            // as they are.
            if (CustomMessageBox.Show(Resources.ReloadMessage, MessageBoxButton.YesNo, "ValvaRo", MessageBoxIcon.Information))
            {
                this.RefreshFilingDialog();
            }
        }

        /// <summary>
        /// Method for refreshing filing dialog
        /// </summary>
        private void RefreshFilingDialog()
        {
            this.optionsViewmodel.RefreshOptions();
        }

        /// <summary>
        /// Method to raise flag for deciding whether to file or cancel
        /// </summary>
        /// <param name="value">value</param>
        private void RefreshFilingOptions(object value)
        {
            // Filing is disabled only when no attachment was found and the selected option is to
            // file all attachments, because that choice would have nothing to file.
            bool disableFiling = !this.messageProcessor.AttachmentFound && this.optionsViewmodel.DropDownList.AttachmentFilingSelectedValue == FileAttachmentOptions.FileAllAttachment;
            this.communicator.Messenger.NotifyColleagues(MediatorMessages.RaiseDisableFiling, disableFiling);
        }
        #endregion Private methods
    }
}
