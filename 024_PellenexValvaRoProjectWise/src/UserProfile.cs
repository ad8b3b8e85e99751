using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using Pellenex.Diagnostics;
using Pellenex.ProjectWise;

namespace Pellenex.ValvaRo.ProjectWise
{
    /// <summary>
    /// User profile for credentials
    /// </summary>
    public class UserProfile
    {
        private const int ErrorSuccess = 0;
        private const int ErrorInsufficientBuffer = 122;
        private const int ErrorCancelled = 1223;

        /// <summary>
        /// The failure counts are keyed by data source and cleared by a successful login, so after
        /// three failed attempts in a row no more prompts are shown for that data source until the
        /// process restarts. The dictionary is static and not synchronised.
        /// </summary>
        private static Dictionary<string, int> loginFailedLog = new Dictionary<string, int>();

        // The max no of attempts allowed by a user until the next app restart
        private static int loginLimit = 3;

        /// <summary>
        /// Windows credential on dialog cancel exception
        /// </summary>
        public class OnDialogCancelException : Exception
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="OnDialogCancelException"/> class.
            /// </summary>
            public OnDialogCancelException()
                : base("Cancelled Windows credentials dialog")
            {
            }
        }

        /// <summary>
        /// Credentials structure
        /// </summary>
        public struct CREDENTIAL
        {
            /// <summary>
            /// Flag indication
            /// </summary>
            public int Flags;

            /// <summary>
            /// Credentials type
            /// </summary>
            public int Type;

            /// <summary>
            /// TargetName indication
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string TargetName;

            /// <summary>
            /// Comment indication
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Comment;

            /// <summary>
            /// LastWritten indicator
            /// </summary>
            public long LastWritten;

            /// <summary>
            /// CredentialBlobSize indicator
            /// </summary>
            public int CredentialBlobSize;

            /// <summary>
            /// CredentialBlob indicator
            /// </summary>
            public IntPtr CredentialBlob;

            /// <summary>
            /// Persist indication
            /// </summary>
            public int Persist;

            /// <summary>
            /// AttributeCount indication
            /// </summary>
            public int AttributeCount;

            /// <summary>
            /// Attributes indication
            /// </summary>
            public IntPtr Attributes;

            /// <summary>
            /// TargetAlias indication
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string TargetAlias;

            /// <summary>
            /// UserName indication
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UserName;
        }

        /// <summary>
        /// Credential UI Info settings
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct CREDUI_INFO
        {
            /// <summary>
            /// cbSize
            /// </summary>
            public int CbSize;

            /// <summary>
            /// hwndParent
            /// </summary>
            public IntPtr HwndParent;

            /// <summary>
            /// pszMessageText
            /// </summary>
            public string MessageText;

            /// <summary>
            /// pszCaption
            /// </summary>
            public string CaptionText;

            /// <summary>
            /// hbmBanner
            /// </summary>
            public IntPtr HbmBanner;
        }

        /// <summary>
        /// Credential Type enumeration
        /// </summary>
        internal enum CredentialType : uint
        {
            /// <summary>
            /// No credential type
            /// </summary>
            None = 0,

            /// <summary>
            /// Credential type
            /// </summary>
            Generic = 1,

            /// <summary>
            /// Credential type
            /// </summary>
            DomainPassword = 2,

            /// <summary>
            /// Credential type
            /// </summary>
            DomainCertificate = 3,

            /// <summary>
            /// Credential type
            /// </summary>
            DomainVisiblePassword = 4
        }

        /// <summary>
        /// Persist types
        /// </summary>
        internal enum PersistanceType : uint
        {
            /// <summary>
            /// Session persistence
            /// </summary>
            Session = 1,

            /// <summary>
            /// Local machine persistence
            /// </summary>
            LocalComputer = 2,

            /// <summary>
            /// Enterprise persistence
            /// </summary>
            Enterprise = 3
        }

        /// <summary>
        /// Write user credentials
        /// </summary>
        /// <param name="userCredential">User credentials</param>
        /// <param name="flags">User flags</param>
        /// <returns>DLL interop</returns>
        [DllImport("Advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredWrite([In] ref CREDENTIAL userCredential, [In] uint flags);

        /// <summary>
        /// CredReadW - advapi32.dll
        /// </summary>
        /// <param name="target">Reference a stored credential by name</param>
        /// <param name="type">Credential type requested</param>
        /// <param name="reservedFlag">This parameter is reserved and must be zero.</param>
        /// <param name="credentialPtr">Receives a pointer to a newly allocated CREDENTIAL structure that contains the
        /// attributes of the credential. When you have finished using it, free the allocated memory
        /// by calling the CredFree function.</param>
        /// <returns>Returns TRUE if successful. Otherwise, it returns FALSE. Call GetLastError
        /// to determine the cause of the failure.</returns>
        [DllImport("Advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredRead(string target, CredentialType type, int reservedFlag, out IntPtr credentialPtr);

        /// <summary>
        /// To enumerate all the existing credentials for the logged in user
        /// </summary>
        /// <param name="filter">The filter string to use for the credential search.</param>
        /// <param name="flag">This parameter is reserved and must be zero.</param>
        /// <param name="count">Indicates the number of credentials returned in the Credential array.</param>
        /// <param name="credentials">Pointer to an array of CREDENTIAL structure pointers</param>
        /// <returns>CredEnumerateW interop</returns>
        [DllImport("advapi32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredEnumerate(string filter, int flag, out int count, out IntPtr credentials);

        /// <summary>
        /// Prompts user for windows credentials
        /// </summary>
        /// <param name="credinfo">Credentials</param>
        /// <param name="authError">Authentication error</param>
        /// <param name="authPackage">Auth package</param>
        /// <param name="authBuffer">Auth buffer</param>
        /// <param name="authBufferSize">Auth buffer size</param>
        /// <param name="outAuthBuffer">Out auth buffer</param>
        /// <param name="outAuthBufferSize">Out auth buffer</param>
        /// <param name="save">Save credentials</param>
        /// <param name="flags">Credential flags</param>
        /// <returns>CredUIPromptForWindowsCredentialsW interop</returns>
        [DllImport("credui.dll", CharSet = CharSet.Unicode)]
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
        /// Override to unpack Auth buffer
        /// </summary>
        /// <param name="flags">Security flags</param>
        /// <param name="ptrAuthBuffer">Pointer to auth buffer</param>
        /// <param name="intAuthBuffer">Auth buffer</param>
        /// <param name="userName">Username credential</param>
        /// <param name="maxUserName">Max length username</param>
        /// <param name="domainName">Domain name</param>
        /// <param name="maxDomainame">Max domain name</param>
        /// <param name="password">User password</param>
        /// <param name="maxPassword">Max password</param>
        /// <returns>CredUnPackAuthenticationBufferW interop</returns>
        [DllImport("credui.dll", CharSet = CharSet.Unicode, SetLastError = true)]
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

        /// <summary>
        /// Authenticate user.
        /// </summary>
        /// <param name="documentPath">Project wise path</param>
        /// <returns>returns true or false</returns>
        public static bool AuthenticateProjectWise(string documentPath)
        {
            var success = false;

            var projectWiseLocationDataSource = GetProjectDataSource(documentPath);

            // Attempt to login by storing cache of the failed attempts
            do
            {
                if (!loginFailedLog.Keys.Contains(projectWiseLocationDataSource) ||
                    loginFailedLog[projectWiseLocationDataSource] < loginLimit)
                {
                    ProjectWiseLogger.Instance.Log("Try to authenticate projectWise location", string.Format("{0}", projectWiseLocationDataSource), ReportLevelType.InformationMessage);

                    try
                    {
                        success = Authenticate(documentPath);
                    }
                    finally
                    {
                        if (!success)
                        {
                            ProjectWiseLogger.Instance.Log("Login failed", projectWiseLocationDataSource, ReportLevelType.InformationMessageWithStackStrace);
                            if (loginFailedLog.Keys.Contains(projectWiseLocationDataSource))
                            {
                                loginFailedLog[projectWiseLocationDataSource] = loginFailedLog[projectWiseLocationDataSource] + 1;
                            }
                            else
                            {
                                loginFailedLog.Add(projectWiseLocationDataSource, 1);
                            }
                        }
                        else
                        {
                            ProjectWiseLogger.Instance.Log("Login successful", string.Empty, ReportLevelType.InformationMessage);
                            loginFailedLog.Remove(projectWiseLocationDataSource);
                        }
                    }
                }
                else
                {
                    var errorMessage = "Login attempts excceded. Login will be attempted again after restarting dashboard or outlook";
                    ProjectWiseLogger.Instance.Log(errorMessage, projectWiseLocationDataSource, ReportLevelType.ApplicationError);
                    // Throws rather than returning false, so the caller's "could not login"
                    // message is not reached once the limit is hit.
                    throw new Exception(errorMessage);
                }
            }
            while (!success && loginFailedLog[projectWiseLocationDataSource] < loginLimit);

            return success;
        }

        /// <summary>
        /// Authenticate the user
        /// </summary>
        /// <param name="documentPath">Project wise path</param>
        /// <returns>Login success</returns>
        public static bool Authenticate(string documentPath)
        {
            var authenticated = false;
            var credentialReadSuccess = false;
            CREDENTIAL credential = default(CREDENTIAL);

            var projectWiseLocationDataSource = GetProjectDataSource(documentPath);

            try
            {
                // Only the last credential enumerated under the prefixed filter is used. If
                // nothing matches, the default struct has no user name and the user is prompted
                // instead.
                credential = GetExistingUserCredentialsByFilter(projectWiseLocationDataSource);
                if (!string.IsNullOrEmpty(credential.UserName))
                {
                    // We have credentials, lets login
                    authenticated = ProjectWiseLogin(credential, documentPath);
                    credentialReadSuccess = true;
                }
                else
                {
                    // No credentials dude! Lets prompt one for ourselves.
                    credentialReadSuccess = true;
                }
            }
            catch (Exception ex)
            {
                ProjectWiseLogger.Instance.Log("Exception occured during ProjectWise login", ex, ReportLevelType.InformationMessageWithStackStrace);
            }

            // Uses a non-short-circuit AND. The prompt is reached when no stored credential
            // was found or a stored credential failed, not when the read threw.
            if (!authenticated & credentialReadSuccess)
            {
                try
                {
                    CREDENTIAL cred = PromptForUserCredentials(projectWiseLocationDataSource);
                    authenticated = ProjectWiseLogin(cred, documentPath);

                    // If the login is successful, save the credential to the windows manager
                    if (authenticated && !CredWrite(ref cred, 0 /*CRED_FLAGS.NONE is not defined. Hence passing as integer*/))
                    {
                        ProjectWiseLogger.Instance.Log("Credential save is unsuccessful. User may be prompted again", "Persist user credentials", ReportLevelType.InformationMessageWithStackStrace);
                    }
                }
                catch (OnDialogCancelException exception)
                {
                    ProjectWiseLogger.Instance.Log("User cancelled dialog", exception, ReportLevelType.ApplicationError);
                    // Cancelling is rethrown so the retry loop stops without reopening the dialog.
                    // Other errors only make this attempt return false.
                    throw;
                }
                catch (Exception ex)
                {
                    ProjectWiseLogger.Instance.Log("Exception occured during ProjectWise login", ex, ReportLevelType.ApplicationError);
                }
            }

            return authenticated;
        }

        /// <summary>
        /// Build the datasource given the projectwise location
        /// </summary>
        /// <param name="projectWiseLocation">The project wise location.</param>
        /// <returns>The projectwise data source.</returns>
        private static string GetProjectDataSource(string projectWiseLocation)
        {
            var projectWiseLocationDataSource = string.Empty;

            var normalisedProjectWiseLocation = projectWiseLocation;

            // Extract the datasource
            // Remove prefix
            // Get the input before the next separator - either \\ or / - which is datasource
            var datasource = normalisedProjectWiseLocation.Substring(5).Split(new[] { "\\", "/" }, StringSplitOptions.RemoveEmptyEntries);
            return datasource[0];
        }

        /// <summary>
        /// Login to projectwise
        /// </summary>
        /// <param name="credential">User credentials</param>
        /// <param name="documentPath">Project wise path</param>
        /// <returns>Returns if login is successful or not</returns>
        private static bool ProjectWiseLogin(CREDENTIAL credential, string documentPath)
        {
            var user = credential.UserName;
            return PwDotNet.LoginToProjectWise(
                documentPath,
                user,
                SecureStringToString(PtrToSecureString(credential.CredentialBlob)));
        }

        /// <summary>
        /// Convert secure string into string
        /// </summary>
        /// <param name="value">The secure string</param>
        /// <returns>The converted string</returns>
        private static string SecureStringToString(SecureString value)
        {
            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                // The unmanaged copy is zeroed and freed even when the conversion throws.
                // ZeroFreeGlobalAllocUnicode accepts IntPtr.Zero.
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }

        /// <summary>
        /// Gets the existing user credentials based on the filter
        /// </summary>
        /// <param name="filter">The filter to identify the projectwise credentials</param>
        /// <returns>The windows credentials object</returns>
        private static CREDENTIAL GetExistingUserCredentialsByFilter(string filter)
        {
            var credentialCount = 0;
            var credential = default(CREDENTIAL);

            var credentialsPtr = IntPtr.Zero;

            // Prefix the credential key
            filter = "ValvaRo ProjectWise:" + filter;

            var retVal = CredEnumerate(filter, 0, out credentialCount, out credentialsPtr);
            if (retVal)
            {
                // Copy returned unmanaged structures to an array of pointers
                // then to our managed structures to marshal and assign
                IntPtr[] ptrArray = new IntPtr[credentialCount];
                for (int i = 0; i < credentialCount; i++)
                {
                    // The native result is an array of pointers, so entry i is read at i times the
                    // pointer size. That is 8 bytes per entry in a 64-bit process.
                    ptrArray[i] = Marshal.ReadIntPtr(credentialsPtr, i * Marshal.SizeOf(typeof(IntPtr)));
                }

                foreach (IntPtr ptr in ptrArray)
                {
                    try
                    {
                        credential = (CREDENTIAL)Marshal.PtrToStructure(ptr, typeof(CREDENTIAL));
                    }
                    catch (Exception exception)
                    {
                        ProjectWiseLogger.Instance.Log("Error while fetching user credentials ", exception, ReportLevelType.ApplicationError);
                        throw;
                    }
                }
            }

            return credential;
        }

        /// <summary>
        /// Convert pointer to secure string
        /// </summary>
        /// <param name="p">Pointer to the secure string</param>
        /// <returns>Converted secure string</returns>
        private static SecureString PtrToSecureString(IntPtr p)
        {
            SecureString secureString = new SecureString();
            int i = 0;

            while (true)
            {
                // Reads 2-byte units until it finds a null character, and throws on an IntPtr.Zero
                // pointer.
                char c = (char)Marshal.ReadInt16(p, i++ * 2);
                if (c == 0)
                {
                    break;
                }

                secureString.AppendChar(c);
            }

            secureString.MakeReadOnly();
            return secureString;
        }

        /// <summary>
        /// Prompts the user for credentials
        /// </summary>
        /// <param name="serverPath">The server path prompt user for credentials</param>
        /// <returns>Returns CREDENTIAL</returns>
        private static CREDENTIAL PromptForUserCredentials(string serverPath)
        {
            CREDENTIAL credential;

            // CALLED TO PRE-PROMPT USER FOR CREDENTIALS
            // Setup variables
            bool save = true;
            CREDUI_INFO credui = default(CREDUI_INFO);
            credui.CaptionText = "Please enter the credentials for ";
            credui.MessageText = serverPath;
            credui.CbSize = Marshal.SizeOf(credui);
            int authPackage = 0;
            IntPtr outCredBuffer = IntPtr.Zero;
            int outCredSize;
            bool saveFromDialog = false;
            // The value 0x1 is passed as the flags argument. The save flag from the dialog is
            // ignored, and credentials are saved only after a successful login.
            int result = CredUIPromptForWindowsCredentials(ref credui, 0, ref authPackage, IntPtr.Zero, 0, out outCredBuffer, out outCredSize, ref saveFromDialog, 0x1);

            if (result == ErrorSuccess)
            {
                // The sizes are passed in characters, and the buffers below are allocated with
                // two bytes per character. The unpack call returns the counts it needs.
                var maximumUserName = 255;
                var maximumPassword = 255;
                var maximumDomainName = 255;

                var username = IntPtr.Zero;
                var password = IntPtr.Zero;
                var domainName = IntPtr.Zero;

                username = Marshal.AllocCoTaskMem(maximumUserName * 2);
                password = Marshal.AllocCoTaskMem(maximumPassword * 2);
                domainName = Marshal.AllocCoTaskMem(maximumDomainName * 2);

                // The first argument comes from save, which is always true here, so it is 1.
                bool bRet = CredUnPackAuthenticationBuffer(save ? 1 : 0, outCredBuffer, outCredSize, username, ref maximumUserName, domainName, ref maximumDomainName, password, ref maximumPassword);
                if (!bRet)
                {
                    int lastError = Marshal.GetLastWin32Error();

                    // On an insufficient-buffer error, the buffers are resized using the counts
                    // the first call returned, and the unpack is tried once more.
                    if (lastError == ErrorInsufficientBuffer)
                    {
                        username = Marshal.ReAllocCoTaskMem(username, maximumUserName * 2);
                        password = Marshal.ReAllocCoTaskMem(password, maximumPassword * 2);
                        domainName = Marshal.ReAllocCoTaskMem(domainName, maximumDomainName * 2);

                        bRet = CredUnPackAuthenticationBuffer(save ? 1 : 0, outCredBuffer, outCredSize, username, ref maximumUserName, domainName, ref maximumDomainName, password, ref maximumPassword);
                        if (!bRet)
                        {
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                        }
                    }
                    else
                    {
                        throw new Win32Exception(lastError);
                    }
                }

                // Get our strings from pointers
                var user = Marshal.PtrToStringUni(username);
                credential = default(CREDENTIAL);
                credential.TargetName = "ValvaRo ProjectWise:" + serverPath;
                credential.UserName = user;
                credential.CredentialBlob = password;
                // Two bytes per UTF-16 character. For example, an unpack that reports 9 gives 18
                // bytes. The count reported by the unpack call is used as it stands.
                credential.CredentialBlobSize = maximumPassword * 2; /*size is in bytes not chars*/
                credential.Type = (int)CredentialType.Generic;
                // LocalComputer persistence keeps the credential for this user on this machine
                // across logons.
                credential.Persist = (int)PersistanceType.LocalComputer;
            }
            else
            {
                if (result == ErrorCancelled)
                {
                    throw new OnDialogCancelException();
                }
                else
                {
                    // Any result other than success or cancel becomes a plain ArgumentException
                    // with no message.
                    throw new ArgumentException();
                }
            }

            return credential;
        }
    }
}
