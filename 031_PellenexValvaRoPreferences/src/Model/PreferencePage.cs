namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// A heading of the page list; Name heads a group, Caption is shown above its pages.
    /// </summary>
    public class PreferenceGroup
    {
        public PreferenceGroup(string name, string caption)
        {
            this.Name = name;
            this.Caption = caption;
        }

        public string Name { get; private set; }

        public string Caption { get; private set; }

        public override string ToString()
        {
            return this.Name;
        }
    }

    /// <summary>
    /// One entry of the page list: Name picks the page view, DisplayName is shown and matched.
    /// </summary>
    public class PreferencePage
    {
        public PreferencePage(string name, string displayName, PreferenceGroup group)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.Group = group;
        }

        public string Name { get; private set; }

        public string DisplayName { get; private set; }

        public PreferenceGroup Group { get; private set; }
    }
}
