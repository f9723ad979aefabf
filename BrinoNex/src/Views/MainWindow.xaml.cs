/*
 * Runs the main window: it builds a tray icon with a context menu and draws a chain of Bezier
 * curves linking four vertical sliders. The constructor binds the view model as DataContext, loads
 * the XAML, computes the curves once and subscribes the view model to window closing. It then
 * makes sure the app data folder exists and builds the tray icon and menu only when the icon
 * resource stream is found. Menu handlers download help, privacy and terms pages into that folder
 * when online and show them in one reused navigation window. Child windows are kept in fields, so
 * a repeated request brings the open one forward instead of opening another. The curves are
 * recomputed on resize, tab change and each slider change.
 */
using BrinoNex.Common;
using BrinoNex.Models;
using BrinoNex.Services;
using BrinoNex.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using ListBox = System.Windows.Controls.ListBox;
using Slider = System.Windows.Controls.Slider;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Forms.ContextMenu;
using MenuItem = System.Windows.Forms.MenuItem;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using MessageBox = BrinoNex.Views.MessageBox;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Brushes = System.Windows.Media.Brushes;
using System.Windows.Navigation;
using NLog;
using BrinoNex.Common.SolutionEnvironment;
using Microsoft.AppCenter.Crashes;
using Microsoft.Win32;
using analytics;

namespace BrinoNex.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Static so the static RunSelectDevices can log as well as the instance handlers.
        /// </summary>
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared analytics instance; each menu handler sends its event before doing its work.
        /// </summary>
        private static readonly AnalyticsMgr analyticsMgr = AnalyticsMgr.getInstance();

        /// <summary>
        /// Set once in the constructor and also used as DataContext; its Model supplies session
        /// state, the current user, storage and logout, and the view model itself supplies the
        /// values drawn by the second set of curves.
        /// </summary>
        private MainViewModel _viewModel;

        /// <summary>
        /// Flag indicating <c>Left</c> and <c>Right</c> channel lock state  
        /// </summary>
        public static bool AreChannelsLocked = false;

        /// <summary>
        /// Win32 call that RunSelectDevices uses to focus the window of an already running
        /// SelectDevices process instead of launching a second one.
        /// </summary>
        [DllImport("USER32.DLL", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Stays null when the icon resource stream is null, because the constructor returns before
        /// creating it; DisposeNotifyIcon checks for that.
        /// </summary>
        private readonly NotifyIcon m_notifyIcon;

        /// <summary>
        /// Set just before the fallback help dialog is shown modally and cleared when it returns,
        /// so a non-null value means that dialog is open.
        /// </summary>
        private HelpWindow _helpWindow;

        /// <summary>
        /// Same open-marker pattern as the help window: non-null only while the onboarding carousel
        /// is being shown.
        /// </summary>
        private ViewModels.CarouselViewModel _carouselViewModel;

        /// <summary>
        /// The wizard is shown modelessly, so this field can outlive the window; showSetupWizard
        /// also checks its closed flag and replaces a closed one.
        /// </summary>
        private WizardWindow _wizardWindow;

        /// <summary>
        /// Non-null only while the modal settings dialog is open.
        /// </summary>
        private SettingsWindow _settingsWindow;

        /// <summary>
        /// One navigation window reused for help, privacy and terms pages; its Closed handler
        /// resets the field so the next request creates a new window.
        /// </summary>
        private NavigationWindow navigationWindow;

        public MainWindow(MainViewModel vm)
        {
            _viewModel = vm;

            DataContext = _viewModel;

            // Must run before Recalculate, because the curve methods read named XAML elements such
            // as the sliders and Bezier paths, which exist only after loading.
            InitializeComponent();

            // Layout has not run yet, so sizes read here may still be zero; Window_SizeChanged
            // recomputes the curves once real sizes are known.
            Recalculate();

            Closing += _viewModel.OnWindowClosing;

            var ico = Application.GetResourceStream(
                          new Uri("pack://application:,,,/Resources/Assets/app-icon.ico")
                      );

            // Created before any menu can be used, since the help, privacy and terms handlers
            // download files into this folder.
            if (!Directory.Exists(Paths.SCAppDataPath))
            {
                Directory.CreateDirectory(Paths.SCAppDataPath);
            }

            // Returning here leaves the window without a tray icon or context menu.
            if (ico == null) return;

            m_notifyIcon = new NotifyIcon
            {
                Visible = true,
                Text = @"EvdaBex",
                Icon = new Icon(ico.Stream)
            };

            // Clicking the tray icon restores the window hidden by HideMainWindow.
            m_notifyIcon.Click += (sender, args) =>
            {
                ShowMainWindow();
            };

            var appName = new MenuItem("Show EvdaBex", (sender, args) =>
            {
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.mainMenuClick, AnalyticsMgr.Label.BrinoNex);
                ShowMainWindow();
            });

            // Refreshing is allowed only in the Ready session state; any other state shows a
            // message instead.
            var refreshProfiles = new MenuItem("Refresh Profiles", (sender, args) =>
            {
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.mainMenuClick, AnalyticsMgr.Label.RefreshProfiles);
                if (_viewModel.Model.State == SessionStates.Ready)
                {
                    // Marked in progress before the background task starts; the finally block
                    // resets it to End, so the indicator does not stay in progress after a
                    // failure.
                    Profile._model.LoginProgress = LoginProgress.InProgress;

                    // The subscription check and profile load run on a thread-pool thread, so the
                    // menu click does not block the UI.
                    Task.Run(() =>
                    {
                        try
                        {
                            _viewModel.Model.CheckSubscriptionAndLoad(true);
                        }
                        catch (Exception exc)
                        {
                            logger.Error(exc, "Failed to refresh profiles");
                        }
                        finally
                        {
                            Profile._model.LoginProgress = LoginProgress.End;
                        }
                    });

                    // Skips the state messages below, which are meant only for the non-ready
                    // states.
                    return;
                }

                // Offline gets a connection message; every other non-ready state gets the login
                // and subscription message.
                switch (_viewModel.Model.State)
                {
                    case SessionStates.Offline:
                        MessageBox.Create("Please connect to Internet to be able to Refresh Profiles. ", ActionResult.NoInternetConnection, "", false).ShowDialog();
                        break;
                    default:
                        MessageBox.Create(
                                "You must be logged in and have a subscription in order to Refresh Profiles.",
                                "Refresh Profiles failed", "", false)
                            .ShowDialog();

                        break;
                }
            });

            var preferences = new MenuItem("Preferences", (sender, args) =>
            {
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.mainMenuClick, AnalyticsMgr.Label.Preferences);
                analyticsMgr.SendScreen(AnalyticsMgr.Screen.preferences_screen);
                // ShowDialog blocks until the settings dialog closes and the field is then
                // cleared; the else branch only brings an existing dialog forward.
                if (_settingsWindow == null)
                {
                    SettingsViewModel settingsVM = new SettingsViewModel(_viewModel.Model);

                    _settingsWindow = new SettingsWindow(settingsVM);
                    _settingsWindow.ShowDialog();
                    _settingsWindow = null;
                }
                else
                {
                    // Setting Topmost to true and then back to false lifts the window above others
                    // without leaving it pinned on top; the same pair is used for the other child
                    // windows.
                    _settingsWindow.Topmost = true;
                    _settingsWindow.Topmost = false;
                }
            });

            var logout = new MenuItem("Logout", (sender, args) =>
            {
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.mainMenuClick, AnalyticsMgr.Label.LogOut);
                // Called with different arguments than the Quit handler, which passes false and
                // true.
                _viewModel.Model.Logout(true, false);
            });

            var account = new MenuItem("Account");
            account.MenuItems.AddRange(new[] {
                refreshProfiles,
                preferences,
                logout
            });

            // The three Configure items differ only in the argument: empty means focus a running
            // SelectDevices or launch it with no argument, while the other two always launch it
            // with that argument.
            var configureSelectDevices = new MenuItem("Select Devices", (sender, args) =>
            {
                RunSelectDevices(""); 
            });

            var configureSelectDevicesEnable = new MenuItem("Enable Processing on default playback devices", (sender, args) =>
            {
                RunSelectDevices("enableDefault");
            });

            var configureSelectDevicesDisableAll = new MenuItem("Disable Processing on all playback devices", (sender, args) =>
            {
                RunSelectDevices("disableAll");
            });

            var configure = new MenuItem("Configure");
            configure.MenuItems.AddRange(new[] {
                configureSelectDevices,
                configureSelectDevicesEnable,
                configureSelectDevicesDisableAll
            });

            // Builds a support e-mail carrying the product version, Windows version and account
            // e-mail, and falls back through two ways of sending it.
            var support = new MenuItem("Contact Support", (sender, args) =>
            {
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.mainMenuClick, AnalyticsMgr.Label.Feedback);
                var location = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // The log file in the app data folder is attached when the first way of sending
                // succeeds.
                var logFile = Paths.SCAppDataPath + "\\BrinoNex.log";

                // Line breaks are written percent-encoded as %0D%0A so they survive inside the
                // mail URI and command-line arguments.
                var emailBody = "%0D%0A____________________________________________%0D%0A" +
                             $"EvdaBex Streaming Version: {FileVersionInfo.GetVersionInfo(location).ProductVersion}%0D%0A" +
                             $"Windows Version: {Environment.OSVersion} %0D%0A" +
                             $"Account: {vm.Model.CurrentUser.Email} %0D%0A";

                try
                {
                    // Uses the executable of the first running process named OUTLOOK; when none is
                    // running, indexing the empty array throws and control moves to the mailto
                    // fallback.
                    var outlookProcess = new Process
                    {
                        StartInfo =
                        {
                            FileName = $"\"{Process.GetProcessesByName("OUTLOOK")[0].Modules[0].FileName}\"", // '"' + path + '"'
                            Arguments =
                                $" /c ipm.note /m \"{$"support@helpdesk.example&subject=SC Windows client issue&body={emailBody}"}\" /a \"{logFile}\""
                        }
                    };

                    outlookProcess.Start();
                }
                catch (Exception e0)
                {
                    // Logged at Debug only, because the mailto fallback below still gets a chance.
                    logger.Debug("Failed to use Outlook process: " + e0.Message);

                    try
                    {
                        // A mailto URI passed to Process.Start is opened by whatever handler the
                        // shell has registered for it.
                        Process.Start(
                            "mailto:support@helpdesk.example?subject=SC Windows client issue&body=" +
                            emailBody);
                    }
                    catch (Exception e1)
                    {
                        logger.Debug("Failed to use mailto process: " + e1.Message);
                        // Reached only when both ways failed; the message asks the user to write
                        // to support by hand.
                        MessageBox.Create(
                                "Please open Outlook or Gmail or similar e-mail client and send your questions or feedback to support@helpdesk.example.",
                                "We can't find an e-mail client to use to contact support", "", false)
                            .ShowDialog();
                    }
                }
            });

            var showLogsFolder = new MenuItem("Show Logs Folder", (sender, args) =>
            {
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.mainMenuClick, AnalyticsMgr.Label.Logs);
                openLogsFolder();
            });

            var helpForUse = new MenuItem("Recommendations for Use", (sender, args) =>
            {
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.mainMenuClick, AnalyticsMgr.Label.Onboarding);
                showRecommendationsForUse();
            });
                // Shared by the privacy and terms handlers, which capture it and download the icon
                // to this path alongside the pages.
                string iconFile = Path.Combine(Paths.SCAppDataPath, "book-icon.png");
            var streamingHelp = new MenuItem("Streaming Help", (sender, args) =>
            {
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.mainMenuClick, AnalyticsMgr.Label.Help);
                showHelpWindow();
            });

            var help = new MenuItem("Help");
            help.MenuItems.AddRange(new[] { 
                support,
                showLogsFolder,
                helpForUse,
                streamingHelp
            });

            var updates = new MenuItem("Check for Updates", (sender, args) =>
            {
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.mainMenuClick, AnalyticsMgr.Label.Update);
                // While the upgrade service is in the Ready or Downloading state, the click does
                // nothing and no new check starts.
                if (UpgradeService.Instance.State == UpgradeStates.Ready || UpgradeService.Instance.State == UpgradeStates.Downloading) return;
                UpgradeService.Instance.CheckForUpdates();
            });

            var privacy = new MenuItem("Privacy Policy", (sender, args) =>
            {
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.mainMenuClick, AnalyticsMgr.Label.PrivacyPolicy);
                try
                {
                    String privacyResourcePath = Path.Combine(Paths.SCAppDataPath, "Privacy_Policy.html");
                    String touResourcePath = Path.Combine(Paths.SCAppDataPath, "Terms_of_Service.html");
                    // When online, all three files are downloaded again over the local copies;
                    // offline, whatever copy was saved earlier is shown.
                    if (Utils.HaveInternet())
                    {
                        Utils.DownloadFile("https://downloads.example/win-help/Terms_of_Service.html", touResourcePath);
                        Utils.DownloadFile("https://downloads.example/win-help/Privacy_Policy.html", privacyResourcePath);
                        Utils.DownloadFile("https://downloads.example/win-help/book-icon.png", iconFile);
                    }

                    // Path.Combine returns its second argument unchanged when that argument is
                    // already rooted, so this opens the absolute privacy file path.
                    ShowNavigationWindow(Path.Combine(Paths.SCAppDataPath, privacyResourcePath));
                } catch (Exception ex)
                {
                    string msg = "Failed to show online version of Privacy Policy. ";
                    logger.Error(ex, msg);
                    MessageBox.Create(msg, "Please verify your connection to internet.", "", false).ShowDialog();
                }

            });

            var terms = new MenuItem("Terms and Conditions", (sender, args) =>
            {
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.mainMenuClick, AnalyticsMgr.Label.TermsAndConditions);
                try
                {
                    // Downloads the same three files as the privacy handler, so either page can
                    // link to the other offline.
                    String privacyResourcePath = Path.Combine(Paths.SCAppDataPath, "Privacy_Policy.html");
                    String touResourcePath = Path.Combine(Paths.SCAppDataPath, "Terms_of_Service.html");
                    if (Utils.HaveInternet())
                    {
                        Utils.DownloadFile("https://downloads.example/win-help/Terms_of_Service.html", touResourcePath);
                        Utils.DownloadFile("https://downloads.example/win-help/Privacy_Policy.html", privacyResourcePath);
                        Utils.DownloadFile("https://downloads.example/win-help/book-icon.png", iconFile);
                    }

                    ShowNavigationWindow(touResourcePath);
                } catch (Exception ex)
                {
                    string msg = "Failed to show online version of Terms and Conditions. ";
                    logger.Error(ex, msg);
                    MessageBox.Create(msg, "Please verify your connection to internet.", "", false).ShowDialog();
                }
            });

            var about = new MenuItem("About EvdaBex");
            about.MenuItems.AddRange(new[] {
                updates,
                privacy,
                terms
            });

            var appExit = new MenuItem("Quit", (sender, args) =>
            {
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.mainMenuClick, AnalyticsMgr.Label.Quit);
                // Logs out before shutting the application down.
                _viewModel.Model.Logout(false, true);

                Application.Current.Shutdown();
            });

            // The context menu shows these items in this order from top to bottom.
            m_notifyIcon.ContextMenu = new ContextMenu(new[]
            {
                appName,
                account,
                configure,
                help,
                about,
                appExit
            });
        }
        /// <summary>
        /// Shows a local file in the shared navigation window, creating the window only when none
        /// is open; setting Source on an existing window navigates it to the new page.
        /// </summary>
        private void ShowNavigationWindow(string uri)
        {
            // The path must be absolute; a relative path makes the Uri constructor throw, and the
            // callers' catch blocks handle that.
            var address = new Uri(uri, UriKind.Absolute);

            if (navigationWindow == null)
            {
                navigationWindow = new NavigationWindow();
                navigationWindow.Closed += (c, d) =>
                {
                    navigationWindow = null;
                };
            }
            navigationWindow.Source = address;
            navigationWindow.Show();
        }
        public void showRecommendationsForUse()
        {
            // The watched flag is saved before the carousel opens, so it is stored even if the
            // carousel is closed at once.
            _viewModel.Model.CurrentUser.OnBoardingWatched = true;

            _viewModel.Model.Storage.SaveUserSettings(_viewModel.Model.CurrentUser.ConvertToScUser());

            if (_carouselViewModel == null)
            {
                analyticsMgr.SendScreen(AnalyticsMgr.Screen.onboarding_screen);
                _carouselViewModel = new ViewModels.CarouselViewModel();

                // The field is cleared right after this call returns, so it marks the carousel
                // only while Show is running.
                _viewModel.Show(_carouselViewModel, true, WindowStartupLocation.CenterOwner);

                _carouselViewModel = null;
            }
            else
            {
                _carouselViewModel.BringChildToFront();
            }
        }
        /// <summary>
        /// Shows the help page in the navigation window, refreshed from the server when online; on
        /// any failure it reports the error and opens a local help window instead.
        /// </summary>
        public void showHelpWindow()
        {
            //Scale the help windows
            uint dpiX, dpiY;
            ScreenExtensions.GetDpi(System.Windows.Forms.Screen.PrimaryScreen, DpiType.Effective, out dpiX, out dpiY);
            // Effective DPI divided by the 96 DPI baseline gives the scale factor between device
            // pixels and WPF units; for example 144 DPI gives 1.5.
            var dpiScaling = new Tuple<double, double>(dpiX / 96d, dpiY / 96d);
            
            string iconFile = Path.Combine(Paths.SCAppDataPath, "book-icon.png");
            try
            {
                // Offline, the copy of index.html saved by an earlier download is shown.
                String resourcePath = Path.Combine(Paths.SCAppDataPath, "index.html");
                if (Utils.HaveInternet())
                {
                    Utils.DownloadFile("https://downloads.example/win-help/index.html", resourcePath);
                    Utils.DownloadFile("https://downloads.example/win-help/book-icon.png", iconFile);
                }

                ShowNavigationWindow(resourcePath);

            } catch (Exception ex)
            {
                string msg = "Failed to show online version of Help. ";
                logger.Error(ex, msg);
                MessageBox.Create(msg, "Please verify your connection to internet.", "", false).ShowDialog();

                // Fallback only: a modal local help window, opened once and brought forward if
                // already open.
                if (_helpWindow == null)
                {
                    _helpWindow = new HelpWindow {Top = 50};
                    // Converts the screen width from device pixels to WPF units before centring;
                    // at 1920 pixels and scale 1.5 the width is 1280, so an 800-wide window gets
                    // Left 240.
                    _helpWindow.Left = (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width /dpiScaling.Item1 -
                                        _helpWindow.Width) / 2;
                    _helpWindow.ShowDialog();
                    _helpWindow = null;
                }
                else
                {
                    _helpWindow.Topmost = true;
                    _helpWindow.Topmost = false;
                }
            }
            

        }
        public void showSetupWizard()
        {
            // The flag is saved before the wizard is shown, like the onboarding flag.
            _viewModel.Model.CurrentUser.WizardShown = true;

            _viewModel.Model.Storage.SaveUserSettings(_viewModel.Model.CurrentUser.ConvertToScUser());
            
            // A wizard that was closed is replaced by a new one, because the field still holds the
            // old window object.
            if (_wizardWindow == null || _wizardWindow.closed)
            {
                _wizardWindow = new WizardWindow(_viewModel);
                _wizardWindow.Show();
            }
            else
            {
                _wizardWindow.Topmost = true;
                _wizardWindow.Topmost = false;
            }
        }

        /// <summary>
        /// Forwards an APO type to the wizard if one was ever created; otherwise the call does
        /// nothing.
        /// </summary>
        public void updateWizard(string apoType)
        {
            if (_wizardWindow != null)
                _wizardWindow.updateWithAPO(apoType);
        }

        /// <summary>
        /// Forwards the result of enabling processing to the wizard; does nothing when no wizard
        /// was created.
        /// </summary>
        public void updateWizard(bool enableProcessingResult)
        {
            if (_wizardWindow != null)
                _wizardWindow.updateWithResult(enableProcessingResult);
        }

        /// <summary>
        /// Launches or focuses the SelectDevices helper; static, so it needs no window instance,
        /// and all failures are logged instead of thrown.
        /// </summary>
        public static void RunSelectDevices(string arg)
        {
            try
            {
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.mainMenuClick, AnalyticsMgr.Label.SelectDevices);
                Process process = new Process();
                process.StartInfo = new ProcessStartInfo("SelectDevices.exe");
                // The runas verb asks the shell to start the helper with elevation.
                process.StartInfo.Verb = "runas";

                // Without an argument, an already running helper is focused instead of starting a
                // second copy.
                if (string.IsNullOrEmpty(arg))
                {
                    Process[] processes = new Process[0];

                    try
                    {
                        // If the lookup fails, the array stays empty and the helper is launched
                        // normally.
                        processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(process.StartInfo.FileName));
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "failed to get all running BrinoNex.exe processes");
                    }

                    foreach (Process currentProcess in processes)
                    {
                        // Only the first match is focused, because the return leaves the method
                        // after it.
                        SetForegroundWindow(currentProcess.MainWindowHandle);
                        return;
                    }
                }
                else
                {
                    logger.Debug("Starting SelectDevices with argument: " + arg);
                    // With an argument, a new helper process always starts, whether or not one is
                    // running.
                    process.StartInfo.Arguments = arg;
                }

                process.Start();
            }
            catch (Exception ex)
            {
                // This also catches the start failing, for example when the elevation prompt is
                // declined.
                logger.Error(ex, "Exception at starting SelectDevices.exe process from menu.");
            }
        }

        private void openLogsFolder()
        {

            // An empty path shows a notice below and the app data folder is opened instead.
            var path = Common.SolutionEnvironment.Paths.GetLogFilePath();

            if (string.IsNullOrEmpty(path))
            {
                MessageBox.Create("FilePath: " + path, "Logs file is not yet created", "", false).ShowDialog();
            }

            var s = Common.SolutionEnvironment.Paths.SCAppDataPath;

            // Keeps the folder part of the log path, for example "C:\x\BrinoNex.log" becomes
            // "C:\x". An index of 0 would leave an empty folder, so it is excluded.
            var last = string.IsNullOrEmpty(path) ? -1 : path.LastIndexOf("\\");
            if (last > 0)
            {
                s = path.Substring(0, last);
            }

            // A folder is opened only if it exists; otherwise the method does nothing more.
            if (Directory.Exists(s))
            {
                // Opening a folder path with the shell open verb shows it in the system file
                // browser.
                var startInfo = new ProcessStartInfo
                {
                    FileName = s,
                    UseShellExecute = true,
                    Verb = "open"
                };

                Process.Start(startInfo);
            }
        }

        /// <summary>
        /// Recomputes all ten curves: the first five follow the slider thumbs and the "_2" ones
        /// follow the view model values; each reads only layout and values, so their order does not
        /// matter.
        /// </summary>
        private void Recalculate()
        {
            CalculateBezier1();
            CalculateBezier2();
            CalculateBezier3();
            CalculateBezier4();
            CalculateBezier5();

            CalculateBezier1_2();
            CalculateBezier2_2();
            CalculateBezier3_2();
            CalculateBezier4_2();
            CalculateBezier5_2();
        }

        /// <summary>
        /// Login is retried only after the window has first rendered, and on a background thread so
        /// the window stays responsive; the await resumes on the UI thread afterwards.
        /// </summary>
        private async void Window_ContentRendered(object sender, EventArgs e)
        {
            await Task.Run(() =>
            {
                _viewModel.Model.RetryLogin();
            });
        }

        /// <summary>
        /// Curve endpoints depend on element sizes, so every resize recomputes them.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Recalculate();
        }

        /// <summary>
        /// Limits an int to a range given as doubles, truncating the bound when it applies; for
        /// example 120 with a maximum of 100 gives 100, and -5 with a minimum of 0 gives 0.
        /// </summary>
        private int Clamp(int value, double min, double max)
        {
            if (value < min) return (int)min;
            if (value > max) return (int)max;
            return value;
        }

        /// <summary>
        /// Draws the first thumb curve, from the left edge at half the height of the element named
        /// Parent to the first slider's thumb.
        /// </summary>
        private void CalculateBezier1()
        {
            // Handlers can run before the slider exists, while the XAML is still loading, so the
            // method returns early then.
            if (Right_Slider1 == null) return;
            var pathGeometry = Bezier1.Data as PathGeometry;
            foreach (var pathFigure in pathGeometry.Figures)
                foreach (var segment in pathFigure.Segments)
                {
                    var bezier = segment as BezierSegment;
                    pathFigure.StartPoint = new Point(0, (Parent.ActualHeight * 0.5d));

                    bezier.Point3 = GetThumbPoint(Right_Slider1);
                    // Both control points share the middle X and sit a quarter of the vertical
                    // rise in from each end, giving a smooth S between the points. For example,
                    // from (0,100) to (80,40): middleX is 40, offsetY is -15, Point1 is (40,85) and
                    // Point2 is (40,55).
                    var middleX = (pathFigure.StartPoint.X + bezier.Point3.X) * 0.5d;
                    var offsetY = (bezier.Point3.Y - pathFigure.StartPoint.Y) * 0.25d;
                    bezier.Point1 = new Point(middleX, pathFigure.StartPoint.Y + offsetY);
                    bezier.Point2 = new Point(middleX, bezier.Point3.Y - offsetY);
                }
        }

        /// <summary>
        /// Same start as CalculateBezier1, but the end height comes from the view model value
        /// instead of the slider.
        /// </summary>
        private void CalculateBezier1_2()
        {
            if (Right_Slider1 == null) return;
            var pathGeometry = Bezier1_2.Data as PathGeometry;
            foreach (var pathFigure in pathGeometry.Figures)
                foreach (var segment in pathFigure.Segments)
                {
                    var bezier = segment as BezierSegment;
                    pathFigure.StartPoint = new Point(0, (Parent.ActualHeight * 0.5d));

                    // The value is clamped into the slider's range, divided by Maximum and flipped
                    // because Y grows downward; with Maximum 100, height 200 and value 25, Y is (1
                    // - 0.25) * 200 = 150.
                    bezier.Point3 = new Point(GetThumbPoint(Right_Slider1).X,
                        (1 - Clamp(_viewModel.RichPinchedOther, Right_Slider1.Minimum, Right_Slider1.Maximum) /
                         Right_Slider1.Maximum) *
                        Right_Slider1.ActualHeight);
                    var middleX = (pathFigure.StartPoint.X + bezier.Point3.X) * 0.5d;
                    var offsetY = (bezier.Point3.Y - pathFigure.StartPoint.Y) * 0.25d;
                    bezier.Point1 = new Point(middleX, pathFigure.StartPoint.Y + offsetY);
                    bezier.Point2 = new Point(middleX, bezier.Point3.Y - offsetY);
                }
        }

        /// <summary>
        /// Joins the first and second thumbs, using the same control-point rule as
        /// CalculateBezier1.
        /// </summary>
        private void CalculateBezier2()
        {
            if (Right_Slider2 == null) return;
            var pathGeometry = Bezier2.Data as PathGeometry;
            foreach (var pathFigure in pathGeometry.Figures)
                foreach (var segment in pathFigure.Segments)
                {
                    var bezier = segment as BezierSegment;
                    pathFigure.StartPoint = GetThumbPoint(Right_Slider1);
                    bezier.Point3 = GetThumbPoint(Right_Slider2);

                    var middleX = (pathFigure.StartPoint.X + bezier.Point3.X) * 0.5d;
                    var offsetY = (bezier.Point3.Y - pathFigure.StartPoint.Y) * 0.25d;
                    bezier.Point1 = new Point(middleX, pathFigure.StartPoint.Y + offsetY);
                    bezier.Point2 = new Point(middleX, bezier.Point3.Y - offsetY);
                }
        }

        /// <summary>
        /// Starts exactly where CalculateBezier1_2 ends, so the value curves form one continuous
        /// line across the sliders.
        /// </summary>
        private void CalculateBezier2_2()
        {
            if (Right_Slider2 == null) return;
            var pathGeometry = Bezier2_2.Data as PathGeometry;
            foreach (var pathFigure in pathGeometry.Figures)
                foreach (var segment in pathFigure.Segments)
                {
                    var bezier = segment as BezierSegment;
                    pathFigure.StartPoint = new Point(GetThumbPoint(Right_Slider1).X,
                        (1 - Clamp(_viewModel.RichPinchedOther, Right_Slider1.Minimum, Right_Slider1.Maximum) /
                         Right_Slider1.Maximum) *
                        Right_Slider1.ActualHeight);
                    bezier.Point3 = new Point(GetThumbPoint(Right_Slider2).X,
                        (1 - Clamp(_viewModel.VowelsOther, Right_Slider2.Minimum, Right_Slider2.Maximum) /
                         Right_Slider2.Maximum) *
                        Right_Slider2.ActualHeight);

                    var middleX = (pathFigure.StartPoint.X + bezier.Point3.X) * 0.5d;
                    var offsetY = (bezier.Point3.Y - pathFigure.StartPoint.Y) * 0.25d;
                    bezier.Point1 = new Point(middleX, pathFigure.StartPoint.Y + offsetY);
                    bezier.Point2 = new Point(middleX, bezier.Point3.Y - offsetY);
                }
        }

        /// <summary>
        /// Joins the second and third thumbs.
        /// </summary>
        private void CalculateBezier3()
        {
            if (Right_Slider3 == null) return;
            var pathGeometry = Bezier3.Data as PathGeometry;
            foreach (var pathFigure in pathGeometry.Figures)
                foreach (var segment in pathFigure.Segments)
                {
                    var bezier = segment as BezierSegment;
                    pathFigure.StartPoint = GetThumbPoint(Right_Slider2);
                    bezier.Point3 = GetThumbPoint(Right_Slider3);

                    var middleX = (pathFigure.StartPoint.X + bezier.Point3.X) * 0.5d;
                    var offsetY = (bezier.Point3.Y - pathFigure.StartPoint.Y) * 0.25d;
                    bezier.Point1 = new Point(middleX, pathFigure.StartPoint.Y + offsetY);
                    bezier.Point2 = new Point(middleX, bezier.Point3.Y - offsetY);
                }
        }

        /// <summary>
        /// Joins the second and third sliders at the heights given by the vowel and consonant
        /// values.
        /// </summary>
        private void CalculateBezier3_2()
        {
            if (Right_Slider3 == null) return;
            var pathGeometry = Bezier3_2.Data as PathGeometry;
            foreach (var pathFigure in pathGeometry.Figures)
                foreach (var segment in pathFigure.Segments)
                {
                    var bezier = segment as BezierSegment;
                    pathFigure.StartPoint = new Point(GetThumbPoint(Right_Slider2).X,
                        (1 - Clamp(_viewModel.VowelsOther, Right_Slider2.Minimum, Right_Slider2.Maximum) /
                         Right_Slider2.Maximum) *
                        Right_Slider2.ActualHeight);
                    bezier.Point3 = new Point(GetThumbPoint(Right_Slider3).X,
                        (1 - Clamp(_viewModel.ConsonantsOther, Right_Slider3.Minimum, Right_Slider3.Maximum) /
                         Right_Slider3.Maximum) *
                        Right_Slider3.ActualHeight);

                    var middleX = (pathFigure.StartPoint.X + bezier.Point3.X) * 0.5d;
                    var offsetY = (bezier.Point3.Y - pathFigure.StartPoint.Y) * 0.25d;
                    bezier.Point1 = new Point(middleX, pathFigure.StartPoint.Y + offsetY);
                    bezier.Point2 = new Point(middleX, bezier.Point3.Y - offsetY);
                }
        }

        /// <summary>
        /// Joins the third and fourth thumbs.
        /// </summary>
        private void CalculateBezier4()
        {
            if (Right_Slider4 == null) return;
            var pathGeometry = Bezier4.Data as PathGeometry;
            foreach (var pathFigure in pathGeometry.Figures)
                foreach (var segment in pathFigure.Segments)
                {
                    var bezier = segment as BezierSegment;
                    pathFigure.StartPoint = GetThumbPoint(Right_Slider3);
                    bezier.Point3 = GetThumbPoint(Right_Slider4);

                    var middleX = (pathFigure.StartPoint.X + bezier.Point3.X) * 0.5d;
                    var offsetY = (bezier.Point3.Y - pathFigure.StartPoint.Y) * 0.25d;
                    bezier.Point1 = new Point(middleX, pathFigure.StartPoint.Y + offsetY);
                    bezier.Point2 = new Point(middleX, bezier.Point3.Y - offsetY);
                }
        }

        /// <summary>
        /// Joins the third and fourth sliders at the consonant and sharp-muffled value heights.
        /// </summary>
        private void CalculateBezier4_2()
        {
            if (Right_Slider4 == null) return;
            var pathGeometry = Bezier4_2.Data as PathGeometry;
            foreach (var pathFigure in pathGeometry.Figures)
                foreach (var segment in pathFigure.Segments)
                {
                    var bezier = segment as BezierSegment;
                    pathFigure.StartPoint = new Point(GetThumbPoint(Right_Slider3).X,
                        (1 - Clamp(_viewModel.ConsonantsOther, Right_Slider3.Minimum, Right_Slider3.Maximum) /
                         Right_Slider3.Maximum) *
                        Right_Slider3.ActualHeight);
                    bezier.Point3 = new Point(GetThumbPoint(Right_Slider4).X,
                        (1 - Clamp(_viewModel.SharpMuffledOther, Right_Slider4.Minimum, Right_Slider4.Maximum) /
                         Right_Slider4.Maximum) *
                        Right_Slider4.ActualHeight);

                    var middleX = (pathFigure.StartPoint.X + bezier.Point3.X) * 0.5d;
                    var offsetY = (bezier.Point3.Y - pathFigure.StartPoint.Y) * 0.25d;
                    bezier.Point1 = new Point(middleX, pathFigure.StartPoint.Y + offsetY);
                    bezier.Point2 = new Point(middleX, bezier.Point3.Y - offsetY);
                }
        }

        /// <summary>
        /// Closes the thumb chain at the right edge, at half the height of the element named
        /// Parent; only the fourth slider is read, so only it is checked.
        /// </summary>
        private void CalculateBezier5()
        {
            if (Right_Slider4 == null) return;
            var pathGeometry = Bezier5.Data as PathGeometry;
            foreach (var pathFigure in pathGeometry.Figures)
                foreach (var segment in pathFigure.Segments)
                {
                    var bezier = segment as BezierSegment;
                    pathFigure.StartPoint = GetThumbPoint(Right_Slider4);
                    bezier.Point3 = new Point(Parent.ActualWidth, (Parent.ActualHeight * 0.5d));

                    var middleX = (pathFigure.StartPoint.X + bezier.Point3.X) * 0.5d;
                    var offsetY = (bezier.Point3.Y - pathFigure.StartPoint.Y) * 0.25d;
                    bezier.Point1 = new Point(middleX, pathFigure.StartPoint.Y + offsetY);
                    bezier.Point2 = new Point(middleX, bezier.Point3.Y - offsetY);
                }
        }

        /// <summary>
        /// Closes the value chain at the same right-edge point as CalculateBezier5.
        /// </summary>
        private void CalculateBezier5_2()
        {
            if (Right_Slider4 == null) return;
            var pathGeometry = Bezier5_2.Data as PathGeometry;
            foreach (var pathFigure in pathGeometry.Figures)
                foreach (var segment in pathFigure.Segments)
                {
                    var bezier = segment as BezierSegment;
                    pathFigure.StartPoint = new Point(GetThumbPoint(Right_Slider4).X,
                        (1 - Clamp(_viewModel.SharpMuffledOther, Right_Slider4.Minimum, Right_Slider4.Maximum) /
                         Right_Slider4.Maximum) *
                        Right_Slider4.ActualHeight);
                    bezier.Point3 = new Point(Parent.ActualWidth, (Parent.ActualHeight * 0.5d));

                    var middleX = (pathFigure.StartPoint.X + bezier.Point3.X) * 0.5d;
                    var offsetY = (bezier.Point3.Y - pathFigure.StartPoint.Y) * 0.25d;
                    bezier.Point1 = new Point(middleX, pathFigure.StartPoint.Y + offsetY);
                    bezier.Point2 = new Point(middleX, bezier.Point3.Y - offsetY);
                }
        }

        #region Events

        /// <summary>
        /// A slider's thumb is the shared end of the two curves on either side of it, so exactly
        /// those curves, in both sets, are recomputed.
        /// </summary>
        private void Right_Slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CalculateBezier1();
            CalculateBezier2();

            CalculateBezier1_2();
            CalculateBezier2_2();
        }

        private void Right_Slider2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CalculateBezier2();
            CalculateBezier3();

            CalculateBezier2_2();
            CalculateBezier3_2();
        }

        private void Right_Slider3_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CalculateBezier3();
            CalculateBezier4();

            CalculateBezier3_2();
            CalculateBezier4_2();
        }

        private void Right_Slider4_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CalculateBezier4();
            CalculateBezier5();

            CalculateBezier4_2();
            CalculateBezier5_2();
        }

        /// <summary>
        /// Returns the thumb centre in the coordinates of the slider's visual parent: X is the
        /// slider's left offset plus half its width, and Y maps the value onto its height with the
        /// maximum at the top; at offset 40, width 20, value 75, Maximum 100 and height 200 it
        /// gives (50, 50).
        /// </summary>
        private Point GetThumbPoint(Slider slider)
        {
            var relativeTo = VisualTreeHelper.GetParent(slider) as UIElement;
            var x = slider.TranslatePoint(new Point(0, 0), relativeTo).X + (slider.ActualWidth * 0.5d);
            var y = (1 - slider.Value / slider.Maximum) * slider.ActualHeight;
            return new Point(x, y);
        }

        /// <summary>
        /// Recomputes the curves for the newly shown tab, marks the selected tab header with a
        /// check and sets the channel; tabs with other names only trigger the recomputation.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var tabControl = sender as TabControl;
            var tabItem = tabControl.SelectedItem as TabItem;

            Recalculate();

            switch (tabItem.Name)
            {
                case "Left":
                    {
                        Left.Header = "Left ✓";
                        Right.Header = "Right";
                        _viewModel.ChannelType = ChannelType.Left;
                        break;
                    }

                case "Right":
                    {
                        Left.Header = "Left";
                        Right.Header = "Right ✓";
                        _viewModel.ChannelType = ChannelType.Right;
                        break;
                    }
            }
        }

        /// <summary>
        /// Alt presses need no action here; the lock toggles when the key is released.
        /// </summary>
        private void WindowKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.SystemKey)
            {
                case Key.LeftAlt:
                    break;
                case Key.RightAlt:
                    break;
            }
        }

        /// <summary>
        /// Alt arrives as a system key, so SystemKey is checked instead of Key.
        /// </summary>
        private void WindowKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.SystemKey)
            {
                case Key.LeftAlt:
                case Key.RightAlt:
                    {
                        // Each Alt release flips the shared lock flag and tells the view model the
                        // new state.
                        AreChannelsLocked = !AreChannelsLocked;
                        if (AreChannelsLocked)
                            _viewModel.LockPressFunc();
                        else
                            _viewModel.LockUnPressFunc();
                        break;
                    }
            }
        }

        /// <summary>
        /// Only reports the click; the channel itself changes in TabControl_SelectionChanged.
        /// </summary>
        private void Left_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.switchClick, AnalyticsMgr.Label.Left);
        }

        private void Right_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.switchClick, AnalyticsMgr.Label.Right);
        }

        private void MainWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        /// <summary>
        /// Hides the window to the tray instead of leaving it visible.
        /// </summary>
        private void MainWindow_OnClosing(object sender, EventArgs e)
        {
            HideMainWindow();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Topmost is raised and dropped around Show so the window comes to the front without
        /// staying pinned, and the state is restored from minimized.
        /// </summary>
        public void ShowMainWindow()
        {
            Topmost = true;
            Show();
            WindowState = WindowState.Normal;
            Topmost = false;
        }

        /// <summary>
        /// Minimizes before hiding, so ShowMainWindow has a minimized state to restore.
        /// </summary>
        public void HideMainWindow()
        {
            WindowState = WindowState.Minimized;
            Hide();
        }

        /// <summary>
        /// The icon is hidden before disposal so it leaves the tray at once; nothing happens when
        /// no icon was created.
        /// </summary>
        public void DisposeNotifyIcon()
        {
            if (m_notifyIcon != null)
            {
                m_notifyIcon.Visible = false;
                m_notifyIcon.Dispose();
            }
        }

        /// <summary>
        /// After a page finishes loading in a WebBrowser, adds a script whose error handler returns
        /// true, which stops the page's script errors from being reported.
        /// </summary>
        public void Browser_OnLoadCompleted(object sender, NavigationEventArgs e)
        {
            var wb = sender as System.Windows.Controls.WebBrowser;

            if ((wb == null) || (wb.Document == null)) return;

            // The document is a COM object, so its DOM members are reached through dynamic.
            dynamic document = wb.Document;

            // Pages that are not fully loaded yet are skipped.
            if (document.readyState != "complete") return;

            dynamic headElement = document.head;
            dynamic scriptElement = document.createElement("script");
            scriptElement.type = "text/javascript";
            scriptElement.text = @"window.onerror = function(msg,url,line){return true;}";
            headElement.appendChild(scriptElement);
        }

        #endregion

        /// <summary>
        /// Measures the text in the profile combo box's font family, style, weight, stretch and
        /// size at a pixels-per-dip of 1, returning its width and height.
        /// </summary>
        public Size MeasureString(string candidate)
        {
            var formattedText = new FormattedText(
                candidate,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(this.ProfileComboBox.FontFamily, this.ProfileComboBox.FontStyle, this.ProfileComboBox.FontWeight, this.ProfileComboBox.FontStretch),
                this.ProfileComboBox.FontSize,
                Brushes.Black, new NumberSubstitution(), 1);

            return new Size(formattedText.Width, formattedText.Height);
        }
    }
}
