/*
 * Persists .NET application settings for a settings class T in a per-user XML file under the
 * application data folder. GetPropertyValues loads that file once into an in-memory dictionary,
 * then answers each requested property from it or from the property's default. SetPropertyValues
 * merges the given values into the same dictionary and writes the whole dictionary back into the
 * file's group element named after T's full name. Both directions read the file through
 * LoadConfig, which replaces a file it cannot parse with an empty one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Xml.Linq;
using NLog;
using BrinoNex.Common.SolutionEnvironment;

namespace BrinoNex.Common.Settings
{
    /// <summary>
    /// T is never instantiated; only its full name is used, as the file name and as the group
    /// element name.
    /// </summary>
    public class CustomSettingsProvider<T> : SettingsProvider where T : class
    {
        #region Constructors

        public CustomSettingsProvider()
        {
            SettingsDictionary = new Dictionary<string, SettingStruct>();
        }

        #endregion

        #region Private Constant Fields

        private const string NAME = "name";
        private const string SERIALIZE_AS = "serializeAs";
        private const string CONFIG = "configuration";
        private const string USER_SETTINGS = "userSettings";
        private const string SETTING = "setting";

        #endregion

        #region Private Fields

        private bool _loaded;
        /// <summary>
        /// Keyed by setting name; filled from the file on the first read and updated on every
        /// write, never cleared.
        /// </summary>
        private Dictionary<string, SettingStruct> SettingsDictionary { get; }

        #endregion

        #region Private Properties

        private string UserConfigPath
        {
            get
            {
                // The path is recomputed on each access. All accounts sharing one account domain
                // SID resolve to the same file; if reading that part throws, the full user SID is
                // used instead.
                SecurityIdentifier sid = WindowsIdentity.GetCurrent().User;
                if (sid != null)
                {
                    string accountDomainSid;
                    try
                    {
                        accountDomainSid = sid.AccountDomainSid.Value;
                    } catch (Exception e)
                    {
                        logger.Error(e, "Failed to get Account Domain SID!");
                        accountDomainSid = sid.Value;
                    }

                    return Path.Combine(Paths.SCAppDataPath, "UserData", accountDomainSid, typeof(T).FullName + ".config");
                }

                throw new InvalidOperationException("Error in determine windows user SID");
            }
        }

        #endregion

        #region Private Methods

        private void LoadValuesFromFile()
        {
            if (!File.Exists(UserConfigPath))
                CreateEmptyConfig();

            // A missing level anywhere in configuration/userSettings/group yields null, and
            // nothing is loaded. A setting without serializeAs is recorded as "String".
            IEnumerable<XElement> settingElements = LoadConfig().Element(CONFIG)?.Element(USER_SETTINGS)?.Element(typeof(T).FullName)?.Elements(SETTING);
            if (settingElements != null)
                foreach (XElement element in settingElements)
                {
                    SettingStruct settingStruct = new SettingStruct
                    {
                        Name = element.Attribute(NAME) == null ? string.Empty : element.Attribute(NAME)?.Value,
                        SerializeAs = element.Attribute(SERIALIZE_AS) == null ? "String" : element.Attribute(SERIALIZE_AS)?.Value,
                        Value = element.Value
                    };
                    // An element without a name attribute stops the load with an exception, and a
                    // repeated name makes Add throw.
                    var attribute = element.Attribute(NAME)?.Value;
                    if (attribute == null)
                        throw new InvalidOperationException();
                    SettingsDictionary.Add(attribute, settingStruct);
                }
        }

        /// <summary>
        /// Overwrites any existing file at the path, so when called from LoadConfig after a parse
        /// failure, the unreadable content is lost.
        /// </summary>
        private void CreateEmptyConfig()
        {
            XDocument doc = new XDocument();
            XDeclaration declaration = new XDeclaration("1.0", "utf-8", "true");
            XElement config = new XElement(CONFIG);
            XElement userSettings = new XElement(USER_SETTINGS);

            XElement group = new XElement(typeof(T).FullName ?? throw new InvalidOperationException());
            userSettings.Add(group);
            config.Add(userSettings);
            doc.Add(config);
            doc.Declaration = declaration;

            Directory.CreateDirectory(Path.GetDirectoryName(UserConfigPath) ?? throw new InvalidOperationException());
            doc.Save(UserConfigPath);
        }

        private void SaveValuesToFile()
        {
            XDocument doc = LoadConfig();

            // If the group element is absent, the loop below changes nothing and the file is saved
            // as loaded.
            XElement settings = doc.Element(CONFIG)?.Element(USER_SETTINGS)?.Element(typeof(T).FullName);

            foreach (KeyValuePair<string, SettingStruct> entry in SettingsDictionary)
                if (settings != null)
                {
                    // An existing element keeps its own serializeAs attribute; only its text is
                    // replaced. Every dictionary entry is written, not just changed ones.
                    XElement element = settings.Elements().FirstOrDefault(e => e.Attribute(NAME)?.Value == entry.Key);
                    if (element == null)
                    {
                        XElement xElement = new XElement(SETTING);
                        xElement.Add(new XAttribute(NAME, entry.Value.Name));
                        xElement.Add(new XAttribute(SERIALIZE_AS, entry.Value.SerializeAs));
                        xElement.Value = entry.Value.Value ?? string.Empty;
                        settings.Add(xElement);
                    }
                    else
                    {
                        element.Value = entry.Value.Value ?? string.Empty;
                    }
                }
            doc.Save(UserConfigPath);
        }

        private XDocument LoadConfig()
        {
            try
            {
                // A second failure after recreating the file is not caught and reaches the caller.
                return XDocument.Load(UserConfigPath);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to Load Config: " + UserConfigPath);
                CreateEmptyConfig();
                return XDocument.Load(UserConfigPath);
            }
        }

        #endregion

        #region Public Override Properties

        public override string ApplicationName
        {
            // The file name of the module containing this provider; assignments are ignored.
            get => Assembly.GetExecutingAssembly().ManifestModule.Name;
            set { }
        }

        #endregion

        #region Public Override Methods

        public override void Initialize(string name, NameValueCollection config)
        {
            // Registers the provider under ApplicationName rather than the name argument.
            base.Initialize(ApplicationName, config);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context,
            SettingsPropertyCollection collection)
        {
            if (!_loaded)
            {
                // Set before loading, so the file is read at most once per provider instance, even
                // if the load throws.
                _loaded = true;
                LoadValuesFromFile();
            }

            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty setting in collection)
            {
                SettingsPropertyValue value = new SettingsPropertyValue(setting) {IsDirty = false};
                // A name that is not assembly-qualified resolves only through the calling assembly
                // or mscorlib, and Convert.ChangeType needs an IConvertible target, so in practice
                // this handles primitive-like types.
                Type type = Type.GetType(setting.PropertyType.FullName ?? throw new InvalidOperationException());
                if (SettingsDictionary.ContainsKey(setting.Name))
                {
                    value.SerializedValue = SettingsDictionary[setting.Name].Value;
                    // No culture is given here, and SetPropertyValues writes with ToString, so
                    // both use the current culture: 1.5 saved under a comma-decimal culture is
                    // stored as "1,5" and reads back correctly only under such a culture.
                    value.PropertyValue = Convert.ChangeType(SettingsDictionary[setting.Name].Value, type ?? throw new InvalidOperationException());
                }
                else
                {
                    value.SerializedValue = setting.DefaultValue;
                    // A default is written culture-invariant, so it is read the same way.
                    value.PropertyValue = Convert.ChangeType(setting.DefaultValue, type ?? throw new InvalidOperationException(), CultureInfo.InvariantCulture);
                }

                values.Add(value);
            }

            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            foreach (SettingsPropertyValue prop in collection)
            {
                SettingStruct setting = new SettingStruct
                {
                    Value = prop.PropertyValue == null ? string.Empty : prop.PropertyValue.ToString(),
                    Name = prop.Name,
                    SerializeAs = prop.Property.SerializeAs.ToString()
                };

                if (!SettingsDictionary.ContainsKey(prop.Name))
                    SettingsDictionary.Add(prop.Name, setting);
                else
                    SettingsDictionary[prop.Name] = setting;
            }

            // The file is reloaded and merged, so settings present in the file but not in this
            // collection are kept.
            SaveValuesToFile();
        }

        #endregion

        #region ExtraStructs

        /// <summary>
        /// Holds the raw strings exactly as they are read from or written to the XML element.
        /// </summary>
        internal struct SettingStruct
        {
            internal string Name;
            internal string SerializeAs;
            internal string Value;
        }

        #endregion

        #region Logging

        private static Logger logger = LogManager.GetCurrentClassLogger();

        #endregion
    }
}
