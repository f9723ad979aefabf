/*
 * Keeps one Settings object in memory and mirrors it to a JSON file in the app data folder. The
 * constructor loads or creates that file, seeding a prefixed file from the unprefixed default when
 * it can and replacing an unreadable file with empty settings. Readers take a read lock and
 * writers a write lock; each writer rewrites the whole file while it still holds the lock.
 */
using Newtonsoft.Json;
using NLog;
using BrinoNex.Common.SolutionEnvironment;
using BrinoNex.Common.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Paths = BrinoNex.Common.SolutionEnvironment.Paths;

namespace BrinoNex.Common.Settings
{
    public class SettingsStorage
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Guards _settings in the public methods; the constructor runs without it because the
        /// instance is not yet shared.
        /// </summary>
        private ReaderWriterLockSlim settingsLock = new ReaderWriterLockSlim();

        private readonly string settingFileName = "settings.json";
        private readonly string _settingsLocation;
        private readonly Settings _settings;
        
        public SettingsStorage(string settingsPrefix)
        {
            // The prefix goes in front of the file name, not into a folder: prefix "dev-" gives
            // dev-settings.json, and an empty prefix gives settings.json.
            _settingsLocation = Path.Combine(Paths.SCAppDataPath,
                settingsPrefix + settingFileName);

            if (!Directory.Exists(Paths.SCAppDataPath))
            {
                Directory.CreateDirectory(Paths.SCAppDataPath);
            }

            if (!File.Exists(_settingsLocation))
            {
                // in case the url name was changed from production to development/staging
                // or vice versa we want to reserve the device settings info from the default file
                if (!String.IsNullOrEmpty(settingsPrefix))
                {
                    // Only a prefixed store seeds from the default file; with an empty prefix both
                    // paths are the same, and File.Exists has already shown it is missing.
                    string defaultSettingsLocation = Path.Combine(Paths.SCAppDataPath, settingFileName);

                    try
                    {
                        if (File.Exists(defaultSettingsLocation))
                        {
                            _settings = Deserialize(defaultSettingsLocation);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A corrupt default file is only logged and left in place, and the new
                        // store starts empty.
                        logger.Debug(ex, "Ignore default file conten since it's failed to restore settings from: " + defaultSettingsLocation);
                    }
                    
                }

                // As below: a default file with null lists seeds nothing.
                if (_settings == null || _settings.Users == null || _settings.Devices == null)
                {
                    _settings = new Settings();
                }
                
                // Writes the new file at once, so the next construction takes the existing-file
                // branch.
                Serialize();
            }
            else
            {
                try
                {
                    _settings = Deserialize(_settingsLocation);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Failed to deserialize settings: " + _settingsLocation);

                    // Writing empty settings below recreates this path, so a parse failure drops
                    // all stored users and devices.
                    File.Delete(_settingsLocation);

                    _settings = null;
                }
                // Covers the failure above and also JSON that parses to null or to null lists, for
                // example a file holding just null.
                if (_settings == null || _settings.Users==null || _settings.Devices == null)
                {
                    _settings = new Settings();
                    Serialize();
                }
            }
        }

        #region users

        /// <summary>
        /// Matches Id exactly and case-sensitively, and returns null when no user matches. The
        /// result is the stored instance, so changes to it stay in memory until SaveUserSettings
        /// writes the file.
        /// </summary>
        public ScUser TryToRestoreUserSettings(string Id)
        {
            settingsLock.EnterReadLock();

            ScUser user = null;
            try
            {
                user = _settings.Users.FirstOrDefault(u => u.Id.Equals(Id));
            }
            finally
            {
                settingsLock.ExitReadLock();
            }
            return user;
        }

        #endregion

        #region devices

        /// <summary>
        /// no more guid since we want to identify the devices by its
        /// unique names only
        /// </summary>
        public List<ScAudioDevice> RestoreDevicesSettings()
        {
            settingsLock.EnterReadLock();
            List<ScAudioDevice> devices = null;

            try
            {
                // Returns the stored list itself, not a copy; after SaveDeviceSettings swaps in a
                // new list, earlier callers still hold the old one.
                devices =_settings.Devices;
            }
            finally
            {
                settingsLock.ExitReadLock();
            }

            return devices;
        }
        #endregion

        #region set

        public void SaveUserSettings(ScUser user)
        {
            settingsLock.EnterWriteLock();
            try
            {
                // On a match the seven preference fields are copied onto the stored entry, which
                // keeps its own Id and object identity.
                var existingUser = _settings.Users.FirstOrDefault(u => u.Id == user.Id);

                if (existingUser != null)
                {
                    existingUser.RememberMe = user.RememberMe;
                    existingUser.OnBoardingWatched = user.OnBoardingWatched;
                    existingUser.WizardShown = user.WizardShown;
                    existingUser.WizardCompleted = user.WizardCompleted;
                    existingUser.Transparency = user.Transparency;
                    existingUser.OpenAtLogin = user.OpenAtLogin;
                    existingUser.GotItWatched = user.GotItWatched;
                }
                else if(!string.IsNullOrEmpty(user.Id)) 
                {
                    // A new user with a null or empty Id is not stored, but the file is still
                    // rewritten below.
                    _settings.Users.Add(user);
                }
                Serialize();
            }
            finally
            {
                settingsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// no more guid since we want to identify the devices by its
        /// unique names only
        /// </summary>
        public void SaveDeviceSettings(List<ScAudioDevice> devices)
        {
            settingsLock.EnterWriteLock();
            try
            {
                // Replaces the whole device list with the caller's list by reference; nothing is
                // merged.
                _settings.Devices = devices;
                Serialize();
            }
            finally
            {
                settingsLock.ExitWriteLock();
            }
        }

        #endregion

        #region private methods



        private void Serialize()
        {
            JsonSerialize();
        }

        private void JsonSerialize()
        {
            var sr = new JsonSerializer()
            {
                Formatting = Formatting.Indented
            };

            // FileMode.Create truncates an existing file, and FileShare.Read lets others read it
            // while it is being written.
            using (StreamWriter sw= new StreamWriter(File.Open(_settingsLocation, FileMode.Create, FileAccess.Write, FileShare.Read)))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                sr.Serialize(writer, _settings);
            }

        }

        private Settings Deserialize(string path)
        {
            // FileShare.ReadWrite lets a file be read while another handle writes it; parse errors
            // propagate to the constructor, which then ignores the file or deletes it.
            using (StreamReader sw = new StreamReader(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return JsonConvert.DeserializeObject<Settings>(sw.ReadToEnd());
            }
        }
        #endregion
    }
}
