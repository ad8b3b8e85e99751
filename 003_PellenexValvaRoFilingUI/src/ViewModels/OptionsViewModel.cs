namespace Pellenex.ValvaRo.FilingUI.ViewModels
{
    using Pellenex.ValvaRo.FilingUI.Model;

    /// <summary>
    /// This class contains the options pane view model
    /// </summary>
    public class OptionsViewModel : NotifyChange
    {
        #region Fields
        /// <summary>
        /// Instance of the message information processor
        /// </summary>
        private MessagesProcessor messageInformationProcessor;

        /// <summary>
        /// Instance of the Options Pane view model
        /// </summary>
        private OptionsPaneProperties optionsPaneProperties;

        /// <summary>
        /// To communicate b/w CPP and C#
        /// </summary>
        private WPFNativeMethods.Communicator communicator;

        /// <summary>
        /// Instance of drop down list
        /// </summary>
        private DropDownList dropDownList;

        /// <summary>
        /// Instance of after filing options
        /// </summary>
        private AfterFilingOptionsList afterFilingOptionsList;

        /// <summary>
        /// Instance of filing tags
        /// </summary>
        private Tags tags;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsViewModel"/> class.
        /// </summary>
        /// <param name="messageProcessor">The message information processor</param>
        /// <param name="communicator">To communicate b/w CPP and C#</param>
        /// <param name="filingMode">filing mode indicating state of filing</param>
        public OptionsViewModel(MessagesProcessor messageProcessor, WPFNativeMethods.Communicator communicator, FilingMode filingMode)
        {
            this.messageInformationProcessor = messageProcessor;
            this.communicator = communicator;
            // Each part receives the same communicator, so they exchange messages through one
            // shared messenger.
            this.optionsPaneProperties = new OptionsPaneProperties(this.communicator, messageProcessor, filingMode);
            this.afterFilingOptionsList = new AfterFilingOptionsList(this.communicator, messageProcessor);
            // The drop-down receives only the attachment-found flag, taken when it is created, not
            // the processor; RefreshAttachmentOptions is how it gets rebuilt later.
            this.dropDownList = new DropDownList(this.communicator, messageProcessor.AttachmentFound);
            this.tags = new Tags(this.communicator, this.messageInformationProcessor);
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the drop down list attachment view model
        /// </summary>
        public DropDownList DropDownList
        {
            get
            {
                return this.dropDownList;
            }
        }

        /// <summary>
        /// Gets the options view model
        /// </summary>
        public AfterFilingOptionsList AfterFilingOptionsList
        {
            get
            {
                return this.afterFilingOptionsList;
            }
        }

        /// <summary>
        /// Gets the Message information processor view model
        /// </summary>
        public MessagesProcessor MessageInformationProcessor
        {
            get
            {
                return this.messageInformationProcessor;
            }
        }

        /// <summary>
        /// Gets the Options pane view model
        /// </summary>
        public OptionsPaneProperties OptionsPaneProperties
        {
            get
            {
                return this.optionsPaneProperties;
            }
        }

        /// <summary>
        /// Gets or sets the filing tags.
        /// </summary>
        public Tags Tags
        {
            get
            {
                return this.tags;
            }

            set
            {
                this.tags = value;
                // Replacing Tags raises a property change so the bound view switches to the new
                // instance.
                this.OnPropertyChanged(nameof(this.Tags));
            }
        }
        #endregion Properties

        #region Public methods

        /// <summary>
        /// Method for refreshing options
        /// </summary>
        public void RefreshOptions()
        {
            // The options pane is refreshed first, then the after-filing defaults, then the
            // attachment options.
            this.optionsPaneProperties.RefreshProperties();
            this.AfterFilingOptionsList.RefreshDefaultSelection();
            this.dropDownList.RefreshAttachmentOptions();
        }
        #endregion Public methods
    }
}
