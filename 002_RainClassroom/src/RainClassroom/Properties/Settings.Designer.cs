namespace RainClassroom.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LANGUAGE {
            get {
                return ((string)(this["LANGUAGE"]));
            }
            set {
                this["LANGUAGE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string APPSETTING__VIDEO_IFRAMES_DATE {
            get {
                return ((string)(this["APPSETTING__VIDEO_IFRAMES_DATE"]));
            }
            set {
                this["APPSETTING__VIDEO_IFRAMES_DATE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string APPSETTING__VIDEO_IFRAMES_FORMAT {
            get {
                return ((string)(this["APPSETTING__VIDEO_IFRAMES_FORMAT"]));
            }
            set {
                this["APPSETTING__VIDEO_IFRAMES_FORMAT"] = value;
            }
        }
    }
}
