using System;
using Microsoft.Win32;

namespace Pellenex.Wpf.Behaviours
{
    /// <summary>
    /// Event data for applying and saving window state: the registry key where applications read
    /// or write their own window settings. The creator of the key keeps responsibility for it.
    /// </summary>
    public class WindowStateEventArgs : EventArgs
    {
        public WindowStateEventArgs(RegistryKey key)
        {
            this.Key = key;
        }

        public RegistryKey Key { get; private set; }
    }
}
