using System;
using System.Windows;

using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// This class gives information of the currently running modes
    /// </summary>
    public static class ExeMode
    {
        #region Properties

        /// <summary>
        /// property to check whether asministrator mode or not
        /// </summary>
        public static bool IsAdmin { get; set; }

        /// <summary>
        /// Gives the visibility status
        /// </summary>
        public static Visibility IsVisible
        {
            get
            {
                // Admin-only controls use Collapsed rather than Hidden so they take up no layout
                // space.
                return IsAdmin ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// property to check whether user mode or not
        /// </summary>
        public static bool IsUserMode
        {
            get
            {
                return !IsAdmin;
            }
        }

        /// <summary>
        /// property to check whether user mode or not,
        /// </summary>
        public static Visibility UserModeVisibility
        {
            get
            {
                return IsAdmin ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Gives the visibility on the MissingAttachmentCheck
        /// </summary>
        public static Visibility MissingAttachmentCheckVisibility
        {
            get
            {
                // In admin mode the missing-attachment check is always hidden. In user mode it
                // depends on the Outlook version.
                return IsAdmin ? Visibility.Collapsed : GetMissingAttachmentCheckVisibility();
            }
        }

        /// <summary>
        /// Gets the visibility of the release network key option visibility.
        /// </summary>
        public static Visibility ReleaseNetworkKeyOptionVisibility
        {
            get
            {
                // Admins always see the release-key option. Users see it only under the licensing
                // conditions below.
                return IsAdmin ? Visibility.Visible : GetReleaseNetworkKeyOptionVisibility();
            }
        }

        public static Visibility SubscriptionLicenceVisibility
        {
            get
            {
                return Common.Utilities.Features.IsFeatureAllowed("testfeature") ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion

        #region Private Functions

        private static Visibility GetMissingAttachmentCheckVisibility()
        {
            PreferencesLogger.Instance.Log("Trying to determine MissingAttachmentCheck Visibility", string.Empty, Diagnostics.ReportLevelType.Debug);
            Visibility visibility = Visibility.Visible;
            string outlookVer = RegistrySettings.OutlookVersion;
            // With no version recorded, the check stays visible. The value must be a whole number,
            // or Convert.ToInt32 throws; the getter does not catch this.
            if (!string.IsNullOrEmpty(outlookVer))
            {
                // The check shows only for major versions below 15. For example, "14" shows it and
                // "16" hides it.
                visibility = System.Convert.ToInt32(outlookVer) < 15 ? Visibility.Visible : Visibility.Collapsed;
            }
            return visibility;
        }

        private static Visibility GetReleaseNetworkKeyOptionVisibility()
        {
            PreferencesLogger.Instance.Log("Trying to determine ReleaseNetworkKey Visibility", string.Empty, Diagnostics.ReportLevelType.Debug);
            Visibility visibility = Visibility.Collapsed;
            if (!IsAdmin)
            {
                string licensingType = RegistrySettings.LicenseType;
                // The option is visible only for an exact, case-sensitive "network" license,
                // outside a remote session and outside a virtual machine.
                visibility = !string.IsNullOrEmpty(licensingType) && licensingType.Equals("network") && RegistrySettings.RemoteSession == 0 && RegistrySettings.VirtualMachine == 0
                            ? Visibility.Visible
                            : Visibility.Collapsed;
            }
            return visibility;
        }
        #endregion
    }
}
