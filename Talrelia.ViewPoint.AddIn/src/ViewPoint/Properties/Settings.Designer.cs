namespace Talrelia.ViewPoint.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Talrelia.ViewPoint.Data.PreferenceOptions ApplicationCurrentSettings {
            get {
                return ((global::Talrelia.ViewPoint.Data.PreferenceOptions)(this["ApplicationCurrentSettings"]));
            }
            set {
                this["ApplicationCurrentSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://vendor.example/en-gb/products/viewpoint-download-gb/")]
        public string TalreliaWebSiteDownload {
            get {
                return ((string)(this["TalreliaWebSiteDownload"]));
            }
            set {
                this["TalreliaWebSiteDownload"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://vendor.example/products/handsets/")]
        public string TalreliaWebSiteHandsetSales {
            get {
                return ((string)(this["TalreliaWebSiteHandsetSales"]));
            }
            set {
                this["TalreliaWebSiteHandsetSales"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://help.vendor.example")]
        public string TalreliaWebSiteOnlineHelp {
            get {
                return ((string)(this["TalreliaWebSiteOnlineHelp"]));
            }
            set {
                this["TalreliaWebSiteOnlineHelp"] = value;
            }
        }
    }
}
