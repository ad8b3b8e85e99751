using System;
using System.Globalization;
using System.IO;
using System.Security;
using Microsoft.Win32;

namespace Common.Registry
{
    /// <summary>
    /// Typed reads and writes of the values under one registry key. A null key (an absent path)
    /// reads every value as missing. Disposing closes the key.
    /// </summary>
    public class RegistryData : IDisposable
    {
        private RegistryKey key;

        public RegistryData(RegistryKey key)
        {
            this.key = key;
        }

        /// <summary>
        /// True on a 64-bit Windows, where 32-bit registrations live under Wow6432Node.
        /// </summary>
        public static bool SixtyFourBit => Environment.Is64BitOperatingSystem;

        /// <summary>
        /// Opens (creating when missing) the given path under HKEY_CURRENT_USER for writing.
        /// </summary>
        public static RegistryData CreateUserWriter(string path)
        {
            return new RegistryData(Open(() => Microsoft.Win32.Registry.CurrentUser.CreateSubKey(path), path));
        }

        /// <summary>
        /// Opens a key, turning access failures into <see cref="RegistryPathUnavailableException"/>.
        /// </summary>
        protected static RegistryKey Open(Func<RegistryKey> open, string path)
        {
            try
            {
                return open();
            }
            catch (Exception e) when (e is SecurityException || e is UnauthorizedAccessException || e is IOException)
            {
                throw new RegistryPathUnavailableException(path, e);
            }
        }

        /// <summary>
        /// Returns the stored value or null. Value names are matched without regard to case, as
        /// Windows does.
        /// </summary>
        protected virtual object ReadValue(string name)
        {
            if (this.key == null)
                return null;

            var value = this.key.GetValue(name);
            if (value != null)
                return value;

            foreach (var valueName in this.key.GetValueNames())
            {
                if (string.Equals(valueName, name, StringComparison.OrdinalIgnoreCase))
                    return this.key.GetValue(valueName);
            }

            return null;
        }

        public string ReadString(string name)
        {
            var value = this.ReadValue(name);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public string ReadString(string name, string defaultValue)
        {
            return this.ReadString(name) ?? defaultValue;
        }

        public int? ReadInt32(string name)
        {
            var value = this.ReadValue(name);
            return value == null ? default(int?) : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public int ReadInt32(string name, int defaultValue)
        {
            return this.ReadInt32(name) ?? defaultValue;
        }

        /// <summary>
        /// A DWORD comes back as a signed int and is reinterpreted, so values above int.MaxValue survive.
        /// </summary>
        public uint? ReadUInt32(string name)
        {
            var value = this.ReadValue(name);
            if (value == null)
                return null;
            if (value is int dword)
                return unchecked((uint)dword);
            return Convert.ToUInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Settings are stored as "1"/"0" text or as DWORDs; "true"/"false" text is read as well.
        /// </summary>
        public bool ReadBoolean(string name, bool defaultValue)
        {
            var value = this.ReadValue(name);
            if (value == null)
                return defaultValue;
            if (value is string text)
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? number != 0 : bool.Parse(text);
            return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public double ReadDouble(string name, double defaultValue)
        {
            var value = this.ReadValue(name);
            return value == null ? defaultValue : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Intervals are stored as invariant TimeSpan text, e.g. "00:30:00".
        /// </summary>
        public TimeSpan ReadTimeSpan(string name, TimeSpan defaultValue)
        {
            var value = this.ReadString(name);
            return value == null ? defaultValue : TimeSpan.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Times are stored as round-trip ("o") text.
        /// </summary>
        public DateTime? ReadDateTime(string name)
        {
            var value = this.ReadString(name);
            return value == null ? default(DateTime?) : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        public void Write(string name, string value)
        {
            this.key.SetValue(name, value, RegistryValueKind.String);
        }

        public void Write(string name, int value)
        {
            this.key.SetValue(name, value, RegistryValueKind.DWord);
        }

        public void Write(string name, uint value)
        {
            this.key.SetValue(name, unchecked((int)value), RegistryValueKind.DWord);
        }

        public void Write(string name, DateTime value)
        {
            this.Write(name, value.ToString("o", CultureInfo.InvariantCulture));
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && this.key != null)
            {
                // Mono keeps one entry for all open keys of a path, so a close breaks the others in use on other threads: it only flushes there.
                if (Type.GetType("Mono.Runtime") == null)
                    this.key.Close();
                else
                    this.key.Flush();
                this.key = null;
            }
        }
    }
}
