/*
 * Stores one user's backend identity together with the local preferences. The JsonIgnore
 * attributes keep email, names and phone out of Newtonsoft serialization, so only Id and the flags
 * and settings are written. One UpdateUserDetails overload merges data from the backend and the
 * other merges stored settings. ConvertToScUser packs the settings back for storage. OpenAtLogin
 * has no field: it reads and writes the current user's Windows Run registry key.
 */
using System;
using Microsoft.Win32;
using Newtonsoft.Json;
using IO.Swagger.Model;

namespace BrinoNex.Models
{
	public class User
	{
		private const string AppName = "BrinoNex";

		[JsonIgnore]
		public string Email;
		public string Id;
		[JsonIgnore]
		public string FirstName;
		[JsonIgnore]
		public string LastName;
		[JsonIgnore]
		public string Phone;

		public bool OnGotItWatched;
		public bool OnBoardingWatched;
		public bool WizardShown;
		public bool WizardCompleted;

		public event Action<double> TransparencyChanged;
		public event Action<bool> OpenAtLoginChanged;
		public event Action<bool> RememberMeChanged;

		private bool rememberMe = true;
		public bool RememberMe
		{
			get => rememberMe;
			// Raises the event even when the value has not changed; SettingsViewModel checks for a
			// change before assigning.
			set
			{
				rememberMe = value;
				RememberMeChanged?.Invoke(value);
			}
		}

		private double transparency = 1.0;
		public double Transparency
		{
			get => transparency;
			set
			{
				transparency = value;
				TransparencyChanged?.Invoke(value);
			}
		}

		public bool OpenAtLogin
		{
			get
			{
				// Reads true only when the Run entry under AppName equals this executable's path,
				// so an entry pointing to another path reads false.
				using (RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", false))
				{
					object result = rk.GetValue(AppName);
					if (result != null && result.Equals(System.Windows.Forms.Application.ExecutablePath))
					{
						return true;
					}
				}
				return false;
			}
			set
			{
				using (RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
				{
					if (value)
					{
						rk.SetValue(AppName, System.Windows.Forms.Application.ExecutablePath);
					}
					else
					{
						// Passing false means a missing entry is ignored instead of throwing.
						rk.DeleteValue(AppName, false);
					}
				}

				OpenAtLoginChanged?.Invoke(value);
			}
		}

		// syncronize with backend representaion of the user
		internal void UpdateUserDetails(IO.Swagger.Model.User user)
		{
			Email = user.Email;
			Id = user.Id.ToString();
			FirstName = user.FirstName;
			LastName = user.LastName;
			Phone = user.Phone;
		}

		// syncronize with local representation of the user
		internal void UpdateUserDetails(Common.Models.ScUser user)
		{
			OnGotItWatched = user.GotItWatched;
			OnBoardingWatched = user.OnBoardingWatched;
			WizardShown = user.WizardShown;
			WizardCompleted = user.WizardCompleted;
			RememberMe = user.RememberMe;
			Transparency = user.Transparency;
			// This assignment writes or deletes the registry entry and fires OpenAtLoginChanged.
			// The two lines above it also fire their events, so loading stored settings notifies
			// every subscriber.
			OpenAtLogin = user.OpenAtLogin;
		}

		public Common.Models.ScUser ConvertToScUser()
		{
			return new Common.Models.ScUser(Id, OnGotItWatched, OnBoardingWatched, WizardShown, WizardCompleted, RememberMe, Transparency, OpenAtLogin);
		}
	}
}
