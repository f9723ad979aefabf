/*
 * Reports app usage to Google Analytics through one shared AnalyticsMgr instance, turning enum
 * values into the strings sent as event categories, actions, labels, screen names and timing
 * variables. Every hit carries the same app fields plus a client id built once from hardware and
 * user details of the machine. Events and screen views pass a shared on/off flag that
 * SuppressEvents turns off and AllowSendingEvents turns back on after a delay, while user timings
 * skip that flag. Slider reports run on their own threads and are thinned to one per 500 ms burst.
 * Usage-duration events also stamp a time that IsUsageDurationValid later checks reported
 * durations against.
 */
using DeviceId;
using GoogleAnalyticsTracker.Core;
using GoogleAnalyticsTracker.Core.Interface;
using GoogleAnalyticsTracker.Core.TrackerParameters;
using GoogleAnalyticsTracker.Simple;
using System;
using System.Reflection;
using System.Threading;

namespace analytics
{
    public class AnalyticsMgr
    {
        /// <summary>
        /// Sent with ToString, so the member names themselves are the category strings.
        /// </summary>
        public enum Category
        {
            appEvent,
            interaction,
            timing
        }
        /// <summary>
        /// Sent through GetDescription: only usageDuration has a Description, so it goes out as
        /// "Usage Duration" and every other member as its own name.
        /// </summary>
        public enum Action
        {
            sliderMove,
            [Description("Usage Duration")]
            usageDuration,
            selectorChange,
            menuClick,
            buttonClick,
            automatic,
            outputDeviceChange,
            switchClick,
            mainMenuClick
        }

        /// <summary>
        /// Sent through GetDescription, so the Description text, not the member name, is what the
        /// report shows; NotSet goes out as an empty label.
        /// </summary>
        public enum Label
        {
            [Description("")]
            NotSet,
            [Description("Pinched Slider Left")]
            PinchedSliderLeft,
            [Description("Pinched Slider Right")]
            PinchedSliderRight,
            [Description("Vowels Slider Left")]
            VowelsSliderLeft,
            [Description("Vowels Slider Right")]
            VowelsSliderRight,
            [Description("Muffled Slider Left")]
            MuffledSliderLeft,
            [Description("Muffled Slider Right")]
            MuffledSliderRight,
            [Description("Fullness Slider Right")]
            FullnessSliderRight,
            [Description("Fullness Slider Left")]
            FullnessSliderLeft,
            [Description("Consonants Slider Left")]
            ConsonantsSliderLeft,
            [Description("Consonants Slider Right")]
            ConsonantsSliderRight,
            [Description("Comfort Slider Left")]
            ComfortSliderLeft,
            [Description("Comfort Slider Right")]
            ComfortSliderRight,
            [Description("Boost Slider Left")]
            BoostSliderLeft,
            [Description("Boost Slider Right")]
            BoostSliderRight,
            [Description("Transparency Slider")]
            TransparencySlider,
            [Description("Channels Lock")]
            ChannelsLock,
            [Description("Left")]
            Left,
            [Description("Right")]
            Right,
            [Description("Log In")]
            LogIn,
            [Description("Log Out")]
            LogOut,
            [Description("Facebook Login")]
            FacebookLogin,
            [Description("Login Success")]
            LoginSuccess,
            [Description("Login Failed")]
            LoginFailed,
            [Description("Create Account")]
            CreateAccount,
            [Description("Add Profile")]
            AddProfile,
            [Description("Add Profile Success")]
            AddProfileSuccess,
            [Description("Delete Profile")]
            DeleteProfile,
            [Description("Refresh Profiles")]
            RefreshProfiles,
            [Description("Preferences")]
            Preferences,
            [Description("Quit")]
            Quit,
            [Description("Onboarding")]
            Onboarding,
            [Description("Setup Wizard")]
            SetupWizard,
            [Description("Play Store Link")]
            GooglePlayStoreLink,
            [Description("iTunes Link")]
            ITunesLink,
            [Description("Start Application")]
            StartApplication,
            [Description("Problem")]
            Problem,
            [Description("Subscribe")]
            Subscribe,
            [Description("Help")]
            Help,
            [Description("Check For Updates")]
            Update,
            [Description("Feedback")]
            Feedback,
            [Description("Profile Selector")]
            ProfileSelector,
            [Description("Start at Login")]
            StartAtLogin,
            [Description("Remember Me")]
            RememberMe,
            [Description("Adjust Sound")]
            AdjustSound,
            [Description("Forgot Password")]
            ForgotPassword,
            [Description("Facebook Login Failed")]
            FacebookLoginFailed,
            [Description("Facebook Login Success")]
            FacebookLoginSuccess,
            [Description("Password Reset Failed")]
            PasswordResetFailed,
            [Description("Password Reset Success")]
            PasswordResetSuccess,
            [Description("Add Profile Failed")]
            AddProfileFailed,
            [Description("Add Profile Success")]
            AddProfiletSuccess,
            [Description("Delete  Profile Failed")]
            DeleteProfileFailed,
            [Description("Delete  Profile Success")]
            DeleteProfiletSuccess,
            [Description("Logs")]
            Logs,
            [Description("System Volume Slider")]
            SystemVolumeSlider,
            [Description("Privacy Policy")]
            PrivacyPolicy,
            [Description("TERMS & CONDITIONS")]
            TermsAndConditions,
            [Description("Apply Device Settings")]
            ApplyDeviceSettings,
            // ------ errors
            [Description("Unhandled Exception")]
            UnhandledException,
            // ------- Win
            [Description("EvdaBex Win")]
            BrinoNex,
            [Description("Select Devices")]
            SelectDevices,
            [Description("Restart Audio Service")]
            RestartAudioSrv,
            // ------- Output selector
            [Description("Output Selector")]
            OutputSelector,
            [Description("Built-in Output")]
            BuiltInOutput,
            [Description("MacBook Pro Speakers")]
            MacBookProSpeakers,
            [Description("MacBook Air Speakers")]
            MacBookAirSpeakers,
            [Description("AirPods 3000")]
            AirPods3000
        }
        /// <summary>
        /// SendScreen sends these member names unchanged as screen names.
        /// </summary>
        public enum Screen
        {
            main_screen,
            devices_screen,
            login_screen,
            store_links_screen,
            subscription_screen,
            preferences_screen,
            onboarding_screen,
            setup_wizard_screen,
            menu_bar_hint_screen,
            controls_screen
        }
        /// <summary>
        /// SendUserTiming sends these by name as the timing variable.
        /// </summary>
        public enum SessionTracking
        {
            appSession,
            usageSession
        }
        /// <summary>
        /// GetDescription reads Text back by reflection; a member without this attribute falls back
        /// to its own name.
        /// </summary>
        private class Description : Attribute
        {
            public string Text;
            public Description(string text)
            {
                Text = text;
            }
        }
        /// <summary>
        /// Shared by all send methods and disposed by Clean; nothing here replaces it afterwards.
        /// </summary>
        private SimpleTracker tracker;
        private const string trackingID = "UA-000000000-0";
        private const string appName = "CALLAREL WIN";
        /// <summary>
        /// Stays null until SetAppVersion runs, and the same holds for userID until SetUserDetails;
        /// hits built before then carry those nulls.
        /// </summary>
        private string appVersion;
        private string userID;
        private string email;
        /// <summary>
        /// Set once in the constructor and sent as ClientId on every hit, so one machine and user
        /// keep one id across events.
        /// </summary>
        private readonly string deviceId;
        /// <summary>
        /// Built eagerly when the class is first used, so the tracker and device id exist before
        /// any caller asks for them.
        /// </summary>
        private static AnalyticsMgr instance = new AnalyticsMgr();
        public static AnalyticsMgr getInstance()
        {
            return instance;
        }
        /// <summary>
        /// Read by SendEvent and SendScreen only; SendUserTiming ignores it.
        /// </summary>
        private bool _sendEvents = true;
        /// <summary>Counts SuppressEvents calls, so a resume only ends the suppression it followed.</summary>
        private int _suppressions;
        /// <summary>
        /// One delay serves two purposes: how long a slider report waits before sending, and how
        /// long events stay off after AllowSendingEvents.
        /// </summary>
        private int _sendSliderDelay = 500;
        /// <summary>
        /// Starts at construction time, so the first duration check measures from app start until a
        /// usageDuration event resets it.
        /// </summary>
        private DateTime lastUsageDurationTimestamp = DateTime.Now;

        private AnalyticsMgr()
        {
            string platform = System.Environment.OSVersion.Platform.ToString();
            string version = System.Environment.OSVersion.Version.ToString();
            string versionString = System.Environment.OSVersion.VersionString;

            // instantiate a tracker with the simple constructor
            tracker = new SimpleTracker(trackingID, new AnalyticsSession(), new SimpleTrackerEnvironment(platform, version, versionString));

            // Chains user name, machine name, OS version, processor, motherboard serial, system
            // drive serial and system UUID, so a change in any of them gives a new client id.
            deviceId = new DeviceIdBuilder().AddUserName().AddMachineName().AddOSVersion().AddProcessorId().AddMotherboardSerialNumber().AddSystemDriveSerialNumber().AddSystemUUID().ToString();
        }
        public void SetAppVersion(string version) {
            appVersion = version;
        }
        public void SetUserDetails(string userID, string email)
        {
            this.userID = userID;
            this.email = email;
        }
        /// <summary>
        /// Each call starts a thread; the first takes the lock on this instance and holds it while
        /// sleeping 500 ms, and calls arriving meanwhile fail TryEnter and are dropped. Example:
        /// moves at 0, 100 and 300 ms send one event near 500 ms with the label from the 0 ms call;
        /// a move at 600 ms starts a new round.
        /// </summary>
        public void SendSliderMove(Label label)
        {
            Thread thread = new Thread(() =>
            {
                if (Monitor.TryEnter(this))
                {
                    try
                    {
                        // The send happens after the wait, so it sees the suppression flag as it
                        // stands 500 ms later, not at the moment of the move.
                        Thread.Sleep(_sendSliderDelay);
                        SendEvent(Category.interaction, Action.sliderMove, label);
                    }
                    finally
                    {
                        // Releasing in finally keeps a throwing send from leaving the lock held,
                        // which would block every later slider report.
                        Monitor.Exit(this);
                    }
                }
            });
            thread.Start();
        }

        private static string GetDescription(Enum en)
        {
            // Looks up the enum member by its name string; a value with no named member gives an
            // empty array and falls through to the name string.
            MemberInfo[] memInfo = en.GetType().GetMember(en.ToString());
            if (memInfo != null && memInfo.Length > 0)
            {
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(Description), false);
                if (attrs != null && attrs.Length > 0)
                {
                    return ((Description)attrs[0]).Text;
                }
            }
            // Fallback when no Description is attached, e.g. Action.sliderMove gives "sliderMove".
            return en.ToString();
        }

        /// <summary>
        /// Each call bumps the counter so a delayed resume already in flight can tell it has been
        /// overtaken.
        /// </summary>
        public void SuppressEvents()
        {
            _suppressions++;
            _sendEvents = false;
        }
        public void AllowSendingEvents()
        {
            // Snapshot of the counter checked after the delay. Example: Suppress makes the count
            // 1, Allow captures 1, another Suppress within 500 ms makes it 2, so the thread sees 1
            // differ from 2 and leaves events off. Two Suppress calls followed by one Allow
            // capture 2, and that single Allow does turn events back on.
            var suppression = _suppressions;
            Thread thread = new Thread(() =>
            {
                // Events stay suppressed for one slider delay after resuming. Anything sent in
                // those 500 ms is still discarded, including a slider report that is already
                // waiting. A suppression in the meantime keeps them suppressed.
                Thread.Sleep(_sendSliderDelay);
                if (suppression == _suppressions)
                    _sendEvents = true;
            });
            thread.Start();
        }
        public void SendEvent(Category category, Action action, Label label, int value = 1)
        {
            // The timestamp is updated before the suppression check, so a suppressed
            // usage-duration event still resets the window IsUsageDurationValid measures.
            if (action.Equals(Action.usageDuration))
            {
                lastUsageDurationTimestamp = DateTime.Now;
            }

            if (!_sendEvents)
            {
                return;
            }

            // Category goes out by name while action and label go through GetDescription; userID
            // fills both UserId and the first custom dimension.
            var eventTracking = new EventTracking
            {
                Category = category.ToString(),
                Action = GetDescription(action),
                Label = GetDescription(label),
                Value = value,
                ApplicationName = appName,
                ApplicationId = trackingID,
                ApplicationVersion = appVersion,
                UserId = userID,
                ClientId = deviceId,
                CustomDimension1 = userID,
                ApplicationInstallerId = "",
            };

            // The returned task is not awaited, so the caller continues at once and a failure in
            // sending does not reach it.
            tracker.TrackAsync(eventTracking);
        }
        public void SendScreen(Screen screen)
        {
            if (!_sendEvents)
            {
                return;
            }

            var screenviewTracking = new ScreenviewTracking
            {
                ScreenName = screen.ToString(),
                ApplicationName = appName,
                ApplicationId = trackingID,
                ApplicationVersion = appVersion,
                UserId = userID,
                ClientId = deviceId,
                CustomDimension1 = userID,
                ApplicationInstallerId = "",
            };

            tracker.TrackAsync(screenviewTracking);
        }
        /// <summary>
        /// Unlike SendEvent and SendScreen, this sends even while events are suppressed; the
        /// category is always "timing" and value is passed through as the timing.
        /// </summary>
        public void SendUserTiming(SessionTracking timingVariable, Label label, long value)
        {
            var userTimingsTracking = new UserTimings
            {
                UserTimingCategory = Category.timing.ToString(),
                UserTimingVariable = timingVariable.ToString(),
                UserTimingTime = value,
                UserTimingLabel = GetDescription(label),
                UserAgent = appName,
                UserLanguage = "",
                DocumentTitle = "",
                DocumentLocationUrl = "",
                DocumentHostName = "",
                ApplicationName = appName,
                ApplicationId = trackingID,
                ApplicationVersion = appVersion,
                UserId = userID,
                ClientId = deviceId,
                CustomDimension1 = userID,
                ApplicationInstallerId = "",
            };

            tracker.TrackAsync(userTimingsTracking);
        }
        /// <summary>
        /// Disposes the shared tracker; no method here creates another, so it ends sending for the
        /// whole singleton.
        /// </summary>
        public void Clean()
        {
            tracker.Dispose();
        }
        /// <summary>
        /// Returns false when value exceeds the time since the last usageDuration event by more
        /// than 10 s, treating value as milliseconds to match TotalMilliseconds. Example: last
        /// event 60 s ago and value 75000 give a limit of 65000, above 60000, so false; value 70000
        /// gives 60000, not above, so true.
        /// </summary>
        public bool IsUsageDurationValid(int value)
        {
            DateTime now = DateTime.Now;

            int maxAllowedDurationInMs = value - 10000;
            int actualDurationInMs = Convert.ToInt32(now.Subtract(lastUsageDurationTimestamp).TotalMilliseconds);

            if (maxAllowedDurationInMs > actualDurationInMs)
            {
                return false;
            }

            return true;
        }
    }
}
