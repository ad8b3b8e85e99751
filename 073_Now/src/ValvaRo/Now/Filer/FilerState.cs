using Microsoft.Win32;
using System;

namespace ValvaRo.Now.Filer
{
    // Publishes the Filer <-> NowAddin socket connection state for NowAddin's health monitor.
    // Uses the per-user HKCU hive (Volatile Environment), which needs no elevation.
    internal static class FilerState
    {
        /// <summary>
        /// The key sits under Volatile Environment, so the value belongs to the current logon
        /// session rather than being kept permanently.
        /// </summary>
        private const string FilerStateKey = @"Volatile Environment\Pellenex\ValvaRo\Filer State";
        private const string NowDisconnectedValue = "NowDisconnected";

        // SetNowDisconnected(true) when the socket is known to be down,
        // SetNowDisconnected(false) when it is known to be up.
        public static void SetNowDisconnected(bool disconnected)
        {
            try
            {
                // CreateSubKey opens the key or creates it, so the first write needs no setup.
                // Failures are only logged, which means a reader can see the previous value.
                using (var key = Registry.CurrentUser.CreateSubKey(FilerStateKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryOptions.Volatile))
                {
                    // DWORD 1 means disconnected and 0 means connected.
                    key?.SetValue(NowDisconnectedValue, disconnected ? 1 : 0, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                Util.LogException("FilerState.SetNowDisconnected", ex);
            }
        }
    }
}
