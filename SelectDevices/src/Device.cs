using BrinoNex.Common.Mvvm;

namespace SelectDevices
{
    /// <summary>
    /// This is one audio output device row, carrying both the installed component and the selected
    /// one.
    /// </summary>
    public class Device : PropertyChangedBase
    {

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (name == value)
                    return;

                name = value;
                RaisePropertyChanged("Name");
            }
        }
        /// <summary>
        /// This is derived on each read, e.g. Name "Speakers" on the default device gives "Speakers
        /// - default". It does not raise its own change notification.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (IsDefault)
                    return Name + " - default";
                else
                    return Name;
            }
        }

        private string id;
        public string ID
        {
            get { return id; }
            set
            {
                if (id == value)
                    return;

                id = value;
                RaisePropertyChanged("ID");
            }
        }

        private string apoType;
        public string ApoType
        {
            get { return apoType; }
            set
            {
                if (apoType == value)
                    return;

                apoType = value;
                RaisePropertyChanged("ApoType");
            }
        }

        /// <summary>
        /// This holds the user's pick, while ApoType holds what is installed. If the two differ on
        /// any device, Apply is enabled and closing the window asks for confirmation first.
        /// </summary>
        private string selectedApoType;
        public string SelectedApoType
        {
            get => selectedApoType;
            set
            {
                if (selectedApoType == value)
                    return;

                selectedApoType = value;
                RaisePropertyChanged("SelectedApoType");
            }
        }

        private bool isDefault;
        public bool IsDefault
        {
            get { return isDefault; }
            set
            {
                if (isDefault == value)
                    return;

                isDefault = value;
                RaisePropertyChanged("IsDefault");
            }
        }

    }
}
