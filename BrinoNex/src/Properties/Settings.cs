/*
 * Holds two per-user string settings, selectedProfile and selectedProfileEntropy, on one shared
 * instance reached through Default. Each property reads and writes the base class indexer under
 * its own name, and storage goes through CustomSettingsProvider rather than the default provider.
 */
namespace BrinoNex.Properties {
    using BrinoNex.Common.Settings;
    using System.Configuration;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    [SettingsProvider(typeof(CustomSettingsProvider<Settings>))]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string selectedProfile {
            get {
                // The indexer key must equal the property name, since ApplicationSettingsBase
                // looks the setting up by that name.
                return ((string)(this["selectedProfile"]));
            }
            set {
                this["selectedProfile"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string selectedProfileEntropy {
            get {
                return ((string)(this["selectedProfileEntropy"]));
            }
            set {
                this["selectedProfileEntropy"] = value;
            }
        }
    }
}
