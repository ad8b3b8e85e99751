/*
 * Reaches the Windows credential store (advapi32) and credential dialog (credui) through P/Invoke,
 * marshalling CREDENTIAL structs between managed and native memory. PromptForUserCredentials shows
 * the dialog, unpacks the returned buffer into a user name and password, and builds a generic,
 * local-machine CREDENTIAL without storing it. SaveCredentials and SaveICredentials write entries,
 * GetExistingUserCredentialsByFilter reads one back by wildcard, and RemoveCredentials deletes one
 * by its full target name. All methods are static and share no state. A prompted entry therefore
 * has to be saved before a filter lookup can find it. Failures surface as Win32Exception,
 * OnDialogCancelException, ArgumentException or a plain Exception, depending on the step.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace ValvaRo.Authentication.Credential
{
    /// <summary>
    /// Wraps the Win32 Credential Manager for this product; every entry it writes is a generic
    /// credential named "ValvaRo:" plus a server path or resource identifier.
    /// </summary>
    public class WindowsCredentialManager
    {
        /// <summary>
        /// Writes the entry named by TargetName, replacing any existing one of the same name and
        /// type; every call here passes flags 0. SetLastError lets Marshal.GetLastWin32Error read
        /// the failure code afterwards.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool CredWrite([In] ref CREDENTIAL userCredential, [In] UInt32 flags);

        [DllImport("Advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool CredRead(string target, CredentialType type, int reservedFlag, out IntPtr credentialPtr);

        /// <summary>
        /// On success, fills count and a pointer to a native array of count CREDENTIAL pointers; a
        /// trailing asterisk in the filter matches a prefix.
        /// </summary>
        [DllImport("advapi32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredEnumerate(string filter, int flag, out int count, out IntPtr credentials);

        /// <summary>
        /// Returns its error code as the int result, which PromptForUserCredentials compares with 0
        /// and 1223; the entered credentials come back as a packed buffer.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Unicode)]
        private static extern int CredUIPromptForWindowsCredentials(ref CREDUI_INFO credinfo, int authError, ref int authPackage, IntPtr authBuffer, int authBufferSize, out IntPtr outAuthBuffer, out int outAuthBufferSize, ref bool save, int flags);

        [DllImport("credui.dll", CharSet = CharSet.Unicode)]
        private static extern int CredUIPromptForCredentials(ref CREDUI_INFO creditUR, string targetName, IntPtr reserved1, CREDUI_FLAGS iError, StringBuilder userName, int maxUserName, StringBuilder password, int maxPassword, [MarshalAs(UnmanagedType.Bool)] ref bool pfSave, CREDUI_FLAGS flags);

        /// <summary>
        /// Splits the packed dialog buffer into user name, domain and password. Each size argument
        /// goes in as the buffer capacity in characters and comes back as the count written or
        /// required.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool CredUnPackAuthenticationBuffer(int flags, IntPtr ptrAuthBuffer, int intAuthBuffer, IntPtr userName, ref int maxUserName, IntPtr domainName, ref int maxDomainame, IntPtr password, ref int maxPassword);

        /// <summary>
        /// Deletes one entry by exact target name and type, without adding the product prefix.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
        static internal extern bool CredDelete(string target, CredentialType type, int reservedFlag);

        /// <summary>
        /// Mirrors the native CREDENTIALW layout field by field, so the fields must keep this order
        /// or marshalling reads the wrong offsets.
        /// </summary>
        public struct CREDENTIAL
        {
            public int Flags;
            public int Type;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string TargetName;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string Comment;
            /// <summary>
            /// Holds the native FILETIME's two 32-bit halves as one 64-bit value.
            /// </summary>
            public long LastWritten;
            /// <summary>
            /// Size in bytes of the data at CredentialBlob, not a count of characters.
            /// </summary>
            public int CredentialBlobSize;
            /// <summary>
            /// Points at unmanaged memory holding the secret; the struct itself never frees it.
            /// </summary>
            public IntPtr CredentialBlob;
            /// <summary>
            /// Takes a PersistanceType value cast to int.
            /// </summary>
            public int Persist;
            public int AttributeCount;
            public IntPtr Attributes;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string TargetAlias;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string UserName;
        }

        /// <summary>
        /// Bit values meant to be combined with |.
        /// </summary>
        [Flags]
        enum CREDUI_FLAGS
        {
            INCORRECT_PASSWORD = 0x1,
            DO_NOT_PERSIST = 0x2,
            REQUEST_ADMINISTRATOR = 0x4,
            EXCLUDE_CERTIFICATES = 0x8,
            REQUIRE_CERTIFICATE = 0x10,
            SHOW_SAVE_CHECK_BOX = 0x40,
            ALWAYS_SHOW_UI = 0x80,
            REQUIRE_SMARTCARD = 0x100,
            PASSWORD_ONLY_OK = 0x200,
            VALIDATE_USERNAME = 0x400,
            COMPLETE_USERNAME = 0x800,
            PERSIST = 0x1000,
            SERVER_CREDENTIAL = 0x4000,
            EXPECT_CONFIRMATION = 0x20000,
            GENERIC_CREDENTIALS = 0x40000,
            USERNAME_TARGET_CREDENTIALS = 0x80000,
            KEEP_USERNAME = 0x100000,
        }


        /// <summary>
        /// CbSize must hold the marshalled size of this struct before the dialog call, which
        /// PromptForUserCredentials sets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct CREDUI_INFO
        {
            public int CbSize;
            public IntPtr HwndParent;
            public string MessageText;
            public string CaptionText;
            public IntPtr HbmBanner;
        }

        /// <summary>
        /// Values match the native CRED_TYPE constants; the entries this class builds use Generic.
        /// </summary>
        internal enum CredentialType : uint
        {
            None = 0,
            Generic = 1,
            DomainPassword = 2,
            DomainCertificate = 3,
            DomainVisiblePassword = 4
        }
        /// <summary>
        /// Values match the native CRED_PERSIST constants; LocalComputer keeps an entry across
        /// logon sessions on this machine.
        /// </summary>
        internal enum PersistanceType : uint
        {
            Session = 1,
            LocalComputer = 2,
            Enterprise = 3
        }

        /// <summary>
        /// Returns the last entry whose target matches "ValvaRo:" plus the filter (wildcards
        /// as CredEnumerate accepts them), or null when none match or the enumeration fails.
        /// </summary>
        public static CREDENTIAL? GetExistingUserCredentialsByFilter(string filter)
        {
            var count = 0;
            var pCredentials = IntPtr.Zero;
            CREDENTIAL? userCredential = null;
            // Callers pass only the part after the prefix, so "server01*" becomes
            // "ValvaRo:server01*".
            filter = $"ValvaRo:{filter}";
            // On failure, including when nothing matches, count and the pointer are not read and
            // null is returned.
            if (CredEnumerate(filter, 0, out count, out pCredentials))
            {
                var ptrUserCredentials = new IntPtr[count];
                for (var n = 0; n < count; n++)
                {
                    // The native array stores the pointers back to back, so entry n sits at n
                    // times the pointer size; in a 64-bit process, entry 2 is at byte offset 16.
                    ptrUserCredentials[n] = Marshal.ReadIntPtr(pCredentials, n * Marshal.SizeOf(typeof(IntPtr)));
                }

                foreach (var ptrUserCredential in ptrUserCredentials)
                {
                    // Each pass overwrites userCredential, so after the loop it holds the final
                    // element in enumeration order.
                    userCredential = (CREDENTIAL)Marshal.PtrToStructure(ptrUserCredential, typeof(CREDENTIAL));
                }
            }

            return userCredential;
        }

        /// <summary>
        /// Throws OnDialogCancelException when the user cancels and ArgumentException for any other
        /// dialog failure; nothing is written to the store here.
        /// </summary>
        public static CREDENTIAL PromptForUserCredentials(string protocol, string serverPath, int attemptCount, string displayMessage)
        {
            CREDENTIAL userCredential;
            bool fSave = true;
            CREDUI_INFO credui = new CREDUI_INFO();

            // An empty message marks a first prompt. A non-empty one is shown as a retry with the
            // attempt number, so attemptCount 2 gives "ValvaRo (attempt 2 of 3)"; the 3 is fixed
            // text and is not checked against attemptCount.
            if (string.IsNullOrEmpty(displayMessage))
            {
                var preString = $"ValvaRo\n\nPlease enter the credentials for \n";
                credui.CaptionText = GetCustomizedPath(protocol, preString, serverPath);
            }
            else
            {
                var preString = $"ValvaRo (attempt {attemptCount.ToString()} of 3)\n\nPlease re-enter the credentials for \n";
                credui.CaptionText = GetCustomizedPath(protocol, preString, serverPath);
            }
            
            // A non-empty message appears in the dialog body after an "Error : " prefix.
            credui.MessageText = displayMessage == string.Empty ? string.Empty : "Error : " + displayMessage;
            credui.HwndParent = IntPtr.Zero;
            // The dialog API checks CbSize against the struct's marshalled size.
            credui.CbSize = Marshal.SizeOf(credui);
            var authPackage = 0;
            var authBuffer = IntPtr.Zero;
            var authBufferSize = 0;
            var outAuthBufferSize = 0;
            var inAuthBufferSize = 0;
            bool save = false;
            var error = 0;

            if (!string.IsNullOrEmpty(displayMessage))
            {
                error = 0;
            }

            // No input buffer is passed, so the dialog opens with empty fields; the packed result
            // comes back in authBuffer, with its byte length in authBufferSize.
            var result = CredUIPromptForWindowsCredentials(ref credui, error, ref authPackage, IntPtr.Zero, inAuthBufferSize, out authBuffer, out authBufferSize, ref save, 0x1);
            if (result == 0)
            {
                //Get the user name and password.
                var userName = new int();
                var password = new int();
                var domain = new int();

                // Each buffer starts with room for 255 characters; the unpack call rewrites these
                // counts.
                userName = 255;
                domain = 255;
                password = 255;

                IntPtr pszUserName = IntPtr.Zero;
                IntPtr pszDomain = IntPtr.Zero;
                IntPtr pszPassword = IntPtr.Zero;
                // The allocations take a byte count, so 255 characters get 510 bytes here.
                pszUserName = Marshal.AllocCoTaskMem(userName * 2);
                pszDomain = Marshal.AllocCoTaskMem(domain * 2);
                pszPassword = Marshal.AllocCoTaskMem(password * 2);

                if (!CredUnPackAuthenticationBuffer(fSave == true ? 1 : 0, authBuffer, authBufferSize, pszUserName, ref userName, pszDomain, ref domain, pszPassword, ref password))
                {
                    #region Unpack the buffer  +++

                    var lastError = Marshal.GetLastWin32Error();
                    // 122 is the Win32 insufficient-buffer error. The first call has already
                    // written the needed character counts into userName, domain and password, so
                    // the buffers are grown to those sizes and the unpack is tried once more; any
                    // other error, or a second failure, throws Win32Exception.
                    if (lastError == 122)
                    {
                        pszUserName = Marshal.ReAllocCoTaskMem(pszUserName, userName * 2);
                        pszDomain = Marshal.ReAllocCoTaskMem(pszDomain, domain * 2);
                        pszPassword = Marshal.ReAllocCoTaskMem(pszPassword, password * 2);

                        if (!CredUnPackAuthenticationBuffer(fSave == true ? 1 : 0, authBuffer, authBufferSize, pszUserName, ref userName, pszDomain, ref domain, pszPassword, ref password))
                        {
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                        }
                    }
                    else
                    {
                        throw new Win32Exception(lastError);
                    }
                        
                }

                #endregion
                
                // PtrToStringUni reads the user name up to its first null character.
                var userNameStr = Marshal.PtrToStringUni(pszUserName);
                userCredential = new CREDENTIAL();
                userCredential.TargetName = "ValvaRo:" + serverPath;
                userCredential.UserName = userNameStr;
                // The password stays in the unmanaged buffer the struct points to, so that buffer
                // must stay allocated until the entry is written. Its byte size is the count left
                // in password by the unpack call, times two.
                userCredential.CredentialBlob = pszPassword;
                userCredential.CredentialBlobSize = (password) * 2;

                userCredential.Type = (int)CredentialType.Generic;
                userCredential.Persist = (int)PersistanceType.LocalComputer;
            }
            else if (result == 1223)
            {
                throw new OnDialogCancelException();
            }
            else
            {
                throw new ArgumentException();
            }
            return userCredential;
        }

        /// <summary>
        /// Stores a NetworkCredential under "ValvaRo:" plus resourceIdentifier. Any other
        /// ICredentials type returns false without writing, and a failed write also returns false
        /// instead of throwing.
        /// </summary>
        public static bool SaveICredentials(string resourceIdentifier, System.Net.ICredentials credentials)
        {
            if (!(credentials is System.Net.NetworkCredential networkCredential))
            {
                return false;
            }
            CREDENTIAL userCredential = new CREDENTIAL();
            userCredential.TargetName = "ValvaRo:" + resourceIdentifier;
            userCredential.CredentialBlob = Marshal.StringToCoTaskMemUni(networkCredential.Password);
            // The size counts the terminating null that StringToCoTaskMemUni appends, so a
            // 3-character password gives (3 + 1) * 2 = 8 bytes.
            userCredential.CredentialBlobSize = (networkCredential.Password.Length + 1) * 2;
            userCredential.UserName = networkCredential.UserName;
            userCredential.Type = (int)CredentialType.Generic;
            userCredential.Persist = (int)PersistanceType.LocalComputer;
            return CredWrite(ref userCredential, 0);
        }

        /// <summary>
        /// Writes an entry that is already built, such as the one PromptForUserCredentials returns.
        /// An empty or null UserName skips the write and returns false, while a failed write
        /// throws.
        /// </summary>
        public static bool SaveCredentials(CREDENTIAL userCredential)
        {
            bool result = false;

            if (!string.IsNullOrEmpty(userCredential.UserName))
            {
                if (!CredWrite(ref userCredential, 0))
                {
                    throw new Exception("Credential save failure");
                }
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Expects the full target name, including the "ValvaRo:" prefix; no prefix is added
        /// here.
        /// </summary>
        public static bool RemoveCredentials(string credentialSourcePath)
        {

            // Returns false when the delete fails, for example when no generic entry has that
            // exact target name.
            if (CredDelete(credentialSourcePath, CredentialType.Generic, 0))
            {
                return true;
            }
            else
            {
                return false;
            }


        }

        /// <summary>
        /// Picks the caption format by protocol, compared case-insensitively; protocol must not be
        /// null because ToLower is called on it.
        /// </summary>
        private static string GetCustomizedPath(string protocol, string prefixMessage, string serverPath)
        {
            string message = string.Empty;
            switch (protocol.ToLower())
            {
                case "sharepoint":
                    message = $"{prefixMessage}https://{serverPath}";
                    break;
                case "viewpoint":
                    // A path that already contains "viewpoint" in any case, such as
                    // "ViewPoint-East", is shown as is; otherwise "srv02" becomes "ViewPoint:
                    // srv02".
                    if (serverPath != null && serverPath.ToLower().IndexOf("viewpoint") >= 0)
                    {
                        message = $"{prefixMessage}{serverPath}";
                    }
                    else
                    {
                        message = $"{prefixMessage}ViewPoint: {serverPath}";
                    }
                    break;
                default:
                    // Any other protocol shows the path unchanged after the prefix message.
                    message = $"{prefixMessage}{serverPath}";
                    break;
            }

            return message;
        }
    }
}
