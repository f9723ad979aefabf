using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using BrinoNex.Models;
using BrinoNex.Models.Updates;
using Newtonsoft.Json;
using NLog;

namespace BrinoNex.Services
{
    public enum UpgradeStates
    {
        None,
        UpgradeAvailable,
        Loaded,
        Downloading,
        Ready,
        Failed
    }

    /// <summary>
    /// Checks the latest version against the running one, and downloads and starts its installer.
    /// </summary>
    public class UpgradeService
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private const string LatestVersionUrl = "https://downloads.example/win-update/latest.json";

        private UpgradeStates state;

        public static UpgradeService Instance { get; } = new UpgradeService();

        public event Action StateChanged;

        public LatestVersionInfo LatestVersionInfo { get; private set; }

        public UpgradeStates State
        {
            get { return state; }
            private set
            {
                state = value;
                StateChanged?.Invoke();
            }
        }

        public void CheckForUpdates()
        {
            Task.Run(() =>
            {
                try
                {
                    var info = JsonConvert.DeserializeObject<LatestVersionInfo>(Utils.GetHTML(LatestVersionUrl));
                    Validator.ValidateObject(info, new ValidationContext(info), true);
                    LatestVersionInfo = info;
                    var running = Assembly.GetExecutingAssembly().GetName().Version;
                    logger.Debug("Latest version: " + info.ParsedVersion + " running: " + running);
                    State = info.ParsedVersion > running ? UpgradeStates.UpgradeAvailable : UpgradeStates.Loaded;
                }
                catch (Exception e)
                {
                    logger.Error(e, "Failed to check for updates");
                    State = UpgradeStates.Failed;
                }
            });
        }

        public void DownloadAndRunUpgrade()
        {
            var info = LatestVersionInfo;
            Task.Run(() =>
            {
                try
                {
                    State = UpgradeStates.Downloading;
                    var installer = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(info.Url).LocalPath));
                    Utils.DownloadFile(info.Url, installer);
                    State = UpgradeStates.Ready;
                    Process.Start(installer);
                }
                catch (Exception e)
                {
                    logger.Error(e, "Failed to download and run the upgrade");
                    State = UpgradeStates.Failed;
                }
            });
        }
    }
}
