namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// FormatItem Class for individiual fromat items
    /// </summary>
    public class FormatItem
    {
        #region PRIVATE ATTRIBUTES

        private string displayName;
        private string defaultValue;
        private string patternId;
        private bool isFixedItem;

        #endregion

        #region PUBLIC PROPERTIES
        /// <summary>
        /// Init method of Format Item
        /// </summary>
        /// <param name="displayName">Pattern display name, eg [Semicolon] [Comma] </param>
        /// <param name="patternId">Pattern ID  eg SEQ </param>
        /// <param name="defaultValue">Pattern default value</param>
        /// <param name="isFixedItem"> Whether a fixed format Item eg [;][,] and are not drawn from mail item </param>
        public FormatItem(string displayName, string patternId, string defaultValue, bool isFixedItem = false)
        {
            this.DisplayName = displayName;
            this.PatternId = patternId;
            this.DefaultValue = defaultValue;
            this.IsFixedItem = isFixedItem;
        }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>  The display name. </value>
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }


        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        /// <value>The default value. </value>
        public string DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }

        /// <summary>
        /// Gets or sets the pattern id.
        /// </summary>
        /// <value>The pattern id.</value>
        public string PatternId
        {
            get { return patternId; }
            set { patternId = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is fixed item.
        /// </summary>
        /// <value>The IsFixedItem.</value>
        public bool IsFixedItem
        {
            get { return isFixedItem; }
            set { isFixedItem = value; }
        }
        #endregion
    }
}
