namespace ValvaRo.SharePoint.REST
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Authentication;

    using ValvaRo.Authentication;

    using Microsoft.SharePoint.Client;

    using Pellenex.Diagnostics;
    using Pellenex.ValvaRo.SharePoint.Base;

    /// <summary>
    /// The user profile. This can contain credentials of one user only.
    /// </summary>
    public class UserProfile
    {
        #region All static scope methods

        /// <summary>
        /// Authenticates against the specified SharePoint folder.
        /// </summary>
        /// <param name="sharepointFolderPath">
        /// The SharePoint folder path.
        /// </param>
        /// <param name="sharePointAuthToken">
        /// The authentication Token for Sharepoint accessing.
        /// </param>
        /// <returns>
        /// True if authentication is successful otherwise false.
        /// </returns>
        public static bool Authenticate(string sharepointFolderPath, out string sharePointAuthToken)
        {
            // The Uri constructor throws on a relative or malformed path before any token lookup,
            // so callers must pass an absolute URL.
            Uri sharepointUri = new Uri(sharepointFolderPath);
            // The cache is keyed by host name plus the "sharepoint" tag, so every folder on the
            // same host shares one token.
            var authInfo = Authentication.AuthenticationInfoProvider.Instance.GetAuthenticationInfo(sharepointUri.Host, "sharepoint");
            sharePointAuthToken = authInfo.AuthenticationTokenAsString;
            // The token is handed out even when the status is not READY, so callers must check the
            // return value before using it.
            return authInfo.Status == AuthenticationInfoStatus.READY;
        }

        /// <summary>
        /// The authenticate.
        /// </summary>
        /// <param name="sharepointFolderPath">
        /// The sharepoint folder path.
        /// </param>
        /// <param name="serverPath">
        /// The server path.
        /// </param>
        /// <param name="sharepointCredentials">
        /// The sharepoint credentials.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        /// <exception cref="OnDialogCancelException">If user cancels the credential dialog.
        /// </exception>
        public static bool Authenticate(string sharepointFolderPath, string serverPath, out SharePointOnlineCredentials sharepointCredentials)
        {
            Uri sharepointUri = new Uri(sharepointFolderPath);
            sharepointCredentials = null;
            var sharePointAuthenticated = false;
            var credentialProvided = false;
            CREDENTIAL credential = new CREDENTIAL();

            try
            {
                // The lookup is keyed on the host only, so any folder on the same host reuses the
                // same stored Windows credential.
                credential = GetExistingUserCredentialsByFilter(sharepointUri.Host);
                // A null or empty user name means nothing is stored for this host, which is the
                // signal to show the sign-in dialog below.
                if (!string.IsNullOrEmpty(credential.UserName))
                {
                    SharePointLogin(sharepointFolderPath, credential, out sharepointCredentials);
                    sharePointAuthenticated = true;
                }
                else
                {
                    credentialProvided = true;
                }
            }
            catch (EmptyCookieException ex)
            {
                SharePointLogger.Instance.Log("Cookie not fetched", ex, ReportLevelType.WARNING);
                credentialProvided = false;
            }
            catch (IdcrlException ex)
            {
                SharePointLogger.Instance.Log("Exception occured during Sharepoint login", ex, ReportLevelType.WARNING);
                credentialProvided = true;
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log("Exception occured during Sharepoint login", ex, ReportLevelType.WARNING);
                throw;
            }

            // The dialog appears only when nothing was stored or the stored credential was
            // rejected. It never appears after a successful stored login, or after an empty cookie
            // from stored credentials.
            if (sharePointAuthenticated == false && credentialProvided == true)
            {
                try
                {
                    CREDENTIAL newCredential = PromptForUserCredentials(serverPath);
                    SharePointLogin(sharepointFolderPath, newCredential, out sharepointCredentials);
                    sharePointAuthenticated = true;

                    // persist provided credentials after successful authentication
                    if (sharePointAuthenticated && !CredWrite(ref newCredential, 0))
                    {
                        SharePointLogger.Instance.Log(
                            "Credential save is unsuccessful. User may be prompted again", 
                            "Persist user credentials",
                            ReportLevelType.WARNING);
                    }
                }
                catch (EmptyCookieException ex)
                {
                    SharePointLogger.Instance.Log($"Authentication failed for user. Will be prompted for credentials{sharepointFolderPath}", $"User name:{credential.UserName}", ReportLevelType.WARNING);
                    SharePointLogger.Instance.Log("Exception details", ex, ReportLevelType.WARNING);
                }
                catch (IdcrlException ex)
                {
                    SharePointLogger.Instance.Log($"Authentication failed for user. Will be prompted for credentials{sharepointFolderPath}", $"User name:{credential.UserName}", ReportLevelType.WARNING);
                    SharePointLogger.Instance.Log("Exception details", ex, ReportLevelType.WARNING);
                }
                catch (OnDialogCancelException ex)
                {
                    SharePointLogger.Instance.Log("Save credentials failed", "User cancelled dialog", ReportLevelType.WARNING);
                    SharePointLogger.Instance.Log("Exception details", ex, ReportLevelType.WARNING);
                    throw;
                }
                catch (Exception ex)
                {
                    SharePointLogger.Instance.Log("Exception occured during Sharepoint login", ex, ReportLevelType.ERROR);
                    throw;
                }
            }

            return sharePointAuthenticated;
        }

        /// <summary>
        /// The reset authentication.
        /// </summary>
        /// <param name="sharePointFolderPath">
        /// The share point folder path.
        /// </param>
        public static void ResetAuthentication(string sharePointFolderPath)
        {
            Uri sharepointUri = new Uri(sharePointFolderPath);
            // The host and tag must match those used in Authenticate so the same cache entry is
            // cleared.
            AuthenticationInfoProvider.Instance.ForceResetAuthenticationInfo(sharepointUri.Host, "sharepoint");
        }

        /// <summary>
        /// Login to sharepoint
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="credential">
        /// The credential.
        /// </param>
        /// <param name="sharepointCredentials">
        /// The sharepoint credentials.
        /// </param>
        /// <exception cref="EmptyCookieException">Exception thrown if cookie is empty</exception>
        private static void SharePointLogin(string path, CREDENTIAL credential, out SharePointOnlineCredentials sharepointCredentials)
        {
            sharepointCredentials = null;
            var userName = credential.UserName;
            var passWord = PtrToSecureString(credential.CredentialBlob);
            // PtrToSecureString always returns an instance, so only an empty user name skips the
            // login. In that case the out value stays null and no exception is raised.
            if (!string.IsNullOrEmpty(userName) && passWord != null)
            {
                sharepointCredentials = new SharePointOnlineCredentials(userName, passWord);
                // An empty cookie is treated as a failed sign-in, so callers never receive
                // credentials that produced no cookie.
                if (string.IsNullOrEmpty(sharepointCredentials.GetAuthenticationCookie(new Uri(path), true)))
                {
                    throw new EmptyCookieException($"Cookie is returned as empty for path {path}");
                }
            }
        }

        /// <summary>
        /// The get existing user credentials by filter.
        /// </summary>
        /// <param name="filter">
        /// The filter.
        /// </param>
        /// <returns>
        /// The <see cref="CREDENTIAL"/>.
        /// </returns>
        public static CREDENTIAL GetExistingUserCredentialsByFilter(string filter)
        {
            int availableCount = 0;
            IntPtr credentialPtr = IntPtr.Zero;
            CREDENTIAL credential = new CREDENTIAL();

            // This prefix must match the TargetName built in PromptForUserCredentials; otherwise
            // saved credentials are never found again.
            filter = "ValvaRo:" + filter;
            if (CredEnumerate(filter, 0, out availableCount, out credentialPtr))
            {
                IntPtr[] availableCredentials = new IntPtr[availableCount];

                for (int i = 0; i < availableCount; i++)
                {
                    // CredEnumerate returns an array of pointers, so entry i sits at i times the
                    // pointer size. On a 64-bit process entry 2 is at offset 16; on a 32-bit
                    // process it is at offset 8.
                    availableCredentials[i] = Marshal.ReadIntPtr(credentialPtr, i * Marshal.SizeOf(typeof(IntPtr)));
                }
                // Each pass overwrites the previous result, so the last entry in enumeration order
                // is returned. With no match, a default struct with a null UserName comes back.
                foreach (var nCredPointer in availableCredentials)
                {
                    try
                    {
                        credential = (CREDENTIAL)Marshal.PtrToStructure(nCredPointer, typeof(CREDENTIAL));
                    }
                    catch (Exception ex)
                    {
                        SharePointLogger.Instance.Log("Error while fetching user credentials " + ex.Message + ex.StackTrace, ex, ReportLevelType.INFO);
                        throw ex;
                    }
                }
            }

            return credential;
        }

        /// <summary>
        /// The ptr to secure string.
        /// </summary>
        /// <param name="p">
        /// The p.
        /// </param>
        /// <returns>
        /// The <see cref="SecureString"/>.
        /// </returns>
        private static SecureString PtrToSecureString(IntPtr p)
        {
            var secureString = new SecureString();
            int oChar = 0;
            while (true)
            {
                // The blob is read as UTF-16 two bytes at a time until a null character. For "ab"
                // it reads offsets 0 and 2, then stops at offset 4. The blob must therefore end in
                // a null character.
                char c = (char)Marshal.ReadInt16(p, oChar++ * 2);
                if (c == '\0')
                {
                    break;
                }

                secureString.AppendChar(c);
            }

            // The string is sealed so later code cannot append to the password.
            secureString.MakeReadOnly();

            return secureString;
        }

        /// <summary>
        /// The prompt for user credentials.
        /// </summary>
        /// <param name="serverPath">
        /// The server path.
        /// </param>
        /// <returns>
        /// The <see cref="CREDENTIAL"/>.
        /// </returns>
        private static CREDENTIAL PromptForUserCredentials(string serverPath)
        {
            CREDENTIAL credential;
            // The value 1 is passed as the flags argument of CredUnPackAuthenticationBuffer on
            // both calls.
            bool getAuthFlag = true;  // for GetAuthenticationBuffer buffer.

            // Setup the flags and variables
            var cred = new CREDUI_INFO();
            // The caption is followed by nothing else; the server path is shown separately as the
            // message text.
            cred.CaptionText = "Please enter the credentials for ";
            cred.MessageText = serverPath;
            // CredUI checks this size field, so it must be set after the struct is filled and must
            // equal the marshalled size.
            cred.CbSize = Marshal.SizeOf(cred);
            int authPackage = 0;
            IntPtr outBuffer = IntPtr.Zero;
            int outBufferSize = 0;
            int inBufferSize = 0;
            bool save = false;

            // Prompt the user (CREDUIWIN_GENERIC)
            var ret = CredUIPromptForWindowsCredentials(
                        ref cred,
                        0,
                        ref authPackage,
                        IntPtr.Zero,
                        inBufferSize,
                        out outBuffer,
                        out outBufferSize,
                        ref save,
                        1);

            // CredUI returns ERROR_CANCELLED (1223) if the user pressed
            // the cancel button or the close button on the dialog
            if (ret == 0)
            {
                // These counts are in/out. After unpacking they hold the lengths CredUI reported
                // for each field.
                int maxUserName = 255;
                int maxDomain = 255;
                int maxPassword = 255;
                IntPtr username = IntPtr.Zero;
                IntPtr domain = IntPtr.Zero;
                IntPtr password = IntPtr.Zero;
                username = Marshal.AllocCoTaskMem(maxUserName * 2);
                domain = Marshal.AllocCoTaskMem(maxDomain * 2);
                password = Marshal.AllocCoTaskMem(maxPassword * 2);

                if (!CredUnPackAuthenticationBuffer(
                        getAuthFlag ? 1 : 0,
                        outBuffer,
                        outBufferSize,
                        username,
                        ref maxUserName,
                        domain,
                        ref maxDomain,
                        password,
                        ref maxPassword))
                {
                    // The last error is read right away, because later interop calls could
                    // overwrite it.
                    int lastError = Marshal.GetLastWin32Error();

                    // ERROR_INSUFFICIENT_BUFFER
                    if (lastError == 122)
                    {
                        // The retry happens once only, using the sizes reported by the first call.
                        // Any second failure becomes a Win32Exception.
                        username = Marshal.ReAllocCoTaskMem(username, maxUserName * 2);
                        domain = Marshal.ReAllocCoTaskMem(domain, maxDomain * 2);
                        password = Marshal.ReAllocCoTaskMem(password, maxPassword * 2);
                        if (!CredUnPackAuthenticationBuffer(getAuthFlag ? 1 : 0, outBuffer, outBufferSize, username, ref maxUserName, domain, ref maxDomain, password, ref maxPassword))
                        {
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                        }
                    }
                    else
                    {
                        throw new Win32Exception(lastError);
                    }
                }

                // Only the user name is turned into a managed string. The password stays in
                // unmanaged memory and is referenced by CredentialBlob.
                var userName = Marshal.PtrToStringUni(username);

                credential = new CREDENTIAL();
                // The target name is built from the host of serverPath.
                // GetExistingUserCredentialsByFilter searches by the host of the folder path, so
                // both must name the same host for the saved entry to be reused.
                Uri sharepointUri = new Uri(serverPath);
                credential.TargetName = "ValvaRo:" + sharepointUri.Host;
                credential.UserName = userName;
                credential.CredentialBlob = password;
                // The blob size is in bytes while the unpacked length is in UTF-16 characters. For
                // example, 9 characters give 18 bytes.
                credential.CredentialBlobSize = maxPassword * 2;
                credential.Type = (int)CredentialType.Generic;
                // Local-computer persistence keeps the entry across logons on this machine for the
                // current Windows user.
                credential.Persist = (int)PersistanceType.LocalComputer;
            }
            else
            {
                // Only code 1223 is reported as a cancel. Any other nonzero result from the dialog
                // surfaces as an ArgumentException.
                if (ret == 1223)
                {
                    throw new OnDialogCancelException();
                }

                throw new ArgumentException();
            }

            return credential;
        }

        /// <summary>
        /// Writes a CREDENTIAL structure to the credential set in the Credential Manager.
        /// </summary>
        /// <param name="userCredential">
        /// The user credential.
        /// </param>
        /// <param name="flags">
        /// The flags require to persist the credentials
        /// </param>
        /// <returns>
        /// true if successful, else false.
        /// </returns>
        [DllImport("Advapi32.dll", EntryPoint = "CredWriteW", CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredWrite([In] ref CREDENTIAL userCredential, [In] uint flags);

        /// <summary>
        /// Reads a credential set from the credential set.
        /// </summary>
        /// <param name="target">
        /// The target.
        /// </param>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <param name="reservedFlag">
        /// The reserved flag.
        /// </param>
        /// <param name="credentialPtr">
        /// The credential pointer.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        [DllImport("Advapi32.dll", EntryPoint = "CredReadW", CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredRead(string target, CredentialType type, int reservedFlag, out IntPtr credentialPtr);

        /// <summary>
        /// Enumerates the credentials in the Credential Manager for the
        /// current logon session.
        /// </summary>
        /// <param name="filter">
        /// The filter.
        /// </param>
        /// <param name="flag">
        /// The flag.
        /// </param>
        /// <param name="count">
        /// The count.
        /// </param>
        /// <param name="credentials">
        /// The credentials.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        [DllImport("advapi32", EntryPoint = "CredEnumerate", CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredEnumerate(string filter, int flag, out int count, out IntPtr credentials);

        /// <summary>
        /// The cred ui prompt for windows credentials.
        /// </summary>
        /// <param name="credinfo">
        /// The credinfo.
        /// </param>
        /// <param name="authError">
        /// The auth error.
        /// </param>
        /// <param name="authPackage">
        /// The auth package.
        /// </param>
        /// <param name="authBuffer">
        /// The auth buffer.
        /// </param>
        /// <param name="authBufferSize">
        /// The auth buffer size.
        /// </param>
        /// <param name="outAuthBuffer">
        /// The out auth buffer.
        /// </param>
        /// <param name="outAuthBufferSize">
        /// The out auth buffer size.
        /// </param>
        /// <param name="save">
        /// The save.
        /// </param>
        /// <param name="flags">
        /// The flags.
        /// </param>
        /// <returns>
        /// The System.Int32.
        /// </returns>
        [DllImport("credui.dll", EntryPoint = "CredUIPromptForWindowsCredentials", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode)]
        private static extern int CredUIPromptForWindowsCredentials(
            ref CREDUI_INFO credinfo,
            int authError,
            ref int authPackage,
            IntPtr authBuffer,
            int authBufferSize,
            out IntPtr outAuthBuffer,
            out int outAuthBufferSize,
            ref bool save,
            int flags);

        /// <summary>
        ///  The cred unpackage authentication buffer.
        /// </summary>
        /// <param name="flags">
        /// The flags.
        /// </param>
        /// <param name="ptrAuthBuffer">
        /// The ptr auth buffer.
        /// </param>
        /// <param name="intAuthBuffer">
        /// The int auth buffer.
        /// </param>
        /// <param name="userName">
        /// The user name.
        /// </param>
        /// <param name="maxUserName">
        /// The max user name.
        /// </param>
        /// <param name="domainName">
        /// The domain name.
        /// </param>
        /// <param name="maxDomainame">
        /// The max domainame.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <param name="maxPassword">
        /// The max password.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        [DllImport("credui.dll", EntryPoint = "CredUnPackAuthenticationBuffer", CallingConvention = CallingConvention.Winapi, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredUnPackAuthenticationBuffer(
            int flags,
            IntPtr ptrAuthBuffer,
            int intAuthBuffer,
            IntPtr userName,
            ref int maxUserName,
            IntPtr domainName,
            ref int maxDomainame,
            IntPtr password,
            ref int maxPassword);

        #endregion

        #region Internal Structures

        /// <summary>
        /// The credential.
        /// </summary>
        public struct CREDENTIAL
        {
            /// <summary>
            /// The flags.
            /// </summary>
            public int Flags;

            /// <summary>
            /// The type.
            /// </summary>
            public int Type;

            /// <summary>
            /// The target name.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string TargetName;

            /// <summary>
            /// The comment.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Comment;

            /// <summary>
            /// The last written.
            /// </summary>
            public long LastWritten;

            /// <summary>
            /// The credential blob size.
            /// </summary>
            public int CredentialBlobSize;

            /// <summary>
            /// The credential blob.
            /// </summary>
            public IntPtr CredentialBlob;

            /// <summary>
            /// The persist.
            /// </summary>
            public int Persist;

            /// <summary>
            /// The attribute count.
            /// </summary>
            public int AttributeCount;

            /// <summary>
            /// The attributes.
            /// </summary>
            public IntPtr Attributes;

            /// <summary>
            /// The target alias.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string TargetAlias;

            /// <summary>
            /// The user name.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UserName;
        }
        #endregion

        /// <summary>
        /// The cre dui_ info.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct CREDUI_INFO
        {
            /// <summary>
            /// The cb size.
            /// </summary>
            public int CbSize;

            /// <summary>
            /// The hwnd parent.
            /// </summary>
            public IntPtr HwndParent;

            /// <summary>
            /// The message text.
            /// </summary>
            public string MessageText;

            /// <summary>
            /// The caption text.
            /// </summary>
            public string CaptionText;

            /// <summary>
            /// The hbm banner.
            /// </summary>
            public IntPtr HbmBanner;
        }

        /// <summary>
        /// These values mirror the Win32 CRED_TYPE constants and are cast straight into
        /// CREDENTIAL.Type, so they must not be renumbered.
        /// </summary>
        internal enum CredentialType : uint
        {
            None = 0,
            Generic = 1,
            DomainPassword = 2,
            DomainCertificate = 3,
            DomainVisiblePassword = 4,
        }

        /// <summary>
        /// These values mirror the Win32 CRED_PERSIST constants and are cast straight into
        /// CREDENTIAL.Persist, so they must not be renumbered.
        /// </summary>
        internal enum PersistanceType : uint
        {
            Session = 1,
            LocalComputer = 2,
            Enterprise = 3,
        }
    }
}
