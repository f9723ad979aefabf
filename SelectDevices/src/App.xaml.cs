using System;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using BrinoNex;
using BrinoNex.Common.Mvvm;
using NLog;
using SelectDevices.Models;

namespace SelectDevices
{
    /// <summary>
    /// With no argument or "howToUse" the window opens; "restore", "uninstall", "enableDefault",
    /// "disableAll" and "enableAllBG" do their work without a window and end.
    /// </summary>
    public partial class App : Application
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private const string PipeName = "BrinoNex";

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            PropertyChangedBase.UIDispatcher = Dispatcher;
            var mode = e.Args.FirstOrDefault() ?? "";
            logger.Debug("Starting SelectDevices with argument: " + mode);
            var model = new DeviceManager();

            switch (mode)
            {
                case "restore":
                    await RunAndShutdown(model.RestoreSavedSettingsAsync());
                    return;
                case "uninstall":
                case "disableAll":
                    await RunAndShutdown(model.ApplyToDevicesAsync(d => DeviceManager.NoApo));
                    return;
                case "enableDefault":
                    await RunAndShutdown(model.EnableAsync(true));
                    return;
                case "enableAllBG":
                    var enabled = await model.EnableAsync(false, type => SendToBrinoNex(PipeCommandFor(type)));
                    SendToBrinoNex(enabled ? EPipeCommands.EnableProcessingSuccess : EPipeCommands.EnableProcessingFailure);
                    Shutdown();
                    return;
            }

            MainWindow = new MainWindow(new MainViewModel(model));
            MainWindow.Show();
            await model.RefreshDeviceListAsync();
            if (mode == "howToUse")
            {
                model.HowToUseDialog();
            }
        }

        private async Task RunAndShutdown(Task<bool> work)
        {
            logger.Debug("Finished: " + (await work ? "success" : "failure"));
            Shutdown();
        }

        private static EPipeCommands PipeCommandFor(string apoType)
        {
            switch (apoType)
            {
                case "EFX": return EPipeCommands.EnableProcessingEFX;
                case "GFX": return EPipeCommands.EnableProcessingGFX;
                case "MFX": return EPipeCommands.EnableProcessingMFX;
                default: return EPipeCommands.EnableProcessingOffMFX;
            }
        }

        /// <summary>One byte per connection, as the running BrinoNex's pipe server reads it.</summary>
        private static void SendToBrinoNex(EPipeCommands command)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(PipeName))
                {
                    pipe.Connect(1000);
                    pipe.WriteByte((byte)command);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to send " + command + " to BrinoNex");
            }
        }
    }
}
