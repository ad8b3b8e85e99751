/*
 * Holds the filing options pane's view-model state. It seeds its flags from UserSettings, the
 * message processor and the filing mode at construction, then keeps them current through messenger
 * callbacks. Several getters combine stored flags with the filing context, so the UI sees each
 * option as disabled or forced off when it does not apply. Bindings learn of changes through
 * OnPropertyChanged, and the expander states go back out as messenger notifications when asked.
 */
using System;
using System.Globalization;
using System.Windows;
using Common.Registry;
using WPFNativeMethods = Pellenex.ValvaRo.FilingUI.WPFNativeMethods;

namespace Pellenex.ValvaRo.FilingUI.Model
{
    using System.Windows;
    using Common.Registry;
    using WPFNativeMethods = Pellenex.ValvaRo.FilingUI.WPFNativeMethods;

    public class OptionsPaneProperties : NotifyChange
    {
        /// <summary>
        /// Set in the constructor only and never changed, so the answers of EnableReviewUI and
        /// FileMessageRepliedToVisibility depend on the rest of their inputs.
        /// </summary>
        private readonly FilingMode filingMode;
        private bool attachmentsGroupExpanded;
        private bool messageGroupExpanded;
        private WPFNativeMethods.Communicator communicator;
        private Visibility expanderVisibility;
        private bool markReviewed;
        private bool singleItemSelected;
        private bool sendLinkSelectedValue;
        private bool appointmentsSelected;
        private bool attachmentFound;
        private bool meetingsSelected;
        private bool fileMessageBeingRepliedTo;
        private bool repliedToCustomHeader;
        private bool isMultiSelectMode;

        public OptionsPaneProperties(WPFNativeMethods.Communicator communicator, MessagesProcessor messageProcessor, FilingMode filingMode)
        {
            this.communicator = communicator;
            // The four handlers are registered before any state is set, so a message arriving
            // later updates this instance through the normal setters and raises change
            // notifications.
            this.communicator.Messenger.Register(MediatorMessages.SetOptionsAttachmentsExpandedFromRegistry, this.SetAttachmentsGroupExpandedFromRegistry);
            this.communicator.Messenger.Register(MediatorMessages.SetOptionsMessageExpandedFromRegistry, this.SetMessageGroupExpandedFromRegistry);
            this.communicator.Messenger.Register(MediatorMessages.RaiseSetOptionsMembersStatusInRegistry, this.SetOptionsMembersStatusInRegistry);
            this.communicator.Messenger.Register(MediatorMessages.MultiSelectModeChanged, this.UpdateIsMultiSelectMode);
            // Forced filing options hide the expander: ForceFilingOptions true gives Collapsed.
            this.ExpanderVisibility = UserSettings.ForceFilingOptions ? Visibility.Collapsed : Visibility.Visible;
            // The parameter is used here because the filingMode field is not assigned until
            // further down; SendAndFile always starts with MarkReviewed false.
            this.MarkReviewed = filingMode != FilingMode.SendAndFile && UserSettings.MarkReviewed;
            // Zero or one message counts as a single item; with 3 messages this is false, and
            // SendLinkSelectedValue then reads false whatever UserSettings.SendLink holds.
            this.SingleItemSelected = messageProcessor.MessagesCount <= 1;
            // The appointment, meeting, attachment and custom-header flags are read once here and
            // never refreshed.
            this.appointmentsSelected = messageProcessor.FilingAppointmentItems.Count > 0;
            this.meetingsSelected = messageProcessor.FilingMeetingItems.Count > 0;
            this.attachmentFound = messageProcessor.AttachmentFound;
            this.SendLinkSelectedValue = UserSettings.SendLink;
            this.filingMode = filingMode;
            this.FileMessageBeingRepliedTo = UserSettings.FileMessageBeingRepliedTo;
            this.repliedToCustomHeader = messageProcessor.RepliedToItemCustomHeader();
        }

        public bool AttachmentsGroupExpanded
        {
            get { return this.attachmentsGroupExpanded; }
            set 
            { 
                this.attachmentsGroupExpanded = value;
                this.OnPropertyChanged("AttachmentsGroupExpanded");
            }
        }

        public Visibility ExpanderVisibility
        {
            get { return expanderVisibility; }
            set
            {
                expanderVisibility = value;
                OnPropertyChanged("ExpanderVisibility");
            }
        }

        public bool MarkReviewed
        {
            // Selected appointments force this to false without clearing the stored choice.
            get { return this.markReviewed && !this.appointmentsSelected; }
            set 
            { 
                this.markReviewed = value;
                this.OnPropertyChanged("MarkReviewed");
            }
        }

        public bool IsMultiSelectMode
        {
            get { return isMultiSelectMode; }
            set
            {
                isMultiSelectMode = value;
                // Raises EnableLinkUI rather than this property's own name, because the link
                // controls bind to EnableLinkUI, which reads this flag.
                OnPropertyChanged("EnableLinkUI");
            }
        }

        public bool MessageGroupExpanded
        {
            get { return this.messageGroupExpanded; }
            set 
            { 
                this.messageGroupExpanded = value;
                this.OnPropertyChanged("MessageGroupExpanded");
            }
        }

        public bool SendLinkSelectedValue
        {
            get
            {
                // The stored value survives, but it reads false whenever more than one item is
                // selected.
                return this.singleItemSelected && this.sendLinkSelectedValue;
            }

            set 
            { 
                this.sendLinkSelectedValue = value;
                this.OnPropertyChanged("SendLinkSelectedValue");
            }
        }

        public bool EnableLinkUI
        {
            // The link UI is enabled only when the setting is not locked, a single item is
            // selected and multi-select mode is off.
            get { return !UserSettings.LockSendLink && this.SingleItemSelected && !IsMultiSelectMode; }
        }

        public bool EnableReviewUI
        {
            // Mirrors the rules that force MarkReviewed off: a locked setting, SendAndFile mode or
            // selected appointments.
            get { return !UserSettings.LockMarkReviewed && this.filingMode != FilingMode.SendAndFile && !appointmentsSelected; }
        }

        public bool EnableFileMessageBeingRepliedTo
        {
            get { return !UserSettings.LockFileMessageBeingRepliedTo; }
        }

        public bool SingleItemSelected
        {
            get { return this.singleItemSelected; }

            set 
            { 
                this.singleItemSelected = value;
                this.OnPropertyChanged("SingleItemSelected");
            }
        }

        public bool FileMessageBeingRepliedTo
        {
            get { return this.fileMessageBeingRepliedTo; }
            set
            {
                this.fileMessageBeingRepliedTo = value;
                this.OnPropertyChanged("FileMessageBeingRepliedTo");
            }
        }

        public Visibility FileMessageRepliedToVisibility
        {
            get
            {
                // Shown only in SendAndFile mode, with no appointments or meetings selected and a
                // replied-to item carrying the custom header; any other combination collapses it.
                if (this.filingMode == FilingMode.SendAndFile && !appointmentsSelected && !meetingsSelected && repliedToCustomHeader)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Re-reads the three user-adjustable values from UserSettings through their setters so
        /// bindings update; selection-derived flags are left as they were.
        /// </summary>
        public void RefreshProperties()
        {
            this.MarkReviewed = this.filingMode != FilingMode.SendAndFile && UserSettings.MarkReviewed;
            this.SendLinkSelectedValue = UserSettings.SendLink;
            this.FileMessageBeingRepliedTo = UserSettings.FileMessageBeingRepliedTo;
        }

        private void UpdateIsMultiSelectMode(object value)
        {
            // Convert.ToBoolean turns a null payload into false and accepts "True"/"False"
            // strings; other strings throw FormatException.
            var mode = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            IsMultiSelectMode = mode;
            if (mode)
            {
                // Entering multi-select clears the stored send-link choice. Leaving it does not
                // restore the choice; a later RefreshProperties re-reads it from UserSettings.
                SendLinkSelectedValue = false;
            }
        }

        private void SetAttachmentsGroupExpandedFromRegistry(object value)
        {
            var mode = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            this.AttachmentsGroupExpanded = mode;
        }

        private void SetMessageGroupExpandedFromRegistry(object value)
        {
            var mode = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            this.MessageGroupExpanded = mode;
        }

        /// <summary>
        /// The payload is ignored. Both expanded states are published as outgoing messages for
        /// whichever colleague handles the ...InRegistry messages.
        /// </summary>
        private void SetOptionsMembersStatusInRegistry(object value)
        {
            this.communicator.Messenger.NotifyColleagues(MediatorMessages.SetOptionsAttachmentsExpandedInRegistry, this.AttachmentsGroupExpanded);
            this.communicator.Messenger.NotifyColleagues(MediatorMessages.SetOptionsMessageExpandedInRegistry, this.MessageGroupExpanded);
        }
    }
}
