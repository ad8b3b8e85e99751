namespace Common.Registry
{
    /// <summary>
    /// Reads the user's settings from the registry mirror of EmailFiling.cfg. Each setting is a
    /// value named as its configuration key; a locked setting keeps the file's "*" marker in its
    /// name ("*Key"), as its line does in the file.
    /// </summary>
    public class MirroredSettings : RegistryData
    {
        public const string MirrorPath = @"Software\brineLix\ValvaRo\EmailSettingsCfg Mirror";

        private const string LockMarker = "*";

        public MirroredSettings()
            : base(Open(() => Microsoft.Win32.Registry.CurrentUser.OpenSubKey(MirrorPath), MirrorPath))
        {
        }

        /// <summary>
        /// A locked setting is read the same as an unlocked one.
        /// </summary>
        protected override object ReadValue(string name)
        {
            return base.ReadValue(name) ?? base.ReadValue(LockMarker + name);
        }

        /// <summary>
        /// Whether the setting is locked; the default applies when the setting is not mirrored.
        /// </summary>
        public bool IsLocked(string key, bool lockedDefault)
        {
            if (base.ReadValue(LockMarker + key) != null)
                return true;

            return base.ReadValue(key) != null ? false : lockedDefault;
        }
    }
}
