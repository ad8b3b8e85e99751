/*
 * Holds the choices for one filing: whether to mark the item reviewed, whether to send a link, how
 * to file attachments and what to do after filing. These four are fixed by the constructor and
 * cannot be changed afterwards. Only the extra option flags can be changed later; they start as
 * ExtraOptions.None.
 */
using System;

namespace Pellenex.ValvaRo.CacheFiler
{
    public class FilingOptions
    {
        private ExtraOptions extraOptionsFlags = ExtraOptions.None;

        public FilingOptions(Boolean markReviewed, Boolean sendLink, AfterFilingOptions afterFilingOption, FileAttachmentOptions attachmentFilingOption)
        {
            this.MarkReviewed          = markReviewed;
            this.SendLink              = sendLink;
            this.AttachmentFilingOption = attachmentFilingOption;
            this.AfterFilingOption     = afterFilingOption;
        }

        public Boolean MarkReviewed { get; private set; }

        public Boolean SendLink { get; private set; }

        public FileAttachmentOptions AttachmentFilingOption { get; private set; }

        public AfterFilingOptions AfterFilingOption { get; private set; }

        /// <summary>
        /// The setter replaces the whole flag value rather than adding to it.
        /// </summary>
        public ExtraOptions ExtraOptionsFlags 
        { 
            get
            {
                return extraOptionsFlags;
            }

            set
            {
                extraOptionsFlags = value;
            }
        }
    }
}
