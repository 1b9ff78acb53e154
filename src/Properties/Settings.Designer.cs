namespace MelvaVik.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("c:\\gprs.kml")]
        public string Endereco_TMP {
            get {
                return ((string)(this["Endereco_TMP"]));
            }
            set {
                this["Endereco_TMP"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://tracking.example/live/ico/")]
        public string Path_IMG {
            get {
                return ((string)(this["Path_IMG"]));
            }
            set {
                this["Path_IMG"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://tracking.example/live/")]
        public string Path_root {
            get {
                return ((string)(this["Path_root"]));
            }
            set {
                this["Path_root"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.tracking.example/")]
        public string Path_site {
            get {
                return ((string)(this["Path_site"]));
            }
            set {
                this["Path_site"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://tracking.example/live/logo.bmp")]
        public string Paht_IMG_EARTH {
            get {
                return ((string)(this["Paht_IMG_EARTH"]));
            }
            set {
                this["Paht_IMG_EARTH"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://tracking.example/live/1.png")]
        public string Path_Car_ICON {
            get {
                return ((string)(this["Path_Car_ICON"]));
            }
            set {
                this["Path_Car_ICON"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("c:\\xpto.kml")]
        public string SOURCE_FILE {
            get {
                return ((string)(this["SOURCE_FILE"]));
            }
            set {
                this["SOURCE_FILE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ftpuser@tracking.example")]
        public string Username_ftp {
            get {
                return ((string)(this["Username_ftp"]));
            }
            set {
                this["Username_ftp"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<FTP_PASSWORD>")]
        public string Password_ftp {
            get {
                return ((string)(this["Password_ftp"]));
            }
            set {
                this["Password_ftp"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ftp://ftp.tracking.example/")]
        public string Endereco_FTP {
            get {
                return ((string)(this["Endereco_FTP"]));
            }
            set {
                this["Endereco_FTP"] = value;
            }
        }
    }
}
