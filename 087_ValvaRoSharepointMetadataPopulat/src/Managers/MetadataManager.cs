/*
 * Reads email metadata from a downloaded .msg or .eml file, choosing the parser by file extension.
 * Initialize starts MAPI and a session through StartupController and creates the index that both
 * parsers take, so it must run before GetMetadata. Terminate closes the session and then MAPI, the
 * reverse of the start order.
 */
using System.IO;
using Cyredor.Search;
using Cyredor.Search.Mm;
using ValvaRo.Search.Utilities;

namespace ValvaRo.Sharepoint.MetadataPopulator.Managers
{
    public class MetadataManager
    {
        private readonly StartupController   startupController;
        private          Cyredor.Search.Index index;

        public MetadataManager()
        {
            startupController   = new StartupController();
        }

        public void Initialize()
        {
            StartupController.InitialiseMapi();
            StartupController.InitialiseSession();
            index = ValvaRo.Search.Utilities.Index.Create();
        }

        public void Terminate()
        {
            StartupController.TerminateSession();
            StartupController.TerminateMapi();
        }

        public Cyredor.Search.Metadata GetMetadata(string filePath)
        {
            var ext = Path.GetExtension(filePath);
            if (ext.Equals(".msg", System.StringComparison.OrdinalIgnoreCase))
            {
                var email = new EmailMetadata_File(index, StartupController.AddressBook);
                email.Construct(filePath);
                return email;
            }
            if (ext.Equals(".eml", System.StringComparison.OrdinalIgnoreCase))
            {
                var email = new EmailMetadata_MimeKitFile(index, StartupController.Session, StartupController.AddressBook);
                email.Construct(filePath);
                return email;
            }
            // Any other extension, including none, throws NotSupportedException.
            throw new System.NotSupportedException();
        }
    }
}
