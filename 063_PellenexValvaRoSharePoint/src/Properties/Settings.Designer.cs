namespace Pellenex.ValvaRo.SharePoint.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }


        public Settings()
        {
        }

        void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e)
        {
        }

        void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
