/*
 * Starts the desktop application, requiring a 64-bit process on a 64-bit OS and a single running
 * instance. OnStartup starts telemetry and crash handlers and reads command-line switches. It then
 * does one of two things: it sends a Show command over a named pipe to an instance that is already
 * running and exits, or it builds the main view model and window and starts a background pipe
 * server thread. That thread reads one command byte per client connection and passes it to the UI
 * dispatcher, where ActOnPipeCommand drives the static main window. Both unhandled-exception
 * handlers share one lock and the last reported exception.
 */
namespace BrinoNex {
    using analytics;
    using Microsoft.AppCenter;
    using Microsoft.AppCenter.Analytics;
    using Microsoft.AppCenter.Crashes;
    using NLog;
    using System;
    using System.Diagnostics;
    using System.IO.Pipes;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    public partial class App : Application {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Used by both the pipe server in PipeServer and the client in OnStartup; a second
        /// instance reaches the first only because both open this same name.
        /// </summary>
        private const string PipeName = "BrinoNex";

        /// <summary>
        /// Static so the pipe thread and ActOnPipeCommand can reach it; PipeServer keeps accepting
        /// connections only while it is non-null.
        /// </summary>
        public static Views.MainWindow mainWindow;

        private ViewModels.MainViewModel mainVm;
        private ViewModels.GotItViewModel gVm;
        /// <summary>
        /// Last exception reported by either unhandled-exception handler; a later exception whose
        /// Message equals this one's is skipped, with no logging, tracking or dialog.
        /// </summary>
        private Exception exceptionHandled;
        /// <summary>
        /// Serializes the two handlers, which can run on the UI thread and on another thread at the
        /// same time, around reads and writes of exceptionHandled.
        /// </summary>
        private object exceptionHandledLockObject = new object();
        private AnalyticsMgr analyticsMgr = AnalyticsMgr.getInstance();
        private NamedPipeServerStream pipeServerStream;
        private Thread PipeServerThread;

        protected override void OnStartup(StartupEventArgs e) {
            // Started before the StartApplication event below is sent.
            AppCenter.Start(Common.AppCenter.AppCenter.appSecret, typeof(Analytics), typeof(Crashes));
            Common.AppCenter.AppCenter.Init();
            // Lets Encoding.GetEncoding return legacy Windows code pages, which .NET Core does not
            // include by default.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Assigned before any view model in this method is constructed.
            Common.Mvvm.PropertyChangedBase.UIDispatcher = Dispatcher.CurrentDispatcher;

            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            logger.Debug("Starting BrinoNex application version: " + version + " arguments: " + string.Join("-", e.Args));
            analyticsMgr.SetAppVersion(version);
            analyticsMgr.SendEvent(AnalyticsMgr.Category.appEvent, AnalyticsMgr.Action.automatic, AnalyticsMgr.Label.StartApplication, 1);

            // A 32-bit process or a 32-bit OS ends startup; the return is needed because Shutdown
            // only requests the exit and the rest of OnStartup would otherwise still run.
            if (!Environment.Is64BitProcess || !Environment.Is64BitOperatingSystem) {
                Views.MessageBox.Create("The application will now close. ", "x64 application is used for x86 Windows platform", "Please install x86 version of application", false).ShowDialog();
                Application.Current.Shutdown();
                return;
            }

            bool skipWizard = false;
            Process currentProcess = Process.GetCurrentProcess();
            // Stays empty if the lookup below throws, so zero processes are found, the
            // single-instance check is skipped and uninstall kills nothing.
            Process[] processes = new Process[0];

            try {
                // The result includes this process, so with one other instance running the length
                // is 2.
                processes = Process.GetProcessesByName(currentProcess.ProcessName);
                logger.Debug("Processes with name " + currentProcess.ProcessName + " found: " + processes.Length.ToString());
            } catch (Exception ex) {
                logger.Error(ex, "failed to get all running BrinoNex.exe processes");
            }

            // Arguments are handled in order: install only logs, unknown arguments are ignored,
            // and uninstall returns from OnStartup, so later arguments are never reached.
            foreach (string arg in e.Args) {
                switch (arg) {
                    case "install":
                        logger.Debug("Installing..");
                        break;
                    case "restore":
                        logger.Debug("Restoring..");
                        // Copied into mainVm.Model.skipWizard once the model exists below.
                        skipWizard = true;
                        Views.MainWindow.RunSelectDevices(arg);
                        break;
                    case "uninstall":
                        logger.Debug("Uninstalling..");
                        Views.MainWindow.RunSelectDevices(arg);
                        try {
                            foreach (Process process in processes) {
                                // Comparing ids keeps this process alive; Shutdown in the finally
                                // block runs whether or not a kill throws, and a throw ends the
                                // loop, leaving any remaining processes running.
                                if (!process.Id.Equals(currentProcess.Id)) {
                                    process.Kill();
                                }
                            }
                        } catch (Exception ex) {
                            logger.Error(ex, "failed to kill all running BrinoNex.exe processes");
                        } finally {
                            Application.Current.Shutdown();
                        }
                        return;
                }
            }

            // A count above one means another instance is running, so this instance sends it one
            // Show byte instead of opening a second window. If no server accepts within 1000 ms,
            // the timeout is logged and this instance still exits.
            if (processes.Length > 1) {
                logger.Debug("Terminate application since another BrinoNex instance is running already...");
                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(PipeName)) {
                    try {
                        pipeClient.Connect(1000);
                        pipeClient.WriteByte((byte)EPipeCommands.Show);
                        logger.Debug("Sent Show Window pipe message to the other BrinoNex instance");
                    } catch (TimeoutException) {
                        logger.Error("No Pipe Server has been found for the other BrinoNex instance!");
                    }
                }
                Application.Current.Shutdown();
                return;
            }

            mainVm = new ViewModels.MainViewModel();
            mainVm.Model.skipWizard = skipWizard;
            // Must be assigned before the pipe thread starts, since ActOnPipeCommand dereferences
            // it and PipeServer loops only while it is non-null.
            mainWindow = new Views.MainWindow(mainVm);

            logger.Debug("Starting new pipe server...");
            PipeServerThread = new Thread(PipeServer);
            PipeServerThread.Start();

            // FirstUser is replaced only when storage returns a user; on null the existing
            // FirstUser is kept.
            Common.Models.ScUser restoredUser = mainVm.Model.Storage.TryToRestoreUserSettings(Common.Settings.Settings.FirstUser.Id);
            if (restoredUser != null) {
                Common.Settings.Settings.FirstUser = restoredUser;
            }

            mainWindow.Show();
            analyticsMgr.SendScreen(AnalyticsMgr.Screen.main_screen);
            Services.UpgradeService.Instance.CheckForUpdates();

            // The tray hint is shown until "Got it" is pressed on this machine.
            if (!Common.Settings.Settings.FirstUser.GotItWatched) {
                // The callback sets the flag and saves the settings, so the check above is false
                // on later starts.
                gVm = new ViewModels.GotItViewModel(() => {
                    Common.Settings.Settings.FirstUser.GotItWatched = true;
                    mainVm.Model.Storage.SaveUserSettings(Common.Settings.Settings.FirstUser);
                });
                new Views.GotItWindow(gVm).Show();
            }

            if (!mainVm.Model.HasCachedCredentials) {
                Views.LoginChoicesWindow loginWindow = new Views.LoginChoicesWindow(new ViewModels.LoginChoicesViewModel(mainVm.Model));
                // ShowDialog blocks until the login window closes, so the login_screen event is
                // sent after it closes, not when it opens.
                loginWindow.ShowDialog();
                analyticsMgr.SendScreen(AnalyticsMgr.Screen.login_screen);
            }
        }

        /// <summary>
        /// Logs, tracks and shows an exception raised on the UI dispatcher, then finalizes the main
        /// view model; Handled stays false, so the exception remains unhandled after this cleanup.
        /// Example: if two dispatcher exceptions both carry message X, the second returns at the
        /// first check and produces no log or dialog.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
            lock (exceptionHandledLockObject) {
                if (exceptionHandled != null && exceptionHandled.Message.Equals(e.Exception.Message)) {
                    return;
                }
                exceptionHandled = e.Exception;
                Common.AppCenter.AppCenter.TrackError(e.Exception);
                analyticsMgr.SendEvent(AnalyticsMgr.Category.appEvent, AnalyticsMgr.Action.automatic, AnalyticsMgr.Label.UnhandledException, 1);
                logger.Error(e.Exception, "BrinoNex Application_DispatcherUnhandledException");
                if (e.Exception.InnerException != null) {
                    logger.Error(e.Exception.InnerException, "BrinoNex Application_DispatcherUnhandledException Inner Exception");
                    Common.AppCenter.AppCenter.TrackError(e.Exception.InnerException);
                }
                Views.MessageBox.Create(e.Exception.Message, "Unhandled UI Thread Exception", "", false).ShowDialog();
                e.Handled = false;
                mainVm?.FinalizeClosing();
            }
        }

        /// <summary>
        /// Receives exceptions from any thread in the app domain as an untyped object cast to
        /// Exception; unlike the dispatcher handler, it shows the dialog before logging and
        /// tracking the inner exception.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            lock (exceptionHandledLockObject) {
                Exception exception = e.ExceptionObject as Exception;
                if (exceptionHandled != null && exceptionHandled.Message.Equals(exception.Message)) {
                    return;
                }
                exceptionHandled = exception;
                Common.AppCenter.AppCenter.TrackError(exception);
                analyticsMgr.SendEvent(AnalyticsMgr.Category.appEvent, AnalyticsMgr.Action.automatic, AnalyticsMgr.Label.UnhandledException, 1);
                logger.Error(exception, "BrinoNex CurrentDomain_UnhandledException");
                Views.MessageBox.Create(exception.Message, "Uncaught Custom Thread Exception", "", false).ShowDialog();
                if (exception.InnerException != null) {
                    logger.Error(exception.InnerException, "BrinoNex Application_DispatcherUnhandledException Inner Exception");
                    Common.AppCenter.AppCenter.TrackError(exception.InnerException);
                }
                mainVm?.FinalizeClosing();
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e) {
            logger.Debug("BrinoNex application is about to be terminated..");
            // Both calls use ?. because Exit can follow the early Shutdown paths in OnStartup,
            // before these fields are assigned.
            mainWindow?.DisposeNotifyIcon();
            mainVm?.FinalizeClosing();
        }

        private void ActOnPipeCommand(EPipeCommands command) {
            // Invoke is synchronous, so the pipe thread waits at Background priority until the UI
            // thread has acted, and only then disconnects the client.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => {
                switch (command) {
                    case EPipeCommands.None:
                        logger.Warn("BrinoNex application got NONE pipe action");
                        break;
                    case EPipeCommands.Hide:
                        logger.Debug("BrinoNex application got HIDE pipe action");
                        mainWindow.HideMainWindow();
                        break;
                    case EPipeCommands.Show:
                        logger.Debug("BrinoNex application got SHOW pipe action");
                        mainWindow.ShowMainWindow();
                        break;
                    // The four processing modes pass a mode name string, while failure and success
                    // below pass a boolean to updateWizard.
                    case EPipeCommands.EnableProcessingEFX:
                        mainWindow.updateWizard("EFX");
                        break;
                    case EPipeCommands.EnableProcessingGFX:
                        mainWindow.updateWizard("GFX");
                        break;
                    case EPipeCommands.EnableProcessingMFX:
                        mainWindow.updateWizard("MFX");
                        break;
                    case EPipeCommands.EnableProcessingOffMFX:
                        mainWindow.updateWizard("Offload MFX");
                        break;
                    case EPipeCommands.EnableProcessingFailure:
                        logger.Debug("BrinoNex application got EnableProcessingFailure pipe action");
                        mainWindow.updateWizard(false);
                        break;
                    case EPipeCommands.EnableProcessingSuccess:
                        logger.Debug("BrinoNex application got EnableProcessingSuccess pipe action");
                        mainWindow.updateWizard(true);
                        break;
                    default:
                        logger.Warn("BrinoNex application got unmapped pipe action: " + command.ToString());
                        break;
                }
            }));
        }

        private EPipeCommands InterpretPipeCommand(int value) {
            EPipeCommands command;
            // The integer is formatted and parsed back as the enum; a numeric string parses even
            // when no member has that value, as long as it fits the underlying type, and such a
            // value reaches the default branch of ActOnPipeCommand.
            if (Enum.TryParse<EPipeCommands>(string.Format("{0}", value), out command)) {
                logger.Debug("Interpreted pipe command: " + command.ToString());
                return command;
            }
            logger.Warn("Application cannot interpret pipe command!");
            return EPipeCommands.None;
        }

        private void PipeServer(object data) {
            // Allows at most two server instances of this name and carries raw bytes, with one
            // command byte per connection.
            pipeServerStream = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 2, PipeTransmissionMode.Byte);
            do {
                // Blocks this thread until a client connects; each connection is read once and
                // then disconnected, so a client delivers a single command.
                pipeServerStream.WaitForConnection();
                if (pipeServerStream.IsConnected) {
                    // ReadByte returns -1 when the client closes without writing, and that -1 is
                    // still handed to InterpretPipeCommand.
                    ActOnPipeCommand(InterpretPipeCommand(pipeServerStream.ReadByte()));
                    pipeServerStream.Disconnect();
                } else {
                    logger.Warn("Pipe server stream is not connected!");
                }
            } while (mainWindow != null);
        }
    }
}
