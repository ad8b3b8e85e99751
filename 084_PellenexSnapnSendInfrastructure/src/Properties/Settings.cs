namespace Pellenex.SnapnSend.Infrastructure.Properties {
    
    
    /// <summary>
    ///   The user's Snap'n'Send settings: window places, drawing and text defaults, export and mail formats,
    ///   the repository folders and their cache limits. Values left empty are filled by SettingsHelper.MakeValid.
    /// </summary>
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("600")]
        public double ApplicationWindowHeight {
            get {
                return ((double)(this["ApplicationWindowHeight"]));
            }
            set {
                this["ApplicationWindowHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("800")]
        public double ApplicationWindowWidth {
            get {
                return ((double)(this["ApplicationWindowWidth"]));
            }
            set {
                this["ApplicationWindowWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsSerializeAs(global::System.Configuration.SettingsSerializeAs.Xml)]
        public global::Pellenex.SnapnSend.Infrastructure.Models.Author Author {
            get {
                return ((global::Pellenex.SnapnSend.Infrastructure.Models.Author)(this["Author"]));
            }
            set {
                this["Author"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public double BlockWidth {
            get {
                return ((double)(this["BlockWidth"]));
            }
            set {
                this["BlockWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsSerializeAs(global::System.Configuration.SettingsSerializeAs.Xml)]
        public global::Pellenex.SnapnSend.Infrastructure.Models.Color BorderColor {
            get {
                return ((global::Pellenex.SnapnSend.Infrastructure.Models.Color)(this["BorderColor"]));
            }
            set {
                this["BorderColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LINE_PATTERN_SOLID")]
        public global::Pellenex.SnapnSend.Infrastructure.Models.LinePattern BorderPattern {
            get {
                return ((global::Pellenex.SnapnSend.Infrastructure.Models.LinePattern)(this["BorderPattern"]));
            }
            set {
                this["BorderPattern"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public double BorderWidth {
            get {
                return ((double)(this["BorderWidth"]));
            }
            set {
                this["BorderWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CallFileUpgrade {
            get {
                return ((bool)(this["CallFileUpgrade"]));
            }
            set {
                this["CallFileUpgrade"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CallUpgrade {
            get {
                return ((bool)(this["CallUpgrade"]));
            }
            set {
                this["CallUpgrade"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double CloudSegmentRadius {
            get {
                return ((double)(this["CloudSegmentRadius"]));
            }
            set {
                this["CloudSegmentRadius"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Drawing.Imaging.ImageFormat EmailImageFormat {
            get {
                return ((global::System.Drawing.Imaging.ImageFormat)(this["EmailImageFormat"]));
            }
            set {
                this["EmailImageFormat"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Image")]
        public global::Pellenex.SnapnSend.Infrastructure.GlobalEnums.EmailType EmailType {
            get {
                return ((global::Pellenex.SnapnSend.Infrastructure.GlobalEnums.EmailType)(this["EmailType"]));
            }
            set {
                this["EmailType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableGadget {
            get {
                return ((bool)(this["EnableGadget"]));
            }
            set {
                this["EnableGadget"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Drawing.Imaging.ImageFormat ExportImageFormat {
            get {
                return ((global::System.Drawing.Imaging.ImageFormat)(this["ExportImageFormat"]));
            }
            set {
                this["ExportImageFormat"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Image")]
        public global::Pellenex.SnapnSend.Infrastructure.GlobalEnums.ExportType ExportType {
            get {
                return ((global::Pellenex.SnapnSend.Infrastructure.GlobalEnums.ExportType)(this["ExportType"]));
            }
            set {
                this["ExportType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsSerializeAs(global::System.Configuration.SettingsSerializeAs.Xml)]
        public global::Pellenex.SnapnSend.Infrastructure.Models.Color FontBackgroundColor {
            get {
                return ((global::Pellenex.SnapnSend.Infrastructure.Models.Color)(this["FontBackgroundColor"]));
            }
            set {
                this["FontBackgroundColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsSerializeAs(global::System.Configuration.SettingsSerializeAs.Xml)]
        public global::Pellenex.SnapnSend.Infrastructure.Models.Color FontColor {
            get {
                return ((global::Pellenex.SnapnSend.Infrastructure.Models.Color)(this["FontColor"]));
            }
            set {
                this["FontColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Windows.Media.FontFamily FontFamily {
            get {
                return ((global::System.Windows.Media.FontFamily)(this["FontFamily"]));
            }
            set {
                this["FontFamily"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double FontSize {
            get {
                return ((double)(this["FontSize"]));
            }
            set {
                this["FontSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ForceSoftwareRendering {
            get {
                return ((bool)(this["ForceSoftwareRendering"]));
            }
            set {
                this["ForceSoftwareRendering"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double GadgetWindowLeft {
            get {
                return ((double)(this["GadgetWindowLeft"]));
            }
            set {
                this["GadgetWindowLeft"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double GadgetWindowTop {
            get {
                return ((double)(this["GadgetWindowTop"]));
            }
            set {
                this["GadgetWindowTop"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsSerializeAs(global::System.Configuration.SettingsSerializeAs.Xml)]
        public global::Pellenex.SnapnSend.Infrastructure.Models.Color HighlightColor {
            get {
                return ((global::Pellenex.SnapnSend.Infrastructure.Models.Color)(this["HighlightColor"]));
            }
            set {
                this["HighlightColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ImageRepositoryPath {
            get {
                return ((string)(this["ImageRepositoryPath"]));
            }
            set {
                this["ImageRepositoryPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsSerializeAs(global::System.Configuration.SettingsSerializeAs.Xml)]
        public global::Pellenex.SnapnSend.Infrastructure.Models.Color LineColor {
            get {
                return ((global::Pellenex.SnapnSend.Infrastructure.Models.Color)(this["LineColor"]));
            }
            set {
                this["LineColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LINE_ENDING_FILLEDARROW")]
        public global::Pellenex.SnapnSend.Infrastructure.Models.LineEnding LineEndingAtEnd {
            get {
                return ((global::Pellenex.SnapnSend.Infrastructure.Models.LineEnding)(this["LineEndingAtEnd"]));
            }
            set {
                this["LineEndingAtEnd"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LINE_ENDING_NONE")]
        public global::Pellenex.SnapnSend.Infrastructure.Models.LineEnding LineEndingAtStart {
            get {
                return ((global::Pellenex.SnapnSend.Infrastructure.Models.LineEnding)(this["LineEndingAtStart"]));
            }
            set {
                this["LineEndingAtStart"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LINE_PATTERN_SOLID")]
        public global::Pellenex.SnapnSend.Infrastructure.Models.LinePattern LinePattern {
            get {
                return ((global::Pellenex.SnapnSend.Infrastructure.Models.LinePattern)(this["LinePattern"]));
            }
            set {
                this["LinePattern"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public double LineWidth {
            get {
                return ((double)(this["LineWidth"]));
            }
            set {
                this["LineWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsSerializeAs(global::System.Configuration.SettingsSerializeAs.Xml)]
        public global::Pellenex.SnapnSend.Infrastructure.Models.Color MarkupBackgroundColor {
            get {
                return ((global::Pellenex.SnapnSend.Infrastructure.Models.Color)(this["MarkupBackgroundColor"]));
            }
            set {
                this["MarkupBackgroundColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("104857600")]
        public long MarkupCacheLimitSize {
            get {
                return ((long)(this["MarkupCacheLimitSize"]));
            }
            set {
                this["MarkupCacheLimitSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30.00:00:00")]
        public global::System.TimeSpan MarkupCacheLimitTimeSpan {
            get {
                return ((global::System.TimeSpan)(this["MarkupCacheLimitTimeSpan"]));
            }
            set {
                this["MarkupCacheLimitTimeSpan"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public global::Pellenex.SnapnSend.Infrastructure.GlobalEnums.DiskCacheLimitType MarkupCacheLimitType {
            get {
                return ((global::Pellenex.SnapnSend.Infrastructure.GlobalEnums.DiskCacheLimitType)(this["MarkupCacheLimitType"]));
            }
            set {
                this["MarkupCacheLimitType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string MarkupRepositoryPath {
            get {
                return ((string)(this["MarkupRepositoryPath"]));
            }
            set {
                this["MarkupRepositoryPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsSerializeAs(global::System.Configuration.SettingsSerializeAs.Xml)]
        public global::System.Collections.ArrayList MarkupRepositoryPathList {
            get {
                return ((global::System.Collections.ArrayList)(this["MarkupRepositoryPathList"]));
            }
            set {
                this["MarkupRepositoryPathList"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsSerializeAs(global::System.Configuration.SettingsSerializeAs.Xml)]
        public global::System.Collections.ArrayList ProjectList {
            get {
                return ((global::System.Collections.ArrayList)(this["ProjectList"]));
            }
            set {
                this["ProjectList"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsSerializeAs(global::System.Configuration.SettingsSerializeAs.Xml)]
        public global::System.Collections.ArrayList RecentColorList {
            get {
                return ((global::System.Collections.ArrayList)(this["RecentColorList"]));
            }
            set {
                this["RecentColorList"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Drawing.Imaging.ImageFormat ScreenshotImageFormat {
            get {
                return ((global::System.Drawing.Imaging.ImageFormat)(this["ScreenshotImageFormat"]));
            }
            set {
                this["ScreenshotImageFormat"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("104857600")]
        public long SnapCacheLimitSize {
            get {
                return ((long)(this["SnapCacheLimitSize"]));
            }
            set {
                this["SnapCacheLimitSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30.00:00:00")]
        public global::System.TimeSpan SnapCacheLimitTimeSpan {
            get {
                return ((global::System.TimeSpan)(this["SnapCacheLimitTimeSpan"]));
            }
            set {
                this["SnapCacheLimitTimeSpan"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public global::Pellenex.SnapnSend.Infrastructure.GlobalEnums.DiskCacheLimitType SnapCacheLimitType {
            get {
                return ((global::Pellenex.SnapnSend.Infrastructure.GlobalEnums.DiskCacheLimitType)(this["SnapCacheLimitType"]));
            }
            set {
                this["SnapCacheLimitType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int SnapDelayTime {
            get {
                return ((int)(this["SnapDelayTime"]));
            }
            set {
                this["SnapDelayTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Globalization.CultureInfo UICulture {
            get {
                return ((global::System.Globalization.CultureInfo)(this["UICulture"]));
            }
            set {
                this["UICulture"] = value;
            }
        }
    }
}
