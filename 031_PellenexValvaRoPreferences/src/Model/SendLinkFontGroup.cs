/*
 * Exposes the send-link font family and size as bindable properties over two ConfigKeyValuePair
 * entries taken from FinalData, and writes the user's choices straight into those entries.
 * Changing either selection sets IsUpdateNeeded. The IsUpdateNeeded and IsLocked setters copy
 * their new value onto both entries, so the group's flags and the entries stay in step. The family
 * and size pick lists are built on demand from the installed fonts and a fixed size list.
 */
using System.Collections.Generic;
using System.Linq;
using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;

namespace Pellenex.ValvaRo.Preferences.Model
{
    public class SendLinkFontGroup : NotifyChange
    {
        /// <summary>
        /// These hold the objects read from FinalData rather than copies made here, so the
        /// Selected* setters change the shared entries' Value in place.
        /// </summary>
        ConfigKeyValuePair sendLinkFont;
        ConfigKeyValuePair sendLinkFontSize;

        bool isLocked = false;
        bool isUpdateNeeded = false;
        bool isEnabled = true;

        public SendLinkFontGroup()
        {
            PreferencesLogger.Instance.Log("Loading settings in SendLinkFontGroup constructor");

            //Initialise the internal FinalData objects
            this.SendLinkFont = FinalData.SendLinkFont;
            this.SendLinkFontSize = FinalData.SendLinkFontSize;

            // The entries must be assigned before this point because these setters write through
            // to both of them. The group flags come from the font entry alone: if it needs an
            // update or is locked, the size entry is set the same way, and otherwise the size
            // entry keeps its own flags. isEnabled is set on the field, so it raises no change and
            // reaches neither entry.
            this.IsUpdateNeeded = this.SendLinkFont.IsUpdateNeeded;
            this.IsLocked = this.SendLinkFont.IsLocked;
            this.isEnabled = this.SendLinkFont.IsEnabled;
        }

        public ConfigKeyValuePair SendLinkFont
        {
            get
            {
                return this.sendLinkFont;
            }
            set
            {
                if (this.sendLinkFont != value)
                {
                    this.sendLinkFont = value;
                    OnPropertyChanged("SendLinkFont");
                }
            }
        }

        public ConfigKeyValuePair SendLinkFontSize
        {
            get
            {
                return this.sendLinkFontSize;
            }
            set
            {
                if (this.sendLinkFontSize != value)
                {
                    this.sendLinkFontSize = value;
                    OnPropertyChanged("SendLinkFontSize");
                }
            }
        }

        public string SelectedFontFamily
        {
            get
            {
                return this.SendLinkFont.Value;
            }
            set
            {
                // An equal value leaves the update flag alone. A real change, such as picking
                // "Arial" when "Calibri" is stored, flags both entries through IsUpdateNeeded.
                if (this.SendLinkFont.Value != value)
                {
                    this.SendLinkFont.Value = value;
                    IsUpdateNeeded = true;
                    OnPropertyChanged("SelectedFontFamily");
                }
            }
        }

        public string SelectedFontSize
        {
            get
            {
                return this.SendLinkFontSize.Value;
            }
            set
            {
                if (this.SendLinkFontSize.Value != value)
                {
                    this.SendLinkFontSize.Value = value;
                    IsUpdateNeeded = true;
                    OnPropertyChanged("SelectedFontSize");
                }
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
                // A change is mirrored onto both entries, whereas IsEnabled stays local to the
                // group.
                if (this.isLocked != value)
                {
                    this.isLocked = value;
                    this.SendLinkFont.IsLocked = value;
                    this.SendLinkFontSize.IsLocked = value;

                    OnPropertyChanged("IsLocked");
                }
            }
        }

        public bool IsEnabled 
        {
            get
            {
                return this.isEnabled;
            }
            set
            {
                if (this.isEnabled != value)
                {
                    this.isEnabled = value;
                    OnPropertyChanged("IsEnabled");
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
                if (this.isUpdateNeeded != value)
                {
                    this.isUpdateNeeded = value;

                    // Setting false here clears both entries' flags, even if only one of them was
                    // set.
                    this.SendLinkFont.IsUpdateNeeded = value;
                    this.SendLinkFontSize.IsUpdateNeeded = value;

                    OnPropertyChanged("IsUpdateNeeded");
                }
            }
        }

        /// <summary>
        /// Each read builds a new list, so a binding gets the fonts installed at that moment and a
        /// fresh size list every time.
        /// </summary>
        public List<string> FontFamilyItems { get { return GetFontFamily(); } }
        public List<string> FontSizeItems { get { return GetFontSizes(); } }

        private static List<string> GetFontFamily()
        {
            // The names come from System.Drawing's list of installed font families.
            List<string> lstFonts = System.Drawing.FontFamily.Families.Select
                (f => f.Name).ToList();

            return lstFonts;
        }

        private static List<string> GetFontSizes()
        {
            // Sizes are strings so they compare directly with the size entry's Value. They step by
            // one point up to 12, then by two points up to 30.
            var fontSizeCollection = new List<string>()
                {
                   "8",
                   "9",
                   "10",
                   "11",
                   "12",
                   "14",
                   "16",
                   "18",
                   "20",
                   "22",
                   "24",
                   "26",
                   "28",
                   "30"
                };
            return fontSizeCollection;
        }
    }
}
