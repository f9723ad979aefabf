/*
 * Presents the current user's name, email and three settings to a settings view. Each setter runs
 * only when the value changes. It updates the user, saves the settings through
 * Storage.SaveUserSettings, records analytics and raises a notification. The constructor
 * subscribes to the user's events, so changes made on the user elsewhere also refresh these
 * bindings.
 */
using analytics;
using BrinoNex.Models;
using Application = System.Windows.Application;

namespace BrinoNex.ViewModels
{
	public class SettingsViewModel : ViewModelBase
	{
		private readonly SessionManager _model;
		AnalyticsMgr analyticsMgr = AnalyticsMgr.getInstance();

		/// <summary>
		/// When both names are empty this yields a single space.
		/// </summary>
		public string User => _model.CurrentUser.FirstName + " " + _model.CurrentUser.LastName;

		public string Email => _model.CurrentUser.Email;

		public double SettingsTransparency
		{
			get => _model.CurrentUser.Transparency;
			set
			{
				if (SettingsTransparency != value)
				{
					// Setting the user's value also fires TransparencyChanged, so the handler from
					// the constructor notifies once here and the explicit call below notifies
					// again.
					_model.CurrentUser.Transparency = value;
					_model.UiTransparencyChangedInvoke(value);
					_model.Storage.SaveUserSettings(_model.CurrentUser.ConvertToScUser());
					AnalyticsMgr.getInstance().SendSliderMove(AnalyticsMgr.Label.TransparencySlider);
					RaisePropertyChanged("SettingsTransparency");
				}
			}
		}

		public bool OpenAtLogin
		{
			get => _model.CurrentUser.OpenAtLogin;
			set
			{
				// The getter reads the registry, so the comparison uses the current Run entry
				// rather than a cached flag.
				if (OpenAtLogin != value)
				{
					analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.switchClick, AnalyticsMgr.Label.StartAtLogin, 1);
					_model.CurrentUser.OpenAtLogin = value;
					_model.Storage.SaveUserSettings(_model.CurrentUser.ConvertToScUser());
					RaisePropertyChanged("OpenAtLogin");
				}
			}
		}

		public bool RememberMe
		{
			get => _model.CurrentUser.RememberMe;
			set
			{
				if (RememberMe != value)
				{
					analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.switchClick, AnalyticsMgr.Label.RememberMe, 1);
					_model.CurrentUser.RememberMe = value;
					_model.Storage.SaveUserSettings(_model.CurrentUser.ConvertToScUser());
					RaisePropertyChanged("RememberMe");
				}
			}
		}

		public SettingsViewModel(SessionManager model)
		{
			_model = model;

			// Each handler ignores the value it is passed and simply re-reads the matching
			// property.
			_model.CurrentUser.RememberMeChanged += tr => RaisePropertyChanged("RememberMe");
			_model.CurrentUser.OpenAtLoginChanged += tr => RaisePropertyChanged("OpenAtLogin");
			_model.CurrentUser.TransparencyChanged += tr => RaisePropertyChanged("SettingsTransparency");
		}
	}
}
