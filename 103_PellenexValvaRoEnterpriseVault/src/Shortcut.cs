using System;
using System.Net;
using Microsoft.Office.Interop.Outlook;

namespace Pellenex.ValvaRo.EnterpriseVault
{
    /// <summary>
    /// A message archived in the vault and left in the mailbox as a shortcut.
    /// </summary>
    public abstract class AbstractShortcut
    {
        public const string ShortcutMessageClass = "IPM.Note.EnterpriseVault.Shortcut";

        /// <summary>Where the vault's web application serves the archived message.</summary>
        public abstract Uri DownloadUrl { get; }

        /// <summary>Downloads the archived message to the file.</summary>
        public void SaveAs(string path)
        {
            try
            {
                using (var client = new WebClient { UseDefaultCredentials = true })
                {
                    client.DownloadFile(DownloadUrl, path);
                }
            }
            catch (WebException ex)
            {
                throw new EnterpriseVaultException("The archived message could not be downloaded from the vault", ex);
            }
        }
    }

    /// <summary>
    /// A shortcut read through its property accessor: the vault (archive) and saveset it points at.
    /// </summary>
    public class Shortcut : AbstractShortcut
    {
        private const string PublicStrings = "http://schemas.microsoft.com/mapi/string/{D0F41A15-9E91-D111-84E6-0000F877D428}/";

        private readonly ISettings settings;
        private readonly string archiveId;
        private readonly string savesetId;

        public Shortcut(ISettings settings, PropertyAccessor accessor)
        {
            this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
            try
            {
                archiveId = (string)accessor.GetProperty(PublicStrings + "Archive ID");
                savesetId = (string)accessor.GetProperty(PublicStrings + "Saveset ID");
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new EnterpriseVaultException("The item is not an Enterprise Vault shortcut", ex);
            }
        }

        public override Uri DownloadUrl
        {
            get
            {
                if (settings.UrlBase == null)
                {
                    throw new EnterpriseVaultException("No Enterprise Vault is set up for this profile");
                }
                return new Uri(settings.UrlBase, "download.asp?vaultId=" + Uri.EscapeDataString(archiveId) + "&savesetId=" + Uri.EscapeDataString(savesetId));
            }
        }
    }

    public class EnterpriseVaultException : System.Exception
    {
        public EnterpriseVaultException(string message) : base(message)
        {
        }

        public EnterpriseVaultException(string message, System.Exception inner) : base(message, inner)
        {
        }
    }
}
