/*
 * Covers SettingsStorage persistence and recovery, log-file lookup through Paths, the connectivity
 * check in ActionResult and crash reports from Common.AppCenter. Each test uses a fresh GUID for
 * its settings prefix or log name, so files left by other runs do not interfere. Process-wide
 * state is shared: ConfigureLog replaces the NLog configuration for the whole process, and the
 * probe variable and the fallback log file are restored in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrinoNex.Common.Models;
using BrinoNex.Common.Settings;
using BrinoNex.Common.SolutionEnvironment;
using Microsoft.AppCenter.Crashes;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace BrinoNex.Tests
{
    public class CommonTests
    {
        [Fact]
        public void SettingsStorageKeepsUsersAndDevicesAcrossInstances()
        {
            // The random prefix names a separate settings file, so this test starts empty.
            var prefix = Guid.NewGuid().ToString("N");
            var first = new SettingsStorage(prefix);
            first.SaveUserSettings(new ScUser("user-1", rememberMe: true, transparency: 0.5));
            first.SaveDeviceSettings(new List<ScAudioDevice> { new ScAudioDevice("Speakers", Guid.NewGuid(), "MFX", true) });

            // A second instance on the same prefix can only see the data through the file the
            // first one wrote.
            var second = new SettingsStorage(prefix);
            var user = second.TryToRestoreUserSettings("user-1");
            Assert.True(user.RememberMe);
            Assert.Equal(0.5, user.Transparency);
            var device = Assert.Single(second.RestoreDevicesSettings());
            Assert.Equal("Speakers", device.Name);
            Assert.True(device.IsDefault);
            // An unknown user id gives null.
            Assert.Null(second.TryToRestoreUserSettings("user-2"));
        }

        [Fact]
        public void SettingsStorageReplacesAnUnreadableFile()
        {
            var prefix = Guid.NewGuid().ToString("N");
            // Constructed only so the file exists; it is then overwritten with text that is not
            // JSON.
            new SettingsStorage(prefix);
            var file = Path.Combine(Paths.SCAppDataPath, prefix + "settings.json");
            File.WriteAllText(file, "{ not json");

            var storage = new SettingsStorage(prefix);

            Assert.Null(storage.TryToRestoreUserSettings("user-1"));
            Assert.Empty(storage.RestoreDevicesSettings());
            // Loading the broken file does not throw: the storage starts empty and writes a fresh
            // file that now has a Users key.
            Assert.Contains("\"Users\"", File.ReadAllText(file));
        }

        private static void ConfigureLog(string fileName)
        {
            var config = new LoggingConfiguration();
            // The target is named generalTarget, and the log-path tests read their result from
            // this layout.
            config.AddTarget(new FileTarget("generalTarget") { FileName = fileName });
            LogManager.Configuration = config;
        }

        [Fact]
        public void LogFilePathExpandsTheQuotedSpecialFolder()
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var name = Guid.NewGuid().ToString("N") + ".log";
            ConfigureLog("${specialfolder:folder=LocalApplicationData}/" + name);
            // Null while the expanded file does not exist yet.
            Assert.Null(Paths.GetLogFilePath());

            File.WriteAllText(Path.Combine(appData, name), "log");
            // The special folder is expanded but the forward slash from the layout is kept, so the
            // expected path is joined with "/" and not Path.Combine.
            Assert.Equal(appData + "/" + name, Paths.GetLogFilePath());
        }

        [Fact]
        public void LogFilePathFallsBackToTheAppDataLog()
        {
            ConfigureLog("/nonexistent/" + Guid.NewGuid().ToString("N") + ".log");
            // With the configured file missing, the lookup falls back to BrinoNex.log in the
            // app-data folder, joined with a backslash.
            var fallback = Paths.SCAppDataPath + @"\BrinoNex.log";
            Directory.CreateDirectory(Paths.SCAppDataPath);
            File.WriteAllText(fallback, "log");
            try
            {
                Assert.Equal(fallback, Paths.GetLogFilePath());
            }
            finally
            {
                File.Delete(fallback);
            }
        }

        [Fact]
        public void VerifyInternetConnectionUsesTheProbeSetting()
        {
            using (new ProfileServerFixture())
            {
                var online = ActionResult.VerifyInternetConnection("log in");
                Assert.True(online.Success);
                Assert.True(online.IsInternetConnected);
            }

            // Port 1 on loopback, where nothing is expected to listen, makes the check report
            // offline.
            Environment.SetEnvironmentVariable("BRINONEX_CONNECTIVITY_PROBE", "http://127.0.0.1:1/generate_204");
            try
            {
                var offline = ActionResult.VerifyInternetConnection("log in");
                Assert.False(offline.Success);
                Assert.False(offline.IsInternetConnected);
                // The header is "Failed to " followed by the action text passed in.
                Assert.Equal("Failed to log in", offline.ErrorHeader);
                Assert.Equal(ActionResult.NoInternetConnection, offline.ErrorMessageText);
            }
            finally
            {
                Environment.SetEnvironmentVariable("BRINONEX_CONNECTIVITY_PROBE", null);
            }
        }

        [Fact]
        public void AppCenterInitAttachesTheLogToATrackedError()
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var name = Guid.NewGuid().ToString("N") + ".log";
            ConfigureLog("${specialfolder:folder=LocalApplicationData}/" + name);
            File.WriteAllText(Path.Combine(appData, name), "line written before the crash");
            string report = null;
            // The hook receives the text of the written report, so the test can look inside it.
            Crashes.ReportWriter = text => report = text;

            Common.AppCenter.AppCenter.Init();
            Common.AppCenter.AppCenter.TrackError(new InvalidOperationException("boom"));

            Assert.Contains("boom", report);
            // The report carries the exception message, an attachment named BrinoNex.log and the
            // text of the log file found through the NLog configuration.
            Assert.Contains("BrinoNex.log", report);
            Assert.Contains("line written before the crash", report);
        }
    }
}
