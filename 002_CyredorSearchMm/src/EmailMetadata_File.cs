using System.Reflection;
using Cyredor.Mapi;

namespace Cyredor.Search.Mm
{
    /// <summary>
    ///   Provides storage for data extracted from e-mail messages that are stored in files.
    /// </summary>
    [DefaultMember("Item")]
    public class EmailMetadata_File : EmailMetadata_Message
    {
        /// <summary>
        ///   Initialises a new <c>EmailMetadata_File</c> instance.
        /// </summary>
        /// <param name="indexData"> The index data instance that provides storage for the extracted data. </param>
        /// <param name="addressBook"> A reference to the cached address book instance that should be used to resolve addresses. </param>
        public EmailMetadata_File(Index indexData, CCachedAddressBook addressBook)
            : base(indexData, addressBook, null)
        {
        }

        /// <summary>
        ///   Extracts the data of the MAPI message file (.msg) at the path.
        /// </summary>
        public void Construct(string filePath)
        {
            using (MsgFileMessage message = new MsgFileMessage(filePath))
            {
                SetMessage(message);
                AddAllProperties();
                BuildEncryptedProperty();
            }
        }
    }
}
