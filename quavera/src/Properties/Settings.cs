/*
 * Gives typed access to seven per-user string settings through ApplicationSettingsBase. Each
 * property reads and writes the stored value under its own name, and every one starts as the empty
 * string when nothing has been saved. All callers share the single Default instance. Changes stay
 * in memory until Save, inherited from ApplicationSettingsBase, is called on it.
 */
namespace quavera.Properties {
    
    
    /// <summary>
    /// The saved logins, login time and offline profile cache. Stored with the default settings
    /// provider.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is serialized. The
        /// static initializer creates it once per process.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Always returns the same instance, and nothing can replace it.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string cipherParams {
            get {
                // The indexer key must equal the property name exactly. If one is renamed without
                // the other, the indexer throws SettingsPropertyNotFoundException, and the same
                // applies to every property below.
                return ((string)(this["cipherParams"]));
            }
            set {
                this["cipherParams"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string paramsEntropy {
            get {
                // A value that was never saved comes back as the empty string, not null, so checks
                // for a stored value must test for empty.
                return ((string)(this["paramsEntropy"]));
            }
            set {
                this["paramsEntropy"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string cipher {
            get {
                return ((string)(this["cipher"]));
            }
            set {
                this["cipher"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string entropy {
            get {
                return ((string)(this["entropy"]));
            }
            set {
                this["entropy"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string cipherFbToken {
            get {
                return ((string)(this["cipherFbToken"]));
            }
            set {
                this["cipherFbToken"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LoginTimeToken {
            get {
                return ((string)(this["LoginTimeToken"]));
            }
            set {
                this["LoginTimeToken"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LoginEntropy {
            get {
                return ((string)(this["LoginEntropy"]));
            }
            set {
                this["LoginEntropy"] = value;
            }
        }
    }
}
