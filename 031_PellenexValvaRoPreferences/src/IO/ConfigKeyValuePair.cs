/*
 * A single configuration entry that raises property-change notifications for binding. In admin
 * mode, changing Value after its first assignment marks the entry as needing an update. IsEnabled
 * lets user mode edit only unlocked entries, while admin mode may edit every entry.
 */
namespace Pellenex.ValvaRo.Preferences.IO
{
    using Pellenex.ValvaRo.Preferences.Model;

    public class ConfigKeyValuePair : NotifyChange
    {
        private string value;
        private string key;
        private bool isUpdateNeeded;
        private bool isLocked;
        /// <summary>
        /// Records whether Value has been set once, so the initial load does not count as an edit.
        /// </summary>
        private bool isAlreadySet = false;

        public ConfigKeyValuePair(string key, string value, bool isUpdateNeeded)
            : this(key, value, isUpdateNeeded, false)
        {
        }

        /// <summary>
        /// Value is set before IsUpdateNeeded. In admin mode a non-null value here uses up the
        /// first-assignment pass, so the next change counts as an edit. With a null value nothing
        /// is recorded, and the first later change is not counted.
        /// </summary>
        public ConfigKeyValuePair(string key, string value, bool isUpdateNeeded, bool isLocked)
        {
            this.Key = key;
            this.Value = value;
            this.IsUpdateNeeded = isUpdateNeeded;
            this.IsLocked = isLocked;
        }

        public string Key
        {
            get
            {
                return this.key;
            }

            set
            {
                this.key = value;
                this.OnPropertyChanged("Key");
            }
        }

        public string Value
        {
            get
            {
                return this.value;
            }

            set
            {
                // Equal values are ignored, so assigning the same string again neither notifies
                // nor marks an update.
                if (this.value != value)
                {
                    this.value = value;
                    if (ExeMode.IsAdmin)
                    {
                        this.RefreshUpdateNeeded();
                    }

                    this.OnPropertyChanged("Value");
                }
            }
        }

        public bool IsUpdateNeeded
        {
            get
            {
                return this.isUpdateNeeded;
            }

            set
            {
                this.isUpdateNeeded = value;
                this.OnPropertyChanged("IsUpdateNeeded");
            }
        }

        public bool IsLocked
        {
            get
            {
                return this.isLocked;
            }

            set
            {
                this.isLocked = value;
                this.OnPropertyChanged("IsLocked");
            }
        }

        public bool IsEnabled
        {
            get
            {
                bool enableValue = true;
                if (!ExeMode.IsAdmin)
                {
                    enableValue = !this.isLocked;
                }

                return enableValue;
            }
        }

        private void RefreshUpdateNeeded()
        {
            // Example in admin mode: an entry built with "1" and later set to "2" gets
            // IsUpdateNeeded set to true by the second assignment.
            if (this.isAlreadySet)
            {
                if (!this.isUpdateNeeded)
                {
                    this.IsUpdateNeeded = true;
                }
            }
            else
            {
                this.isAlreadySet = true;
            }
        }
    }
}
