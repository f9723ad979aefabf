/*
 * Runs a user's session: logging in with a password or with saved credentials, checking the
 * subscription, keeping the list of sound profiles and the current one, and tracking whether audio
 * is being processed. Initialize must run first. It builds the DspParametersService and the
 * ApoService and links them through delegates, and it hands the slider setters to a
 * SliderController so parameter changes are written back into CurrentProfile. Two dispatcher
 * timers drive background work: one logs in again with saved credentials 72 hours after a login,
 * the other polls every five seconds and retries login while the session is Offline or in Problem.
 * Every change is announced through events for the UI, and the selected profile is saved between
 * runs, encrypted for the current Windows user.
 */
using quavera;
using BrinoNex.Common.Models;
using BrinoNex.Common.Settings;
using BrinoNex.Common.SolutionEnvironment;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Timers;
using analytics;
using BrinoNex.Properties;
using Settings = BrinoNex.Properties.Settings;
using System.Security.Cryptography;
using Newtonsoft.Json;
using IO.Swagger.Model;
using Facebook;
using System.Windows.Threading;
using NLog;

namespace BrinoNex.Models
{
    public class SessionManager
    {
		private AnalyticsMgr analyticsMgr = AnalyticsMgr.getInstance();
		/// <summary>
		/// Nothing starts this timer until a login succeeds. Its Tick stops it before logging in
		/// again, and that login restarts it, so while the session stays Ready it fires about every
		/// 72 hours.
		/// </summary>
		private DispatcherTimer autoReloginTimer = new DispatcherTimer();

		/// <summary>
		/// updateUIProfiles clears and refills this collection, so Profile references taken from it
		/// before a refresh are no longer members afterwards.
		/// </summary>
		public ObservableCollection<Profile> Profiles = new ObservableCollection<Profile>();
		/// <summary>
		/// Starts as an empty Profile so the slider setters never write to null before a profile is
		/// chosen. After that it is replaced only by SetCurrentProfile.
		/// </summary>
		public Profile CurrentProfile = new Profile();

		public event Action OnStateChanged;
        public event Action<LoginProgress> LoginProgressChanged;
        public event Action OnAudioProcessedChanged;
        public event Action OnProfilesChanged;
        public event Action OnCurrentProfileChanged;
        public event Action<double> TransparencyChanged;

        private LoginProgress mLoginProgress;
        /// <summary>
        /// Both events fire only on a real change, so assigning the same value again is silent.
        /// Every change also raises OnStateChanged.
        /// </summary>
        public LoginProgress LoginProgress
        {
            get { return this.mLoginProgress; }
            set
            {
                if (this.mLoginProgress != value)
                {
                    this.mLoginProgress = value;
                    this.LoginProgressChanged?.Invoke(this.mLoginProgress);
                    this.OnStateChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Assigning State raises nothing by itself, so the code that changes it calls
        /// OnStateChanged separately.
        /// </summary>
        public SessionStates State { get; set; }

        private DspParametersService dspService; 
        private ApoService apoService;
		private SliderController sliderController;

		internal readonly SettingsStorage Storage = new SettingsStorage("");
        /// <summary>
        /// Turned on by a successful subscription check or by an offline start. Turned off by
        /// Logout and by a lost subscription. Its Tick handler checks IsEnabled again before doing
        /// anything.
        /// </summary>
        private readonly DispatcherTimer _apoActiveCheckTimer = new DispatcherTimer();

        public User CurrentUser = new User();

        /// <summary>
        /// Reads dspService, so it needs Initialize to have run first.
        /// </summary>
        public bool HasCachedCredentials
        {
            get
            {
                return this.dspService.HasSavedCredentials;
            }
        }

        /// <summary>
        /// Read only by LoginWithSavedCreds, which then marks WizardShown on the restored settings.
        /// </summary>
        public bool skipWizard = false;

        /// <summary>
        /// Changed only through setIsAudioProcessed, which also times each span of active
        /// processing.
        /// </summary>
        public bool IsAudioProcessed = false;

        /// <summary>
        /// Sets the starting state to Login with NotStarted before any service exists, then builds
        /// and wires the services. If no internet is reachable, it starts offline from cached data.
        /// Otherwise it waits in Login until Login or LoginWithSavedCreds is called.
        /// </summary>
        public void Initialize()
        {
            this.State = SessionStates.Login;
            LoginProgress = LoginProgress.NotStarted;

            dspService = new DspParametersService();
            apoService = new ApoService();
			// The two services reach each other only through these delegates. The APO service
			// pulls the current configuration from the DSP service, and the DSP service pushes
			// configurations through SetConfigurationForAll.
			apoService.GetCurrentConfiguration = dspService.GetCurrentConfiguration;
            dspService.ApplyConfiguration = apoService.SetConfigurationForAll;
			// Parameter changes flow from the controller into dspService. Values come back into
			// CurrentProfile through the Set*Slider methods below, with channel 0 as left and
			// channel 1 as right.
			sliderController = new SliderController()
			{
				UpdateConfigurationParameter = dspService.UpdateParameter,
				UpdateConfigurationParameters = dspService.UpdateParameters,
                SetBoostUiValue = SetBoostSlider,
                SetComfortUiValue = SetComfortSlider,
                SetFullnessUiValue = SetFullnessSlider,
                SetRichPinchedUiValue = SetRichPinchedSlider,
                SetConsonantsUiValue = SetConsonantsSlider,
                SetSharpMuffledUiValue = SetSharpMuffledsSlider,
                SetVowelsUiValue = SetVowelsSlider
			};
			// When the DSP service supplies a configuration, the sliders are set from it and
			// listeners are told the state changed.
			dspService.UpdateSliders = c =>
			{
				sliderController.SetConfiguration(c);
				OnStateChanged?.Invoke();
			};

			// Acts only while Ready. On a failed re-login it logs out, erasing settings and
			// stopping processing, then shows a modal dialog. That dialog blocks the UI thread
			// until it is closed.
			autoReloginTimer.Tick += (c, d) =>
            {
				if (State == SessionStates.Ready)
                {
                    dspService?.ClearHpsUserData();
					autoReloginTimer.Stop();
					var result = LoginWithSavedCreds();
					if (!result.Success)
					{
						this.Logout(true, true);
						Views.MessageBox.Create("You were automatically logged out because we could not verify your account. Connect to the internet and re-login.", "Re-login Required").ShowDialog();
					}
				}
			};
			// The timer is configured here but not started; the first successful login starts it.
			autoReloginTimer.Interval = TimeSpan.FromHours(72);
			
			// A dispatcher timer, so the check, its logins and dialogs run on the UI thread, one at a time.
			_apoActiveCheckTimer.Tick += ApoActiveCheckTimeout;
            _apoActiveCheckTimer.Interval = TimeSpan.FromMilliseconds(5000);
            
            if (!Utils.HaveInternet())
            {
                TryStartWithSavedCredentials();
            }
        }

		private static Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Always sets LoginProgress to InProgress and then End, so the UI leaves its progress view
		/// even on failure. On success it starts the re-login timer if idle, runs the subscription
		/// check with a profile load, fetches the server user, overlays cached local settings and
		/// saves the merged result. TransparencyChanged fires once inside the success branch and
		/// once more at the end.
		/// </summary>
		public ActionResult LoginWithSavedCreds()
        {
			LoginProgress = LoginProgress.InProgress;
			var result = dspService.LoginWithSavedCreds();

           if (result.Success == true) {
				if (!autoReloginTimer.IsEnabled)
				{
					autoReloginTimer.Start();
				}
				// The boolean result is ignored here. The call still moves State to Ready, Offline
				// or Subscribe, and it runs before CurrentUser is refreshed from the server.
				CheckSubscriptionAndLoad();
				CurrentUser.UpdateUserDetails(dspService.GetCurrentUser());
				analytics.AnalyticsMgr.getInstance().SetUserDetails(CurrentUser.Id, CurrentUser.Email);
				analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.automatic, AnalyticsMgr.Label.LoginSuccess);
				// Cached settings are keyed by CurrentUser.Id, so this lookup must come after the
				// user details arrive from the server.
				var cachedUserSettings = Storage.TryToRestoreUserSettings(CurrentUser.Id);
				if (cachedUserSettings != null)
				{
					// These settings come from a login with stored credentials, so RememberMe is
					// forced to true.
					cachedUserSettings.RememberMe = true;
                    if(skipWizard)
                    {
                        cachedUserSettings.WizardShown = true;
                    }
					CurrentUser.UpdateUserDetails(cachedUserSettings);
				}
				Storage.SaveUserSettings(CurrentUser.ConvertToScUser());
				TransparencyChanged?.Invoke(CurrentUser.Transparency);
			}
			LoginProgress = LoginProgress.End;
			TransparencyChanged?.Invoke(CurrentUser.Transparency);
			
			return result;
        }

		/// <summary>
		/// Needs a passing subscription check; false is passed so it does not reload profiles. It
		/// also refuses in the Offline state. It uploads the current parameters under the given
		/// name, refreshes the list and selects the entry whose ID matches the returned Id. If the
		/// upload returns null or the ID is missing after the refresh, it shows a dialog and
		/// returns false.
		/// </summary>
		public bool AddProfile(string name)
		{
            logger.Debug("AddProfile requested. Name: " + name);
            analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.buttonClick,
				AnalyticsMgr.Label.AddProfile , value: 1);
			// CheckSubscriptionAndLoad also returns true when a Ready session drops to Offline.
			// That case is then stopped by the Offline check just below.
			if (!CheckSubscriptionAndLoad(false))
				return false;

			if (State == SessionStates.Offline)
			{
				Views.MessageBox.Create("Please connect to Internet to be able to Save profile. ", ActionResult.NoInternetConnection).ShowDialog();
				return false;
			}
			DspParameters newProfile = dspService.UploadDspParameters(name);
			if (newProfile != null)
			{
				updateUIProfiles();
				bool found = false;
                foreach (var profile in Profiles)
                {
                    // IDs are compared as strings: the Profile.ID against the text form of the
                    // returned Id.
                    if (profile.ID.Equals(newProfile.Id.ToString()))
                    {
                        SetCurrentProfile(profile);
                        analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.automatic,
                                AnalyticsMgr.Label.AddProfileSuccess, value: 1);
                        found = true;
                        break;
                    }
                }
                logger.Debug("AddProfile was successfull. Name: " + newProfile.Name + " ID: " + newProfile.Id.ToString());
                if (found == false)
                {
                    logger.Error("Added profile wasn't found on server. Name: " + newProfile.Name + " ID: " + newProfile.Id.ToString());
                    analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.automatic,
                            AnalyticsMgr.Label.AddProfileFailed, value: 1);
                    Views.MessageBox.Create("Failed to save profile: " + newProfile.Name).ShowDialog();
                    return false;
                }
				return true;
			}
            analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.automatic,
                        AnalyticsMgr.Label.AddProfileFailed, value: 1);
            Views.MessageBox.Create("Failed to Add profile: " + name).ShowDialog();
			return false;
		}

		public bool DeleteCurrentProfile()
		{
            // The ID is captured first because updateProfiles may replace CurrentProfile. The log
            // lines after the delete therefore print the newly selected profile's name.
            string id = CurrentProfile.ID;
            logger.Debug("DeleteCurrentProfile requested. Name: " + CurrentProfile.Name + "  ID: " + id);
            analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.buttonClick,
                AnalyticsMgr.Label.DeleteProfile, value: 1);
            if (!CheckSubscriptionAndLoad(false))
				return false;

			if (State == SessionStates.Offline)
			{
				Views.MessageBox.Create("Please connect to Internet to be able to Delete profile. ", ActionResult.NoInternetConnection).ShowDialog();
				return false;
			}
			var res = dspService.DeleteCurrentProfile();
			if (res.Success)
			{
				// Reloads the list and selects the saved, default or first profile.
				updateProfiles();
                logger.Debug("Successfully deleted profile:" + id + " selected profile: " + CurrentProfile.Name);
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.automatic,
                        AnalyticsMgr.Label.DeleteProfiletSuccess, value: 1);
                return true;
			}
            logger.Debug("DeleteCurrentProfile failed:" + id + " selected profile: " + CurrentProfile.Name);
            analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.automatic,
                        AnalyticsMgr.Label.DeleteProfileFailed, value: 1);
            Views.MessageBox.Create(res.ErrorMessageText, res.ErrorHeader).ShowDialog();

            return false;
		}



		/// <summary>
		/// Runs the refresh on the UI dispatcher with a blocking Invoke, because the collection is
		/// bound to the UI. Listeners can observe the collection empty between Clear and the
		/// refill. OnProfilesChanged fires only after the refill is complete.
		/// </summary>
		private void updateUIProfiles()
		{
            System.Windows.Application.Current.Dispatcher.Invoke(
            new Action(() => {
			var profiles = dspService.GetGenericDspParameters();
                Profiles.Clear();
				foreach (var dspParameter in profiles)
				{
					var profile = new Models.Profile(dspParameter);
					Profiles.Add(profile);
				}
                OnProfilesChanged?.Invoke();
            }));
		}

        /// <summary>
        /// These seven callbacks share one rule: channel 0 sets the left value, channel 1 the
        /// right, and any other channel is ignored.
        /// </summary>
        public void SetBoostSlider(int channel, int value)
        {
            if (channel == 0)
                this.CurrentProfile.BoostLeft = value;
            else if (1 == channel)
                this.CurrentProfile.BoostRight = value;
        }

        public void SetComfortSlider(int channel, int value )
        {
            if (channel == 0)
                this.CurrentProfile.ComfortLeft = value;
            else if (1 == channel)
                this.CurrentProfile.ComfortRight = value;
        }

        public void SetFullnessSlider(int channel, int value)
        {
            if (channel == 0)
                this.CurrentProfile.FullnessLeft = value;
            else if (1 == channel)
                this.CurrentProfile.FullnessRight = value;
        }

        public void SetRichPinchedSlider(int channel, int value)
        {
            if (channel == 0)
                this.CurrentProfile.RichPinchedLeft = value;
            else if (1 == channel)
                this.CurrentProfile.RichPinchedRight = value;
        }
        public void SetVowelsSlider(int channel, int value)
        {
            if (channel == 0)
                this.CurrentProfile.VowelsLeft = value;
            else if (1 == channel)
                this.CurrentProfile.VowelsRight = value;
        }
        public void SetConsonantsSlider(int channel, int value)
        {
            if (channel == 0)
                this.CurrentProfile.ConsonantsLeft = value;
            else if (1 == channel)
                this.CurrentProfile.ConsonantsRight = value;
        }
        public void SetSharpMuffledsSlider(int channel, int value)
        {
            if (channel == 0)
                this.CurrentProfile.SharpMuffledsLeft = value;
            else if (1 == channel)
                this.CurrentProfile.SharpMuffledsRight = value;
        }

		/// <summary>
		/// Picks the profile in this order: the saved selection matched by ID, then an IsDefault
		/// profile, then the first entry. Example: with [A, B(default), C], a saved selection of C
		/// selects C. A saved ID that is absent selects B. With no default, A is selected. With an
		/// empty list, CurrentProfile keeps its old value.
		/// </summary>
		private void updateProfiles()
		{
			updateUIProfiles();
			if (Profiles.Count != 0)
			{
                var selectedProfile = getSelectedProfile();
				Profile defaultProfile = null;
				foreach (var profile in Profiles)
				{
					if (selectedProfile != null && profile != null && profile.ID.Equals(selectedProfile.ID))
					{
						SetCurrentProfile(profile);
						return;
					}
					// If several profiles are default, the last one seen before the loop ends
					// wins.
					if (profile.IsDefault)
					{
						defaultProfile = profile;
					}
				}
				if (defaultProfile != null)
				{
					SetCurrentProfile(defaultProfile);
					return;
				}
				SetCurrentProfile(Profiles[0]);
			}
		}

		/// <summary>
		/// Looks up the DSP parameter set with the same ID in a fresh read from the service. If
		/// none matches, nothing changes and nothing is saved. CurrentProfile and its event are
		/// updated before SetCurrentDsp validates the parameters. The selection is persisted only
		/// after they apply successfully.
		/// </summary>
		public void SetCurrentProfile(Profile profile)
		{
            if (profile == null) return;
            logger.Debug("SetCurrentProfile  with profile: " + profile.Name);
            var dspParameters = dspService.GetGenericDspParameters();
			foreach (var dspParameter in dspParameters)
			{
				if (dspParameter.Id.ToString().Equals(profile.ID))
				{
					CurrentProfile = profile;
					OnCurrentProfileChanged?.Invoke();
                    if (!dspService.SetCurrentDsp(dspParameter))
                    {
                        logger.Debug("Failed to SetCurrentDsp profile: " + profile.Name + " parameters are not valid  " + dspParameter);
                        var messageBox = Views.MessageBox.Create("This profile is corrupted and cannot be used. Please confirm deletion of profile: " + profile.Name + ".", "Failed to set profile's parameters default are applied.");
                        // Confirming removes the parameter set and runs the selection again over
                        // the remaining profiles.
                        messageBox.SetSecondButton("OK", () =>
                        {
                            dspService.RemoveDspParameters(dspParameter);
                            updateProfiles(); // set default
                            });
                        // Cancel leaves the unusable profile as CurrentProfile and does not save
                        // it as the selection.
                        messageBox.SetFirstButton("Cancel", () =>
                        {
                            return; // just return
                        });
                        messageBox.ShowDialog();
                        return;
                    }
                    saveSelectedProfile(profile);
                    break;
				}
			}
        }

        /// <summary>
        /// Starts an offline session from local data. Cached settings are looked up by the Id of
        /// the current, not yet logged-in user. With no local profiles it logs out without erasing
        /// settings but stops processing, which returns State to Login. Otherwise it enters
        /// Offline, selects a profile, turns processing on and enables the polling timer, which
        /// tries to log in once internet is back.
        /// </summary>
        public void TryStartWithSavedCredentials()
        {
            var cachedUserSettings = Storage.TryToRestoreUserSettings(CurrentUser.Id);
            if (cachedUserSettings != null)
                CurrentUser.UpdateUserDetails(cachedUserSettings);

            dspService.LoadDspParameters();
            // The ?. operator gives an int?. A null list makes the comparison below false, so it
            // is handled the same as zero profiles.
            var profilesCount = dspService.GetGenericDspParameters()?.Count;
            if (profilesCount > 0)
            {
                this.State = SessionStates.Offline;
            }
            else
            {
                this.Logout(false, true);
                return;
            }

            OnStateChanged?.Invoke();
            updateProfiles();
            if (!dspService.SwitchDspProcessing())
            {
                logger.Debug("Failed to set default profile parameters. Parameters are not valid.");
                var messageBox = Views.MessageBox.Create("This profile is corrupted and cannot be used. Please delete this profile.", "Failed to set profile's parameters default are applied.");
                messageBox.SetFirstButton("OK", ()=> {
                    return; // give user a chance to remove junk
                    });
                messageBox.ShowDialog();
            }
            // Polling is enabled even when the processing switch failed above.
            _apoActiveCheckTimer.IsEnabled = true;
        }

        /// <summary>
        /// Checks connectivity first and returns that result unchanged if offline. On a server
        /// success it loads the user, sets the analytics identity, overlays cached settings,
        /// applies the caller's RememberMe and saves. It then starts the re-login timer and runs
        /// the subscription check. It returns a new success result with empty strings; on failure
        /// it returns the service result.
        /// </summary>
        public ActionResult Login(string login, string password, string fbToken, bool rememberMe)
        {
            var result = ActionResult.VerifyInternetConnection("log in");
            if (!result.IsInternetConnected)
            {
                return result;
            }

            result = dspService.Login(login, password, fbToken);
            if (result.Success)
            {
                CurrentUser.UpdateUserDetails(dspService.GetCurrentUser());
                analytics.AnalyticsMgr.getInstance().SetUserDetails(CurrentUser.Id, CurrentUser.Email);
                var cachedUserSettings = Storage.TryToRestoreUserSettings(CurrentUser.Id);
                if (cachedUserSettings != null)
                    CurrentUser.UpdateUserDetails(cachedUserSettings);
                // Set after the cached overlay so the caller's choice wins. Logout reads this
                // value to decide whether settings are erased.
                CurrentUser.RememberMe = rememberMe;
                Storage.SaveUserSettings(CurrentUser.ConvertToScUser());
                TransparencyChanged?.Invoke(CurrentUser.Transparency);
                if (!autoReloginTimer.IsEnabled)
				{
					autoReloginTimer.Start();
				}
				CheckSubscriptionAndLoad();
				analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.automatic,AnalyticsMgr.Label.LoginSuccess);
				return new ActionResult(true, "", "");
            }
            else {
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.automatic, AnalyticsMgr.Label.LoginFailed);
            }
            return result;
        }

        /// <summary>
        /// Returns false before Initialize. A verified subscription sets Ready and returns true. A
        /// failed check while Ready sets Offline and returns true with processing left as is. Any
        /// other failure sets Subscribe, turns processing and polling off, and returns false.
        /// Example: Ready with a failed check gives Offline and true; Login with a failed check
        /// gives Subscribe and false.
        /// </summary>
        public bool CheckSubscriptionAndLoad(bool load = true)
        {
            logger.Debug("CheckSubscriptionAndLoad with load parameter: " + load.ToString());
            if (this.dspService == null)
                return false;

            if (dspService.VerifySubscription(load))
            {
                this.State = SessionStates.Ready;
            }
            else if (this.State == SessionStates.Ready)
            {
                this.State = SessionStates.Offline;
                OnStateChanged?.Invoke();
                return true;
            }
            else
            {
                this.State = SessionStates.Subscribe;
            }

            OnStateChanged?.Invoke();

            switch (this.State)
            {
                case SessionStates.Ready:
                    {
                        // Callers that refresh profiles themselves, such as AddProfile and
                        // DeleteCurrentProfile, pass false to skip this reload.
                        if (load)
                            updateProfiles();

                        if (!dspService.SwitchDspProcessing())
                        {
                            logger.Debug("Failed to set default profile parameters. Parameters are not valid.");
                            var messageBox = Views.MessageBox.Create("This profile is corrupted and cannot be used. Please delete this profile.", "Failed to set profile's parameters default are applied.");
                            messageBox.SetFirstButton("OK", () => {
                                return; // give user a chance to remove junk
                            });
                            messageBox.ShowDialog();
                        }

                        // A dispatcher timer runs its Tick on the UI thread, so each check, its
                        // logins and its dialogs run one at a time.
                        _apoActiveCheckTimer.IsEnabled = true;
                        return true;
                    }

                case SessionStates.Subscribe:
                    {
                        dspService.SwitchDspProcessing(false);
                        _apoActiveCheckTimer.IsEnabled = false;
                        break;
                    }
            }

            // Reached only from the Subscribe case, because the Offline path has already returned.
            return false;
        }

        /// <summary>
        /// Created on the first start of processing and reused afterwards; it is reset after every
        /// stop.
        /// </summary>
        private Stopwatch usageDurationWatch;
        /// <summary>
        /// Acts only when the value changes. Turning on starts the stopwatch. Turning off stops it
        /// and reports the span if it lasted more than 3000 ms, then resets it, so each report
        /// covers one continuous span. Example: 125,400 ms of processing sends time = 125400 as
        /// both an event value and a user timing. A span of 2,000 ms is dropped.
        /// </summary>
        private void setIsAudioProcessed(bool isAudioProcessed)
        {
            if (isAudioProcessed != this.IsAudioProcessed)
            {
                this.IsAudioProcessed = isAudioProcessed;
                this.OnAudioProcessedChanged?.Invoke();

                if (isAudioProcessed)
                {
                    if (usageDurationWatch == null)
                                usageDurationWatch = new Stopwatch();

                 usageDurationWatch.Start();
                } else
                {
                    if (usageDurationWatch != null)
                    {
                        usageDurationWatch.Stop();
                        if (usageDurationWatch.Elapsed.TotalMilliseconds > 3000)
                        {
                            // Convert.ToInt32 rounds to the nearest whole millisecond. It throws
                            // OverflowException above Int32.MaxValue ms, which is about 24.8 days.
                            int time = Convert.ToInt32(usageDurationWatch.Elapsed.TotalMilliseconds);
                               usageDurationWatch.Reset();

                            if (analyticsMgr.IsUsageDurationValid(time))
                            {
                                analyticsMgr.SendEvent(AnalyticsMgr.Category.appEvent, AnalyticsMgr.Action.usageDuration, AnalyticsMgr.Label.NotSet, value: time);
                                analyticsMgr.SendUserTiming(AnalyticsMgr.SessionTracking.usageSession,
                                        AnalyticsMgr.Label.AdjustSound, time);
                            }
                            else
                            {
                                // supress sending tracking update
                                logger.Error("Very high value for usageDuration: " + time.ToString() + " for user: " + this.CurrentUser);
                                // Only the users matched by isCoreTeamUser see this diagnostic
                                // dialog; for everyone else the value is just logged.
                                if (isCoreTeamUser())
                                {
                                    var messageBox = Views.MessageBox.Create("Please send logs and describe your scenario. ", "Usage duration tracking value is too high." );
                                    messageBox.SetFirstButton("OK", () => {
                                        return;
									});
									messageBox.ShowDialog();
                                }
                            }
						}
						usageDurationWatch.Reset();
					}
                }
            }
        }

        /// <summary>
        /// Runs every five seconds on the UI thread. The IsEnabled check drops any tick still
        /// queued after the timer was turned off. While Problem or Offline and online, it tries a
        /// saved-credential login. On failure it logs out without erasing settings or stopping
        /// processing, and retries once if the failure was connectivity. Logout turns this timer
        /// off, and only a later successful subscription check turns it on again.
        /// </summary>
        private void ApoActiveCheckTimeout(object source, EventArgs e)
        {
            if (!_apoActiveCheckTimer.IsEnabled || apoService == null)
                return;

            setIsAudioProcessed(apoService.ApoActive);

            if (apoService.ApoActive)
            {
                // Processing restarted - restore settings if in problem state
                if (State == SessionStates.Problem)
                {
                    // Reloads profiles and turns processing back on, and sets Ready if the
                    // subscription verifies.
                    CheckSubscriptionAndLoad(true);
                }
			}

            if (this.State == SessionStates.Problem || this.State == SessionStates.Offline)
            {
                // Try to Login to check internet connection
                if (Utils.HaveInternet())
                {
                	var result = LoginWithSavedCreds();
                    if (!result.Success)
                        {
                            Logout(false, false);
                            if (!result.IsInternetConnected)
                                RetryLogin();
                    }
                }
            }
        }

        /// <summary>
        /// Called only from Logout, and only when the caller asks for processing to stop.
        /// </summary>
        private void stopProcessingService()
        {
            if (apoService != null)
            {
                this.apoService.Stop();
                logger.Debug("Stop processing service");
            }
        }

        //Need for slider slots testing.
        public bool ChangeParameter(ParameterType type, ChannelType channel, int value)
        {
            // ChannelType.Left maps to channel 0 and every other channel to 1. The method returns
            // true whichever type is passed, including one not listed.
            switch (type)
            {
                case ParameterType.Comfort:
                    this.sliderController.SetComfortSliderValue(channel == ChannelType.Left ? 0 : 1, value);
                    break;
                case ParameterType.Boost:
                    this.sliderController.SetBoostSliderValue(channel == ChannelType.Left ? 0 : 1, value);
                    break;
                case ParameterType.Fullness:
                    this.sliderController.SetFullnessSliderValue(channel == ChannelType.Left ? 0 : 1, value);
                    break;
                case ParameterType.RichPinched:
                    this.sliderController.SetRichSliderValue(channel == ChannelType.Left ? 0 : 1, value);
                    break;
                case ParameterType.Vowels:
                    this.sliderController.SetVowelsSliderValue(channel == ChannelType.Left ? 0 : 1, value);
                    break;
                case ParameterType.Consonants:
                    this.sliderController.SetConsonantsSliderValue(channel == ChannelType.Left ? 0 : 1, value);
                    break;
                case ParameterType.SharpMuffleds:
                    this.sliderController.SetSharpSliderValue(channel == ChannelType.Left ? 0 : 1, value);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Analytics events are suppressed for this one attempt, so the login-success event from
        /// LoginWithSavedCreds is not sent. Sending is re-enabled afterwards.
        /// </summary>
        internal void RetryLogin()
        {
            analytics.AnalyticsMgr.getInstance().SuppressEvents();
            this.LoginWithSavedCreds();
            analytics.AnalyticsMgr.getInstance().AllowSendingEvents();
        }

        /// <summary>
        /// Erasing is forced when the user did not choose RememberMe. Example: Logout(false, false)
        /// with RememberMe false still erases. It stops polling first, then marks audio as not
        /// processed, which ends and reports any running usage span. When erasing, it also clears
        /// the saved profile selection.
        /// </summary>
        public void Logout(bool eraseSettings, bool stopProcessingService)
        {
            logger.Debug("Logout is performed in State: " + State.ToString() + " with eraseSettings: " + eraseSettings.ToString() + " stopProcessing: " + stopProcessingService.ToString());
            eraseSettings = eraseSettings || !CurrentUser.RememberMe;
            _apoActiveCheckTimer.IsEnabled = false;
            setIsAudioProcessed(false);
            if (dspService == null)
                {
                // Lets Logout run before Initialize. This service is not wired to the APO service
                // or the slider controller.
                dspService = new DspParametersService();
                logger.Error("dspService is null!");
            }
            if (stopProcessingService)
                this.stopProcessingService();

            dspService.Logout(eraseSettings);
            if (eraseSettings)
            {
                Settings.Default.selectedProfile = "";
                Settings.Default.selectedProfileEntropy = "";
                Settings.Default.Save();
            }

            // do not change state if not started - logout is called on uninstall
            if (this.State != SessionStates.NotConnected)
            {
                // A fresh User brings its default transparency, and the event lets the UI follow
                // it.
                this.CurrentUser = new BrinoNex.Models.User();
                TransparencyChanged?.Invoke(CurrentUser.Transparency);
                this.State = SessionStates.Login;
                LoginProgress = LoginProgress.NotStarted;
                OnStateChanged?.Invoke();
                analytics.AnalyticsMgr.getInstance().SetUserDetails("","");
            }
        }

		/// <summary>
		/// Events can only be raised inside their declaring class, so this method lets other code
		/// raise TransparencyChanged.
		/// </summary>
		public void UiTransparencyChangedInvoke(double value)
		{
			TransparencyChanged?.Invoke(value);
		}

		/// <summary>
		/// Only records the outcome in analytics; the caller gets no result.
		/// </summary>
		public void ForgotPassword(string email)
		{
            if (dspService.ForgotPassword(email))
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.automatic,
                    AnalyticsMgr.Label.PasswordResetSuccess);
            else
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.automatic,
                    AnalyticsMgr.Label.PasswordResetFailed);
        }

		/// <summary>
		/// Serializes the whole Profile to JSON and encrypts it with DPAPI for the current Windows
		/// user, using 20 fresh random bytes of entropy on each save. Both values are stored as
		/// hyphenated hex from BitConverter.ToString: bytes {0x0A, 0xFF} become "0A-FF".
		/// getSelectedProfile reverses this, and updateProfiles uses only the ID.
		/// </summary>
		private void saveSelectedProfile(Profile profile)
		{
            string jsonProfile = JsonConvert.SerializeObject(profile);

            var byteProfileData = Encoding.UTF8.GetBytes(jsonProfile);

			byte[] entropy = new byte[20];
			using (var rng = new RNGCryptoServiceProvider())
			{
				rng.GetBytes(entropy);
			}
            //Encrypt the data using DataProtectionScope.CurrentUser. The result can be decrypted
            //  only by the same current user.
            var encryptedData = ProtectedData.Protect(byteProfileData, entropy, DataProtectionScope.CurrentUser);

			// The two settings must always be written together, because encrypted data only
			// decrypts with the entropy it was saved with.
			Settings.Default.selectedProfile = BitConverter.ToString(encryptedData);
			Settings.Default.selectedProfileEntropy = BitConverter.ToString(entropy);

			Settings.Default.Save();
		}

		/// <summary>
		/// Returns null when either setting is empty, as they are after Logout erases them. Each
		/// hex pair is parsed back to a byte: "0A-FF" becomes 10 and 255. Unprotect succeeds only
		/// for the same Windows user with matching entropy; otherwise its exception reaches the
		/// caller.
		/// </summary>
		private Profile getSelectedProfile()
        {
            string entropyStr = Settings.Default.selectedProfileEntropy;
			string profileStr = Settings.Default.selectedProfile;

            if (string.IsNullOrEmpty(entropyStr) || string.IsNullOrEmpty(profileStr))
                return null;

			string[] arrEntropy = entropyStr.Split('-');
			var arrEntropyByte = new byte[arrEntropy.Length];
			for (int i = 0; i < arrEntropy.Length; i++)
			{
				arrEntropyByte[i] = Convert.ToByte(arrEntropy[i], 16);
			}

			string[] arrProfile = profileStr.Split('-');
			var arrProfileByte = new byte[arrProfile.Length];
			for (int i = 0; i < arrProfile.Length; i++)
			{
				arrProfileByte[i] = Convert.ToByte(arrProfile[i], 16);
			}

            //Decrypt the data using DataProtectionScope.CurrentUser. The result can be decrypted
            //  only by the same current user.
            var decryptedData = ProtectedData.Unprotect(arrProfileByte, arrEntropyByte, DataProtectionScope.CurrentUser);
            
            var jsonProfile = new string(Encoding.UTF8.GetChars(decryptedData));
            return JsonConvert.DeserializeObject<Profile>(jsonProfile);
		}

        private bool isCoreTeamUser()
        {
            if (CurrentUser == null)
                return false;

            // Case-sensitive substring checks against a fixed set of address fragments. The result
            // only decides whether the usage-duration diagnostic dialog is shown.
            if (CurrentUser.Email.Contains("@evdabex.") || CurrentUser.Email.Contains("@corp-alpha.") ||
                CurrentUser.Email.Contains("@tfbnw.") || CurrentUser.Email.Contains("@corp-beta."))
                return true;

            return false;
        }
    }//class
}
