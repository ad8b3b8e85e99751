using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Pellenex.SnapnSendLib.Services
{
    /// <summary>
    /// Opens a new message in the system's default mail program through Simple MAPI, for when Outlook's own
    /// service cannot be loaded.
    /// </summary>
    public class MailMessageService : IMailMessageService
    {
        private const int MAPI_DIALOG = 0x8;
        private const int MAPI_LOGON_UI = 0x1;
        private const int MAPI_TO = 1;
        private const int MAPI_CC = 2;
        private const int MAPI_BCC = 3;
        private const int SUCCESS_SUCCESS = 0;
        private const int MAPI_USER_ABORT = 1;

        public void ShowMailMessageDialog(string subject, string body, IList<string> files, IList<string> toRecepients, IList<string> ccRecipients, IList<string> bccRecipients)
        {
            List<MapiRecipDesc> recipients = new List<MapiRecipDesc>();
            AddRecipients(recipients, toRecepients, MAPI_TO);
            AddRecipients(recipients, ccRecipients, MAPI_CC);
            AddRecipients(recipients, bccRecipients, MAPI_BCC);

            List<MapiFileDesc> attachments = new List<MapiFileDesc>();
            foreach (string file in files)
            {
                attachments.Add(new MapiFileDesc { position = -1, path = file, name = Path.GetFileName(file) });
            }

            List<IntPtr> allocated = new List<IntPtr>();
            try
            {
                MapiMessage message = new MapiMessage
                {
                    subject = subject,
                    noteText = body,
                    recipCount = recipients.Count,
                    recips = ToArray(recipients, allocated),
                    fileCount = attachments.Count,
                    files = ToArray(attachments, allocated)
                };
                int error = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_DIALOG | MAPI_LOGON_UI, 0);
                if (error != SUCCESS_SUCCESS && error != MAPI_USER_ABORT)
                {
                    throw new InvalidOperationException("The mail program could not open the message (MAPI error " + error + ").");
                }
            }
            finally
            {
                foreach (IntPtr block in allocated)
                {
                    Marshal.FreeHGlobal(block);
                }
            }
        }

        private static void AddRecipients(List<MapiRecipDesc> recipients, IList<string> addresses, int recipientClass)
        {
            foreach (string address in addresses)
            {
                recipients.Add(new MapiRecipDesc { recipClass = recipientClass, name = address, address = "SMTP:" + address });
            }
        }

        private static IntPtr ToArray<T>(List<T> items, List<IntPtr> allocated)
        {
            if (items.Count == 0)
            {
                return IntPtr.Zero;
            }
            int size = Marshal.SizeOf(typeof(T));
            IntPtr block = Marshal.AllocHGlobal(size * items.Count);
            allocated.Add(block);
            for (int i = 0; i < items.Count; i++)
            {
                Marshal.StructureToPtr(items[i], new IntPtr(block.ToInt64() + i * size), false);
            }
            return block;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }
    }
}
