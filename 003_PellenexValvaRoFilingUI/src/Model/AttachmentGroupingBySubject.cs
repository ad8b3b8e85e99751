/*
 * Keeps a subject line for a group of attachments together with a three-state header check box.
 * Each real change to the box raises a property-changed event and is normally sent through the
 * communicator's messenger under the group's message id. SetSelection lets a caller set the box
 * without sending that message.
 */
namespace Pellenex.ValvaRo.FilingUI.Model
{
    using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;

    public class AttachmentGroupingBySubject : NotifyChange
    {
        #region Fields

        private string subject;
        /// <summary>
        /// Starts checked, and null is the indeterminate third state.
        /// </summary>
        private bool? headerCheckBox = true;

        private readonly Communicator communicator;
        private readonly string groupMessageID;
        /// <summary>
        /// False only while SetSelection is running its setter call.
        /// </summary>
        private bool raiseNotification = true;

        #endregion

        #region Constructors

        public AttachmentGroupingBySubject(string parentMessageSubject, Communicator communicator, string groupMessageId)
        {
            this.communicator = communicator;
            this.Subject = parentMessageSubject;
            this.groupMessageID = groupMessageId;
        }

        #endregion

        #region Properties

        public string Subject
        {
            get
            {
                return this.subject;
            }

            set
            {
                this.subject = value;
                this.OnPropertyChanged("Subject");
            }
        }

        public bool? HeaderCheckBox
        {
            get
            {
                return this.headerCheckBox;
            }

            set
            {
                // A value equal to the current one returns at once, so neither the event nor the
                // message is raised.
                if (this.headerCheckBox != value)
                {
                    this.headerCheckBox = value;
                    this.OnPropertyChanged("HeaderCheckBox");

                    if (this.raiseNotification)
                    {
                        this.communicator.Messenger.NotifyColleagues(this.groupMessageID, value);
                    }
                }
            }
        }

        #endregion

        public void SetSelection(bool? value)
        {
            // The flag has to be cleared before the setter runs and restored afterwards, or the
            // message would be sent as usual.
            this.raiseNotification = false;
            this.HeaderCheckBox = value;
            this.raiseNotification = true;
        }
    }
}
