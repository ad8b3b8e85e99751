using System;
using System.Reflection;
using Cyredor.Mapi;
using IMAPIFolder = Microsoft.Office.Interop.Outlook.MAPIFolder;
using IMsgStore = Microsoft.Office.Interop.Outlook.Store;
using Pellenex.Diagnostics;

namespace Cyredor.Search.Mm
{
    /// <summary>
    ///   Provides storage for data extracted from e-mail messages that are stored in Microsoft .eml or .msg format.
    /// </summary>
    /// <remarks>
    ///   This class will be updated sporadically when new e-mail leave messages 
    ///   are encountered.
    /// </remarks>
    [DefaultMember("Item")]
    public sealed class EmailMetadata_MimeKitFile : EmailMetadata_Message
    {
        private string path;
        private CMapiSession m_session;

        /// <summary>
        ///   Initialises a new <c>EmailMetadata_MimeKitFile</c> instance.
        /// </summary>
        public EmailMetadata_MimeKitFile()
            : base(null, null, null)
        {

        }

        /// <summary>
        ///   Initialises a new <c>EmailMetadata_MimeKitFile</c> instance.
        /// </summary>
        /// <param name="indexData"> The index data instance that provides storage for the extracted data. </param>
        /// <param name="session"> The MAPI session whose default store the message is read for. </param>
        /// <param name="addressBook"> A reference to the cached address book instance that should be used to resolve addresses. </param>
        public EmailMetadata_MimeKitFile(Index indexData, CMapiSession session, CCachedAddressBook addressBook)
            : base(indexData, addressBook, null)
        {
            m_session = session;
        }

        /// <summary>
        ///   Extracts the data of the MIME message file (.eml) at the path.
        /// </summary>
        public unsafe void Construct(string filePath)
        {
            path = filePath;
            IMsgStore store = m_session.DefaultStore;
            fixed (char* szFile = filePath)
            {
                AddAllProperties(store, store.GetRootFolder(), szFile);
            }
        }
        /// <summary>
        ///   Adds all properties that can be extracted, either from an <c>IMsgStore</c>, <c>IMAPIFolder</c> or a <c>SBinary</c> entry.
        /// </summary>
        /// <param name="pMessageStore"> A reference to an unmanaged <c>IMsgStore</c> instance that can be used to obtain information about the store. </param>
        /// <param name="pFolder"> An optional reference to an unmanaged <c>IMAPIFolder</c> instance containing the message. </param>
        /// <param name="szFile"> A reference to a string containing the full path and name of the UTF-8 encoded MAPI MSG or MIME EML file. </param>
        private unsafe void AddAllProperties(IMsgStore pMessageStore, IMAPIFolder pFolder, char* szFile)
        {
            if (pMessageStore == null)
            {
                throw new ArgumentNullException("pMessageStore");
            }
            if (pFolder == null)
            {
                throw new ArgumentNullException("pFolder");
            }
            if (szFile == null)
            {
                throw new ArgumentNullException("szFile");
            }

            // Reads from the path field, not szFile; the MAPI store and folder arguments are only
            // checked for null.
            Report report = new Report(ReportLevelType.Info, this, "About to read eml message");
            OnAnnounce(report);
            try
            {
                SetMessage(path);
            }
            finally
            {

            }

        }
    }
}
