/*
 * Serves as the main window's view model over a SessionManager, which it creates and starts in its
 * constructor. It turns the session's state into boolean flags for binding, and opens the login,
 * subscription, profile, problem and upgrade dialogs according to that state. It exposes the
 * current profile's per-channel sliders for whichever channel is selected; when the channels are
 * locked, a change is mirrored to the other channel. It also ties a system-volume slider to the
 * default audio render device through NAudio, rebinding when the default device changes or the
 * audio service restarts. Model events are relayed as PropertyChanged so the bindings refresh.
 */
using Microsoft.Win32;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using NLog;
using BrinoNex.Common.Models;
using BrinoNex.Common.Mvvm;
using BrinoNex.Common.SolutionEnvironment;
using BrinoNex.Models;
using BrinoNex.Services;
using BrinoNex.Views;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using analytics;
using Screen = System.Windows.Forms.Screen;
using MessageBox = BrinoNex.Views.MessageBox;

namespace BrinoNex.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// This client provides the device enumerator and the default-device-changed event used to
        /// rebind the volume control.
        /// </summary>
        private AudioServiceNotificationClient devicesNotificationClient;

        /// <summary>
        /// Created in the constructor; every state, profile and parameter property below reads
        /// through it.
        /// </summary>
        public readonly SessionManager Model;

        private bool _lockPress;

        /// <summary>
        /// The current default render endpoint. It is replaced only inside
        /// tryUpdatingVolumeControls under _defaultDeviceLock, and it stays null if setup failed,
        /// in which case the volume setter does nothing.
        /// </summary>
        public MMDevice _defaultDevice;
        private readonly object _defaultDeviceLock = new object();

        public ICommand ShowHelpCommand { get; }

        public ICommand LoginSubscribeCommand { get; }

        public ICommand ProblemCommand { get; }

        public ICommand ToggleLockCommand { get; }

        public ICommand AddProfileCommand { get; }

        public ICommand DeleteProfileCommand { get; }

        public ICommand UpgradeCommand { get; }

        public SessionStates State
        {
            get { return Model.State; }
        }

        /// <summary>
        /// The collection itself is owned by Model; the setter swaps Model's collection and
        /// notifies only when a different instance is assigned.
        /// </summary>
        public ObservableCollection<Profile> Profiles
        {
            get { return Model.Profiles; }
            set
            {
                if (Profiles != value)
                {
                    Model.Profiles = value;
                    RaisePropertyChanged("Profiles");
                }
            }
        }

        public Profile CurrentProfile
        {
            get { return Model.CurrentProfile; }
            set
            {
                // A real change is reported to analytics and applied through
                // Model.SetCurrentProfile before the binding is notified.
                if (CurrentProfile != value)
                {
                    analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction,
                                     AnalyticsMgr.Action.selectorChange,
                                     AnalyticsMgr.Label.ProfileSelector);
                    Model.SetCurrentProfile(value);
                    RaisePropertyChanged("CurrentProfile");
                }
            }
        }

        public bool StateLogin
        {
            // Stays false during a login attempt even when the state is Login, so login controls
            // hide while the attempt runs.
            get { return LoginProgress != LoginProgress.InProgress && Model.State == SessionStates.Login; }
        }

        public bool StateSubscribe
        {
            get { return Model.State == SessionStates.Subscribe; }
        }

        public bool StateReady
        {
            get { return Model.State == SessionStates.Ready; }
        }

        public bool StateProblem
        {
            get { return Model.State == SessionStates.Problem; }
        }

        public bool StateReadyOffline
        {
            // True in either Ready or Offline, for controls that work with or without a
            // connection.
            get { return Model.State == SessionStates.Ready || Model.State == SessionStates.Offline; }
        }

        public bool StateOffline
        {
            get { return Model.State == SessionStates.Offline; }
        }

        public bool LockPress
        {
            get { return _lockPress; }
            set
            {
                if (_lockPress != value)
                {
                    _lockPress = value;
                    RaisePropertyChanged("LockPress");
                }
            }
        }

        public bool ShadowState
        {
            get
            {
                // True when there is no session state yet or the session is in Problem.
                return State == SessionStates.None || StateProblem ;
            }
        }

        public bool IsAudioProcessed
        {
            get
            {
                return Model.IsAudioProcessed;
            }
        }

        public UpgradeStates UpgradeState { get { return UpgradeService.Instance.State; } }

        public bool IsLoginInProgress
        {
            get { return LoginProgress == BrinoNex.Models.LoginProgress.InProgress; }
        }
        /// <summary>
        /// Cached master volume scalar, normally 0..1. It is read back from the device on rebind
        /// and on every volume notification.
        /// </summary>
        private float mSystemVolume;
        public float SystemVolume
        {
            get
            {
                //try getting the System Settings Volume.
                //if undone or error occured - return 0f so as to 
                //Set the slider to Zero on Start.
                try
                {
                    return mSystemVolume;
                }
                catch
                {
                    return 0f;
                }
            }

            // The analytics slider event is sent before the device check, so it is recorded even
            // when no device is bound.
            set
            {
                if (SystemVolume == value)
                {
                    return;
                }
                analytics.AnalyticsMgr.getInstance().SendSliderMove(analytics.AnalyticsMgr.Label.SystemVolumeSlider);

                if (_defaultDevice == null)
                {
                    return;
                }

                // The device gets a value clamped to float.Epsilon..1. For example, 0 becomes
                // float.Epsilon and 1.2 becomes 1. The cache below keeps the value as given.
                if (value < float.Epsilon)
                {
                    _defaultDevice.AudioEndpointVolume.MasterVolumeLevelScalar = float.Epsilon;
                }
                else if (value > 1.0)
                {
                    _defaultDevice.AudioEndpointVolume.MasterVolumeLevelScalar = 1.0f;
                }
                else
                {
                    _defaultDevice.AudioEndpointVolume.MasterVolumeLevelScalar = value;
                }

                mSystemVolume = value;

                RaisePropertyChanged("SystemVolume");
            }
        }

        private ChannelType mChannelType;

        /// <summary>
        /// Switching channel calls _model_OnStateChanged to re-raise every bound property, so the
        /// sliders show the newly selected channel's values.
        /// </summary>
        public ChannelType ChannelType
        {
            get { return mChannelType; }
            set
            {
                if (mChannelType != value)
                {
                    mChannelType = value;
                    _model_OnStateChanged();
                    RaisePropertyChanged("ChannelType");
                }
            }
        }

        private ChannelType OtherChannelType
        {
            // Every value other than Left maps to Left, so this is the opposite side of a
            // two-channel pair.
            get { return (ChannelType == ChannelType.Left) ? ChannelType.Right : ChannelType.Left; }
        }

        private bool _isMaximized;

        public bool IsMaximized
        {
            get { return _isMaximized; }
            set
            {
                if (_isMaximized != value)
                {
                    _isMaximized = value;
                    RaisePropertyChanged("IsMaximized");
                }
            }
        }

        private double _normalWidth;

        public double NormalWidth
        {
            get { return _normalWidth; }
            set
            {
                if (_normalWidth != value)
                {
                    _normalWidth = value;
                    RaisePropertyChanged("NormalWidth");
                }
            }
        }

        private double _normalLeft;

        public double NormalLeft
        {
            get { return _normalLeft; }
            set
            {
                if (_normalLeft != value)
                {
                    _normalLeft = value;
                    RaisePropertyChanged("NormalLeft");
                }
            }
        }

        /// <summary>
        /// Reads and writes the current profile's field for the selected channel, so a
        /// CurrentProfile must be set. Vowels, Consonants and SharpMuffled below follow exactly the
        /// same pattern on their own fields.
        /// </summary>
        public int RichPinched
        {
            get { return (ChannelType == ChannelType.Left) ? CurrentProfile.RichPinchedLeft : CurrentProfile.RichPinchedRight; }
            set
            {
                if (RichPinched != value)
                {
                    if (ChannelType == ChannelType.Left)
                    {
                        // When locked, the other channel shifts by the same amount. For example,
                        // left 10 and right 14, with left set to 13, gives right 14 + 3 = 17,
                        // keeping the 4-point gap.
                        if (LockPress)
                        {
                            int old = CurrentProfile.RichPinchedLeft;
                            CurrentProfile.RichPinchedRight += (value - old);
                        }
                        CurrentProfile.RichPinchedLeft = value;
                        analytics.AnalyticsMgr.getInstance().SendSliderMove(analytics.AnalyticsMgr.Label.PinchedSliderLeft);
                    }
                    else
                    {
                        if (LockPress)
                        {
                            int old = CurrentProfile.RichPinchedRight;
                            CurrentProfile.RichPinchedLeft += (value - old);
                        }
                        CurrentProfile.RichPinchedRight = value;
                        analytics.AnalyticsMgr.getInstance().SendSliderMove(analytics.AnalyticsMgr.Label.PinchedSliderRight);
                    }
                    // The other channel is pushed to the model first, using its already updated
                    // value, and then the selected channel.
                    if (LockPress)
                    {
                        Model.ChangeParameter(ParameterType.RichPinched, OtherChannelType, RichPinchedOther);
                    }
                    Model.ChangeParameter(ParameterType.RichPinched, ChannelType, value);
                    RaisePropertyChanged("RichPinched");
                }
            }
        }

        /// <summary>
        /// Reads the channel opposite the selected one; the lock logic above uses it to send the
        /// shifted value.
        /// </summary>
        public int RichPinchedOther
        {
            get { return (ChannelType == ChannelType.Right) ? CurrentProfile.RichPinchedLeft : CurrentProfile.RichPinchedRight; }
        }

        /// <summary>
        /// Same lock-and-shift and push order as RichPinched, using the Vowels fields and analytics
        /// labels.
        /// </summary>
        public int Vowels
        {
            get { return (ChannelType == ChannelType.Left) ? CurrentProfile.VowelsLeft : CurrentProfile.VowelsRight; }
            set
            {
                if (Vowels != value)
                {
                    if (ChannelType == ChannelType.Left)
                    {
                        if (LockPress)
                        {
                            int old = CurrentProfile.VowelsLeft;
                            CurrentProfile.VowelsRight += (value - old);
                        }
                        CurrentProfile.VowelsLeft = value;
                        analytics.AnalyticsMgr.getInstance().SendSliderMove(analytics.AnalyticsMgr.Label.VowelsSliderLeft);
                    }
                    else
                    {
                        if (LockPress)
                        {
                            int old = CurrentProfile.VowelsRight;
                            CurrentProfile.VowelsLeft += (value - old);
                        }
                        CurrentProfile.VowelsRight = value;
                        analytics.AnalyticsMgr.getInstance().SendSliderMove(analytics.AnalyticsMgr.Label.VowelsSliderRight);
                    }
                    if (LockPress)
                    {
                        Model.ChangeParameter(ParameterType.Vowels, OtherChannelType, VowelsOther);
                    }
                    Model.ChangeParameter(ParameterType.Vowels, ChannelType, value);
                    RaisePropertyChanged("Vowels");
                }
            }
        }

        public int VowelsOther
        {
            get { return (ChannelType == ChannelType.Right) ? CurrentProfile.VowelsLeft : CurrentProfile.VowelsRight; }
        }

        /// <summary>
        /// Same lock-and-shift and push order as RichPinched, using the Consonants fields.
        /// </summary>
        public int Consonants
        {
            get { return (ChannelType == ChannelType.Left) ? CurrentProfile.ConsonantsLeft : CurrentProfile.ConsonantsRight; }
            set
            {
                if (Consonants != value)
                {
                    if (ChannelType == ChannelType.Left)
                    {
                        if (LockPress)
                        {
                            int old = CurrentProfile.ConsonantsLeft;
                            CurrentProfile.ConsonantsRight += (value - old);
                        }
                        CurrentProfile.ConsonantsLeft = value;
                        analytics.AnalyticsMgr.getInstance().SendSliderMove(analytics.AnalyticsMgr.Label.ConsonantsSliderLeft);
                    }
                    else
                    {
                        if (LockPress)
                        {
                            int old = CurrentProfile.ConsonantsRight;
                            CurrentProfile.ConsonantsLeft += (value - old);
                        }
                        CurrentProfile.ConsonantsRight = value;
                        analytics.AnalyticsMgr.getInstance().SendSliderMove(analytics.AnalyticsMgr.Label.ConsonantsSliderRight);
                    }
                    if (LockPress)
                    {
                        Model.ChangeParameter(ParameterType.Consonants, OtherChannelType, ConsonantsOther);
                    }
                    Model.ChangeParameter(ParameterType.Consonants, ChannelType, value);
                    RaisePropertyChanged("Consonants");
                }
            }
        }

        public int ConsonantsOther
        {
            get { return (ChannelType == ChannelType.Right) ? CurrentProfile.ConsonantsLeft : CurrentProfile.ConsonantsRight; }
        }

        /// <summary>
        /// Same pattern again, using the SharpMuffleds fields and the muffled slider labels.
        /// </summary>
        public int SharpMuffled
        {
            get { return (ChannelType == ChannelType.Left) ? CurrentProfile.SharpMuffledsLeft : CurrentProfile.SharpMuffledsRight; }
            set
            {
                if (SharpMuffled != value)
                {
                    if (ChannelType == ChannelType.Left)
                    {
                        if (LockPress)
                        {
                            int old = CurrentProfile.SharpMuffledsLeft;
                            CurrentProfile.SharpMuffledsRight += (value - old);
                        }
                        CurrentProfile.SharpMuffledsLeft = value;
                        analytics.AnalyticsMgr.getInstance().SendSliderMove(analytics.AnalyticsMgr.Label.MuffledSliderLeft);
                    }
                    else
                    {
                        if (LockPress)
                        {
                            int old = CurrentProfile.SharpMuffledsRight;
                            CurrentProfile.SharpMuffledsLeft += (value - old);
                        }
                        CurrentProfile.SharpMuffledsRight = value;
                        analytics.AnalyticsMgr.getInstance().SendSliderMove(analytics.AnalyticsMgr.Label.MuffledSliderRight);
                    }
                    if (LockPress)
                    {
                        Model.ChangeParameter(ParameterType.SharpMuffleds, OtherChannelType, SharpMuffledOther);
                    }
                    Model.ChangeParameter(ParameterType.SharpMuffleds, ChannelType, value);
                    RaisePropertyChanged("SharpMuffled");
                }
            }
        }

        public int SharpMuffledOther
        {
            get { return (ChannelType == ChannelType.Right) ? CurrentProfile.SharpMuffledsLeft : CurrentProfile.SharpMuffledsRight; }
        }

        /// <summary>
        /// Reads through Model.CurrentUser. The constructor re-raises it whenever Model reports a
        /// transparency change.
        /// </summary>
        public double Transparency { get { return Model.CurrentUser.Transparency; } }

        public LoginProgress LoginProgress
        {
            get
            {
                return Model.LoginProgress;
            }
        }

        AnalyticsMgr analyticsMgr = AnalyticsMgr.getInstance();
        /// <summary>
        /// Started first thing in the constructor; FinalizeClosing stops it and reports the elapsed
        /// time as the session length.
        /// </summary>
        Stopwatch appSessionWatch = new Stopwatch();
        /// <summary>
        /// Runs worker_MonitorAudiosrvRestart off the UI thread for the life of the process.
        /// </summary>
        BackgroundWorker worker = new BackgroundWorker();

        public MainViewModel()
        {
            appSessionWatch.Start();

            // Audio setup failures are logged and the constructor goes on, leaving _defaultDevice
            // possibly null; the session model is still created below.
            try
            {
                devicesNotificationClient = new AudioServiceNotificationClient();
                InitializeSystemVolume();
                // The worker is started only after the first device bind, and it then keeps
                // waiting for audio service restarts.
                worker.DoWork += worker_MonitorAudiosrvRestart;
                worker.RunWorkerAsync();
                // Each change of the default device rebinds the volume control, and may show the
                // "not found" message.
                devicesNotificationClient.OnDefaultDeviceChangedEvent += () => { InitializeSystemVolume(); };
            }
            catch (Exception exc)
            {
                logger.Error(exc, "Failed to register device notification client");
            }

            Model = new SessionManager();
            Model.TransparencyChanged += (tr) =>
            {
                RaisePropertyChanged("Transparency");
            };
            Model.LoginProgressChanged += (lsc) =>
            {
                RaisePropertyChanged("IsLoginInProgress");
            };
            // Profile's static model reference is set before Model.Initialize, so profiles built
            // during initialization can already use it.
            Profile._model = Model;
            Model.Initialize();

            Views.ScreenExtensions.GetDpi(Screen.PrimaryScreen,
                                                     Views.DpiType.Effective,
                                                     out uint dpiX,
                                                     out uint dpiY);
            var dpiScaling = new Tuple<double,double>(dpiX / 96.0, dpiY / 96.0);
            // The tips dialog opens modally with its default placement.
            ShowHelpCommand = new Command(o =>
            {
                var wind = new TipsWindow();
                wind.ShowDialog();
            });

            // Acts only in Login or Subscribe state; in any other state a click does nothing.
            LoginSubscribeCommand = new Command(o =>
            {
                switch (State)
                {
                    case SessionStates.Login:
                        {
                            analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction,
                                     AnalyticsMgr.Action.buttonClick,
                                     AnalyticsMgr.Label.LogIn);

                            analyticsMgr.SendScreen(AnalyticsMgr.Screen.login_screen);
                            var loginChoice = new LoginChoicesWindow(new LoginChoicesViewModel(Model));
                            loginChoice.ShowDialog();
                            // Runs after the modal login dialog closes, whatever its outcome, and
                            // applies saved settings for the current user id when storage returns
                            // any.
                            var settings = Model.Storage.TryToRestoreUserSettings(Model.CurrentUser.Id);
                            if (settings != null)
                            {
                                Model.CurrentUser.UpdateUserDetails(settings);
                            }
                            break;
                        }
                    case SessionStates.Subscribe:
                        {
                            analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction,
                                 AnalyticsMgr.Action.buttonClick,
                                 AnalyticsMgr.Label.Subscribe);

                            // The subscription is checked first. A window opens only when the
                            // check fails: an offline notice if the check left the state Offline,
                            // otherwise the subscribe window.
                            if (!Model.CheckSubscriptionAndLoad(true))
                            {
                                if (State == SessionStates.Offline)
                                {
                                    MessageBox.Create("Please connect to Internet to be able to verify Subscription. ", ActionResult.NoInternetConnection, "", false).ShowDialog();
                                }
                                else
                                {
                                    analyticsMgr.SendScreen(AnalyticsMgr.Screen.subscription_screen);
                                    // The subscribe and problem windows take their Top and Left
                                    // from raw pixel bounds, with no DPI division.
                                    var subscp = new SubscribeWindow(Model.CurrentUser.Email, Model.CurrentUser.Id) { Top = Screen.PrimaryScreen.Bounds.Height / 2 };
                                    subscp.Left = (Screen.PrimaryScreen.Bounds.Width - subscp.Width) / 2;
                                    subscp.ShowDialog();
                                }
            }
                            break;
                        }
                }
            });
            ProblemCommand = new Command(o =>
            {
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction,
                                 AnalyticsMgr.Action.buttonClick,
                                 AnalyticsMgr.Label.Problem);
                var problemWindow = new ProblemWindow() { Top = Screen.PrimaryScreen.Bounds.Height / 2 };
                problemWindow.Left = (Screen.PrimaryScreen.Bounds.Width - problemWindow.Width) / 2;
                problemWindow.ShowDialog();
            });
            ToggleLockCommand = new Command(o =>
            {
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction,
                                AnalyticsMgr.Action.buttonClick,
                                AnalyticsMgr.Label.ChannelsLock);

                // The lock flag lives as a static on MainWindow; after toggling it, LockPress is
                // set to match, and the slider setters read LockPress.
                MainWindow.AreChannelsLocked = !MainWindow.AreChannelsLocked;
                if (MainWindow.AreChannelsLocked)
                {
                    LockPressFunc();
                }
                else
                {
                    LockUnPressFunc();
                }

            });
            AddProfileCommand = new Command(o =>
            {
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction,
                                 AnalyticsMgr.Action.buttonClick,
                                 AnalyticsMgr.Label.AddProfile);

                // Saving needs the Ready state; Offline gets a connection notice and every other
                // state gets the login-and-subscription message.
                switch (Model.State)
                {
                    case SessionStates.Offline:
                        {
                            MessageBox.Create("Please connect to Internet to be able to Save Profile.", ActionResult.NoInternetConnection).ShowDialog();
                        }
                        break;
                    case SessionStates.Ready:
                        {
                            // Like the login dialogs but half-way down: 2160 pixels at scale 1.5
                            // gives Top = 720. Left centres the window in the scaled width, so
                            // 3840 / 1.5 = 2560, and with a 400-wide window (2560 − 400) / 2 =
                            // 1080.
                            var addWnd = new AddProfile(Model) { Top = Screen.PrimaryScreen.Bounds.Height / (2 * dpiScaling.Item2) };
                            addWnd.Left = (Screen.PrimaryScreen.Bounds.Width / dpiScaling.Item1 - addWnd.Width) / 2;
                            addWnd.ShowDialog();
                        }
                        break;
                    default:
                        {
                            MessageBox.Create("You must be logged in and have a subscription in order to Save Profile.", "Save Profile failed").ShowDialog();
                        }
                        break;
                }
            });
            DeleteProfileCommand = new Command(o =>
            {
                    analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction,
                                     AnalyticsMgr.Action.buttonClick,
                                     AnalyticsMgr.Label.DeleteProfile);
                // Same state rules as adding a profile: Offline warns, Ready opens the
                // confirmation view, and any other state refuses.
                switch (Model.State)
                {
                    case SessionStates.Offline:
                        {
                            MessageBox.Create("Please connect to Internet to be able to Delete Profile.", ActionResult.NoInternetConnection).ShowDialog();
                        }
                        break;
                    case SessionStates.Ready:
                        {
                            var deleteWnd = new DeleteProfileConfirmationView(Model) { Top = Screen.PrimaryScreen.Bounds.Height / (2 * dpiScaling.Item2) };
                            deleteWnd.Left = (Screen.PrimaryScreen.Bounds.Width / dpiScaling.Item1 - deleteWnd.Width) / 2;
                            deleteWnd.ShowDialog();
                        }
                        break;
                    default:
                        {
                            MessageBox.Create("You must be logged in and have a subscription in order to Delete Profile.", "Delete Profile failed").ShowDialog();
                        }
                        break;
                }
            });
            // With an upgrade available, a Yes/Cancel dialog is shown modally and downloading
            // starts only on Yes. Failed or Loaded starts a new check. Any other state ignores the
            // click.
            UpgradeCommand = new Command((ex) =>
            {
                if (UpgradeState == UpgradeStates.UpgradeAvailable)
                {
                    var wnd = new MessageBoxViewModel("Upgrading", UpgradeService.Instance.LatestVersionInfo.GetUserMessage(), "Yes", "Cancel", false);
                    Show(wnd, true, WindowStartupLocation.CenterScreen);
                    if (wnd.DialogResult)
                    {
                        UpgradeService.Instance.DownloadAndRunUpgrade();
                    }
                }
                else if (UpgradeState == UpgradeStates.Failed || UpgradeState == UpgradeStates.Loaded)
                {
                    UpgradeService.Instance.CheckForUpdates();
                }
            });
            UpgradeService.Instance.StateChanged += () =>
            {
                // Re-raises UpgradeState so bindings re-read UpgradeService.Instance.State.
                RaisePropertyChanged("UpgradeState");
            };
            // Model handlers are attached last, after Initialize, so events raised during
            // initialization are not relayed here.
            Model.OnStateChanged += _model_OnStateChanged;
            Model.OnProfilesChanged += _model_OnProfilesChanged;
            Model.OnAudioProcessedChanged += _model_OnAudioProcessedChanged;
            Model.OnCurrentProfileChanged += _model_OnCurrentProfileChanged;

        }

        /// <summary>
        /// null means the audio service is not running yet and nothing is shown; false means
        /// binding threw, and the user is told no default device was found.
        /// </summary>
        private void InitializeSystemVolume()
        {
            bool? success = tryUpdatingVolumeControls();
            if (success == null) return;
            if (success == false)
            {
                MessageBox.Create("Please connect one and make sure it's selected as default by running mmsys.cpl or try disconnecting and connecting it back. ",
                                    "Default audio device is not found").ShowDialog();
            }
        }
        /// <summary>
        /// Blocks until the audio service restarts, rebinds the device, then calls itself to wait
        /// for the next restart. The result of the rebind is ignored here, so no message box
        /// appears from this thread.
        /// </summary>
        private void worker_MonitorAudiosrvRestart(object sender, DoWorkEventArgs e)
        {
            AudioServiceNotificationClient.WaitForAudioServiceToRestart();
            tryUpdatingVolumeControls();
            worker_MonitorAudiosrvRestart(sender, e);
        }
        /// <summary>
        /// Returns null if the audio service is down, true once a device is bound, and false if any
        /// step threw; the exception is logged.
        /// </summary>
        private bool? tryUpdatingVolumeControls()
        {
            try
            {
                if (!AudioServiceNotificationClient.IsAudioServiceRunning())
                {
                    logger.Error("Failed tryUpdatingVolumeControls: AudioService is not yet Running");
                    return null;
                }
                // The service-restart worker and the device-change notification both get here, so
                // one replaces the device at a time.
                lock (_defaultDeviceLock)
                {
                    // Detaches from the old device and releases it before it is replaced, so only
                    // the current device updates the cache.
                    if (_defaultDevice != null)
                    {
                        _defaultDevice.AudioEndpointVolume.OnVolumeNotification -= _model_OnVolumeNotification;
                        _defaultDevice.Dispose();
                        _defaultDevice = null;
                    }
                    // Takes the multimedia default render endpoint, and throws if there is none,
                    // which leads to the false result.
                    _defaultDevice = devicesNotificationClient.DeviceEnum.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                    // The cache is seeded from the new device before the notification handler is
                    // attached.
                    mSystemVolume = _defaultDevice.AudioEndpointVolume.MasterVolumeLevelScalar;
                    _defaultDevice.AudioEndpointVolume.OnVolumeNotification += _model_OnVolumeNotification;
                }
                return true;
            }
            catch (Exception exc)
            {
                logger.Error(exc, "Failed to tryUpdatingVolumeControls");
            }
            return false;
        }
        /// <summary>
        /// Called by the bound device on every volume change, including ones made outside the app;
        /// it refreshes the cache so the slider follows.
        /// </summary>
        void _model_OnVolumeNotification(AudioVolumeNotificationData data)
        {
            mSystemVolume = _defaultDevice.AudioEndpointVolume.MasterVolumeLevelScalar;
            RaisePropertyChanged("SystemVolume");
        }

        void _model_OnCurrentProfileChanged()
        {
            RaisePropertyChanged("CurrentProfile");
        }

        void _model_OnAudioProcessedChanged()
        {
            RaisePropertyChanged("IsAudioProcessed");
        }

        void _model_OnProfilesChanged()
        {
            RaisePropertyChanged("Profiles");
        }

        /// <summary>
        /// Raises every state-dependent property at once, because a state change can alter
        /// visibility, profiles and all slider values together.
        /// </summary>
        void _model_OnStateChanged()
        {
            RaisePropertyChanged("StateLogin");
            RaisePropertyChanged("StateProblem");
            RaisePropertyChanged("StateSubscribe");
            RaisePropertyChanged("StateReady");
            RaisePropertyChanged("StateReadyOffline");
            RaisePropertyChanged("StateOffline");
            RaisePropertyChanged("Profiles");
            RaisePropertyChanged("CurrentProfile");
            RaisePropertyChanged("RichPinched");
            RaisePropertyChanged("Vowels");
            RaisePropertyChanged("Consonants");
            RaisePropertyChanged("SharpMuffled");
            RaisePropertyChanged("SystemVolume");
            RaisePropertyChanged("ShadowState");
            RaisePropertyChanged("LockPress");
            RaisePropertyChanged("IsAudioProcessed");
            RaisePropertyChanged("IsLoginInProgress");

            // The setup wizard is scheduled only for a Ready session with a user id whose wizard
            // is neither shown nor completed.
            if (Model.State == SessionStates.Ready && Model.CurrentUser.Id != null && Model.CurrentUser.WizardShown == false && Model.CurrentUser.WizardCompleted == false)
            {
                // The delay continuation runs off the UI thread, so the wizard is opened through
                // the application dispatcher about one second later.
                System.Threading.Tasks.Task.Delay(1000).ContinueWith(_ => System.Windows.Application.Current.Dispatcher.Invoke(() => App.mainWindow.showSetupWizard()));
            }
        }

        public void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Always cancels the close, so closing the window never ends the app; shutdown happens
            // through FinalizeClosing.
            e.Cancel = true;
        }
        /// <summary>
        /// Ensures Model.Logout runs at most once even if FinalizeClosing is called again.
        /// </summary>
        bool _closingFinalized = false;
        public void FinalizeClosing()
        {
            if (Model != null && !_closingFinalized)
            {
                // Logs out first, then reports the session timing, then exits the process.
                Model.Logout(false, true);
                _closingFinalized = true;
            }

            if (appSessionWatch != null)
            {
                appSessionWatch.Stop();
                // Elapsed milliseconds are rounded to int. A session longer than int.MaxValue
                // milliseconds, about 24.8 days, makes Convert.ToInt32 throw an OverflowException.
                var uxtime = Convert.ToInt32(appSessionWatch.Elapsed.TotalMilliseconds);

                analyticsMgr.SendUserTiming(AnalyticsMgr.SessionTracking.appSession,
                                       AnalyticsMgr.Label.BrinoNex,
                                       uxtime);
            }
            // Ends the process with exit code 0, so code after this call never runs.
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Setting LockPress to true makes the slider setters shift the other channel along with
        /// the selected one.
        /// </summary>
        public void LockPressFunc()
        {
            LockPress = true;
            RaisePropertyChanged("LockPress");
        }
        public void LockUnPressFunc()
        {
            LockPress = false;
            RaisePropertyChanged("LockPress");
        }

        public void ShowRecommendationsForUse()
        {
            // The onboarding-watched flag is saved to storage before the carousel opens, so it
            // persists even if the carousel is closed early.
            Model.CurrentUser.OnBoardingWatched = true;
            Model.Storage.SaveUserSettings(Model.CurrentUser.ConvertToScUser());

            analyticsMgr.SendScreen(AnalyticsMgr.Screen.onboarding_screen);
            var revm = new CarouselViewModel();
            // Shown modally, centred on its owner window.
            Show(revm, true, WindowStartupLocation.CenterOwner);
        }

        private static Logger logger = LogManager.GetCurrentClassLogger();
    }
}
