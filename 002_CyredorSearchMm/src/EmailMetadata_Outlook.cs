using System;
using System.Reflection;
using Cyredor.Mapi;
using Pellenex.Diagnostics;

namespace Cyredor.Search.Mm
{
    /// <summary>
    ///   Provides storage for data extracted from e-mail messages that have been enumerated by MAPI.
    /// </summary>
    /// <remarks>
    ///   This class will be updated sporadically when new e-mail leave messages 
    ///   are encountered.
    /// </remarks>
    [DefaultMember("Item")]
    public sealed class EmailMetadata_Outlook : EmailMetadata_Message
    {
        /// <summary>
        ///   Initialises a new <c>EmailMetadata_Outlook</c> instance.
        /// </summary>
        /// <param name="indexData"> The index data instance that provides storage for the extracted data. </param>
        /// <param name="addressBook"> An end reference to the cached address book instance that should be used to resolve addresses. </param>
        public EmailMetadata_Outlook(Index indexData, CCachedAddressBook addressBook)
            : base(indexData, addressBook, null)
        {
        }

        /// <summary>
        ///   Extracts the data of a message opened in the MAPI session.
        /// </summary>
        public void Construct(IMessage message)
        {
            SetMessage(message);
            AddAllProperties();
            BuildEncryptedProperty();
        }
    }
}
