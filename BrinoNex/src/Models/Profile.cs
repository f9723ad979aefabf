/*
 * Holds one sound profile as a bindable model with left and right slider values, built either
 * empty or from a GenericDspParameters record. Each setter compares the new value with the old
 * one, stores it and raises a change notification. Only the comfort, boost and fullness setters
 * also report the slider move to AnalyticsMgr and forward the value to the static SessionManager.
 * Because those six setters all use the same static `_model`, it must be assigned before any of
 * them runs.
 */
using System;
using BrinoNex.Common.Mvvm;
using analytics;
using IO.Swagger.Model;

namespace BrinoNex.Models
{
	public class Profile : PropertyChangedBase
	{
		/// <summary>
		/// Shared by every Profile instance; the comfort, boost and fullness setters pass each new
		/// value to it through ChangeParameter.
		/// </summary>
		public static SessionManager _model;
		private String id;

		public string ID
		{
			get
			{
				return id;
			}
			set
			{
				if (this.id != value)
				{
					this.id = value;
					this.RaisePropertyChanged("ID");
				}
			}
		}

		/// <summary>
		/// Set only by the parameter constructor and exposed read-only, so it raises no change
		/// notification.
		/// </summary>
		private bool isDefault;

		public bool IsDefault
		{
			get
			{
				return this.isDefault;
			}
		}

		/// <summary>
		/// Comes from the parameter record and has no setter; the constructor may also use it as
		/// the display name.
		/// </summary>
		private DateTime? created;

		public DateTime? Created
		{
			get
			{
				return this.created;
			}
		}

		/// <summary>
		/// These starting values apply to both constructors, since the parameter constructor leaves
		/// them unchanged: comfort 86, boost 50, fullness 73, and 20 for every other slider.
		/// </summary>
		private int comfortLeft = 86;
		private int comfortRight = 86;
		private int boostLeft = 50;
		private int boostRight = 50;
		private int fullnessLeft = 73;
		private int fullnessRight = 73;
		private int richPinchedLeft = 20;
		private int richPinchedRight = 20;
		private int vowelsLeft = 20;
		private int vowelsRight = 20;
		private int consonantsLeft = 20;
		private int consonantsRight = 20;
		private int sharpMuffledsLeft = 20;
		private int sharpMuffledsRight = 20;

		/// <summary>
		/// Copies the identity fields from the backend record, and never the slider values.
		/// </summary>
		public Profile(GenericDspParameters parameter)
		{
			this.id = parameter.Id.ToString();
			this.created = parameter.Created;
			// A name that is empty or only whitespace, such as "  ", trims to "", so the profile
			// is named with the text of its creation timestamp.
			if (parameter.Name.Trim().Equals(""))
			{
				this.name = this.created.ToString();
			}
			else
			{
				this.name = parameter.Name;
			}
			// The record's flag is nullable, so a null value is treated as false.
			this.isDefault = parameter.IsDefault != null && parameter.IsDefault == true;
		}

		public Profile()
		{
		}

		private string name;

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				if (this.name != value)
				{
					this.name = value;
					this.RaisePropertyChanged("Name");
				}
			}
		}

		public int ComfortLeft
		{
			get
			{
				return comfortLeft;
			}
			set
			{
				// Assigning the current value again does nothing, so repeated bindings send no
				// analytics and no device change. The field is stored first, so ChangeParameter
				// receives the new value, and listeners are notified last.
				if (this.comfortLeft != value)
				{
					this.comfortLeft = value;
					AnalyticsMgr.getInstance().SendSliderMove(AnalyticsMgr.Label.ComfortSliderLeft);
					_model.ChangeParameter(ParameterType.Comfort, ChannelType.Left, this.comfortLeft);
					this.RaisePropertyChanged("ComfortLeft");
				}
			}
		}

		public int ComfortRight
		{
			get
			{
				return comfortRight;
			}
			set
			{
				if (this.comfortRight != value)
				{
					this.comfortRight = value;
					AnalyticsMgr.getInstance().SendSliderMove(AnalyticsMgr.Label.ComfortSliderRight);
					_model.ChangeParameter(ParameterType.Comfort, ChannelType.Right, this.comfortRight);
					this.RaisePropertyChanged("ComfortRight");
				}
			}
		}

		public int BoostLeft
		{
			get
			{
				return boostLeft;
			}
			set
			{
				if (this.boostLeft != value)
				{
					this.boostLeft = value;
					AnalyticsMgr.getInstance().SendSliderMove(AnalyticsMgr.Label.BoostSliderLeft);
					_model.ChangeParameter(ParameterType.Boost, ChannelType.Left, this.boostLeft);
					this.RaisePropertyChanged("BoostLeft");
				}
			}
		}

		public int BoostRight
		{
			get
			{
				return boostRight;
			}
			set
			{
				if (this.boostRight != value)
				{
					this.boostRight = value;
					AnalyticsMgr.getInstance().SendSliderMove(AnalyticsMgr.Label.BoostSliderRight);
					_model.ChangeParameter(ParameterType.Boost, ChannelType.Right, this.boostRight);
					this.RaisePropertyChanged("BoostRight");
				}
			}
		}

		public int FullnessLeft
		{
			get
			{
				return fullnessLeft;
			}
			set
			{
				if (this.fullnessLeft != value)
				{
					this.fullnessLeft = value;
					AnalyticsMgr.getInstance().SendSliderMove(AnalyticsMgr.Label.FullnessSliderLeft);
					_model.ChangeParameter(ParameterType.Fullness, ChannelType.Left, this.fullnessLeft);
					this.RaisePropertyChanged("FullnessLeft");
				}
			}
		}

		public int FullnessRight
		{
			get
			{
				return fullnessRight;
			}
			set
			{
				if (this.fullnessRight != value)
				{
					this.fullnessRight = value;
					AnalyticsMgr.getInstance().SendSliderMove(AnalyticsMgr.Label.FullnessSliderRight);
					_model.ChangeParameter(ParameterType.Fullness, ChannelType.Right, this.fullnessRight);
					this.RaisePropertyChanged("FullnessRight");
				}
			}
		}

		public int RichPinchedLeft
		{
			get
			{
				return richPinchedLeft;
			}
			set
			{
				if (this.richPinchedLeft != value)
				{
					this.richPinchedLeft = value;
					// The rich/pinched, vowels, consonants and sharp/muffled setters only store
					// the value and notify; they send nothing to SessionManager or analytics.
					this.RaisePropertyChanged("RichPinchedLeft");
				}
			}
		}

		public int RichPinchedRight
		{
			get
			{
				return richPinchedRight;
			}
			set
			{
				if (this.richPinchedRight != value)
				{
					this.richPinchedRight = value;
					this.RaisePropertyChanged("RichPinchedRight");
				}
			}
		}

		public int VowelsLeft
		{
			get
			{
				return vowelsLeft;
			}
			set
			{
				if (this.vowelsLeft != value)
				{
					this.vowelsLeft = value;
					this.RaisePropertyChanged("VowelsLeft");
				}
			}
		}

		public int VowelsRight
		{
			get
			{
				return vowelsRight;
			}
			set
			{
				if (this.vowelsRight != value)
				{
					this.vowelsRight = value;
					this.RaisePropertyChanged("VowelsRight");
				}
			}
		}

		public int ConsonantsLeft
		{
			get
			{
				return consonantsLeft;
			}
			set
			{
				if (this.consonantsLeft != value)
				{
					this.consonantsLeft = value;
					this.RaisePropertyChanged("ConsonantsLeft");
				}
			}
		}

		public int ConsonantsRight
		{
			get
			{
				return consonantsRight;
			}
			set
			{
				if (this.consonantsRight != value)
				{
					this.consonantsRight = value;
					this.RaisePropertyChanged("ConsonantsRight");
				}
			}
		}

		public int SharpMuffledsLeft
		{
			get
			{
				return sharpMuffledsLeft;
			}
			set
			{
				if (this.sharpMuffledsLeft != value)
				{
					this.sharpMuffledsLeft = value;
					this.RaisePropertyChanged("SharpMuffledsLeft");
				}
			}
		}

		public int SharpMuffledsRight
		{
			get
			{
				return sharpMuffledsRight;
			}
			set
			{
				if (this.sharpMuffledsRight != value)
				{
					this.sharpMuffledsRight = value;
					this.RaisePropertyChanged("SharpMuffledsRight");
				}
			}
		}
	}
}
