using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Media;
using System.Windows.Threading;
using BrinoNex.Common.Mvvm;
using BrinoNex.Views;
using System.Windows.Input;
using SelectDevices.Models;
using System.Windows.Media.Effects;

namespace SelectDevices
{
    public class MainViewModel : PropertyChangedBase
    {
        /// <summary>
        /// The test sound beside the executable, wherever the process was started from.
        /// </summary>
        private Uri testAudioUri = new Uri(AppDomain.CurrentDomain.BaseDirectory + @"Sounds\test_audio.mp3");

        private readonly DeviceManager _model;

        public ObservableCollection<Device> Devices
        {
            get => _model.Devices;

            set
            {
                if (Devices != value)
                {
                    _model.Devices = value;
                    RaisePropertyChanged("Devices");
                }
            }
        }

        public ObservableCollection<Message> Messages
        {
            // Messages, ApoTypes and IsApoLoaded are static on DeviceManager, so every view model
            // shares the same log and list.
            get => DeviceManager.Messages;

            set
            {
                if (Messages != value)
                {
                    DeviceManager.Messages = value;
                    RaisePropertyChanged("Messages");
                }
            }
        }

        public List<string> ApoTypes => DeviceManager.ApoTypes;

        /// <summary>
        /// This is false while refreshing. Otherwise it is true as soon as any device's selection
        /// differs from its installed type. An empty device list gives false.
        /// </summary>
        public bool IsApplyEnabled
        {
            get
            {
                if (IsRefreshing)
                    return false;

                // The count comes from _model.Devices and the indexing goes through Devices, which
                // return the same collection.
                var n = _model.Devices.Count;

                for (var i = 0; i < n; i++)
                {
                    var deviceInList = Devices[i];

                    if (deviceInList.ApoType != deviceInList.SelectedApoType)
                        return true;
                }

                return false;
            }
        }

        public bool IsRefreshing => _model.IsRefreshingDevices;

        public bool IsRefreshEnabled => !_model.IsApplyingChanges && !IsRefreshing;

        public bool DisableOtherAPOs
        {
            get => _model.DisableOtherAPOs;
            set
            {
                if (DisableOtherAPOs != value)
                {
                    _model.DisableOtherAPOs = value;
                    RaisePropertyChanged("DisableOtherAPOs");
                }
            }
        }

        public bool IsApoLoaded => DeviceManager.IsApoLoaded;

        private bool isPlaying;
        public bool IsPlaying
        {
            get => isPlaying;
            private set
            {
                if (isPlaying != value)
                {
                    isPlaying = value;
                    RaisePropertyChanged("IsPlaying");
                }
            }
        }

        private double playbackProgress;
        public double PlaybackProgress
        {
            get => playbackProgress;
            private set
            {
                if (playbackProgress != value)
                {
                    playbackProgress = value;
                    RaisePropertyChanged("PlaybackProgress");
                }
            }
        }

        private MediaPlayer mediaPlayer;
        private DispatcherTimer playbackTimer = new DispatcherTimer();

        public ICommand ApplyCommand { get; }
        public ICommand RefreshCommand { get; }
        public ICommand ToggleCommand { get; }
        public ICommand CopyCommand { get; }
        public ICommand HowToUseCommand { get; }
        public ICommand ToggleTestAudioCommand { get; }

        public MainViewModel(DeviceManager model)
        {
            _model = model;

            // Playback is stopped and the player is closed before applying, so the old player is
            // not holding the device during the change. A fresh player is built once it is done.
            ApplyCommand = new Command(async o =>
            {
                stopPlayback();
                mediaPlayer.Close();

                await _model.ApplyButton_ClickAsync();

                // Reinstantiate new media player so it picks up new APO settings
                setupMediaPlayer();
            });
            RefreshCommand = new Command(o =>
            {
                _model.RefreshDeviceListAsync();
            });
            // Changing a selection raises nothing here, so this command makes the view re-read
            // IsApplyEnabled.
            ToggleCommand = new Command(o =>
            {
                RaisePropertyChanged("IsApplyEnabled");
            });
            CopyCommand = new Command(o =>
            {
                string msg = "";
                foreach (var m in DeviceManager.Messages)
                {
                    msg += m.Timestamp + m.Body + "\n";
                }

                System.Windows.Forms.Clipboard.SetText(msg);
            });
            HowToUseCommand = new Command(o =>
            {
                _model.HowToUseDialog();
            });
            ToggleTestAudioCommand = new Command(o =>
            {
                if (IsPlaying)
                    stopPlayback();
                else
                    startPlayback();
            });

            // need to set up event handler for changes in model
            _model.OnDevicesChanged += _model_OnDevicesChanged;
            _model.OnDevicesRefresh += _model_OnDevicesRefresh;
            // These two events are static, so they are raised for every subscriber.
            DeviceManager.OnMessagesChanged += _model_OnMessagesChanged;
            DeviceManager.OnApoLoadedStatusChanged += _model_OnApoLoadedStatusChanged;

            setupMediaPlayer();
        }

        public void _model_OnDevicesChanged()
        {
            RaisePropertyChanged("Devices");
        }

        public void _model_OnMessagesChanged()
        {
            RaisePropertyChanged("Messages");
        }

        public void _model_OnApoLoadedStatusChanged()
        {
            RaisePropertyChanged("IsApoLoaded");
        }

        /// <summary>
        /// The model raises this whenever refreshing or applying starts or stops. The wait cursor
        /// covers the whole application while either is running.
        /// </summary>
        public void _model_OnDevicesRefresh()
        {
            RaisePropertyChanged("IsRefreshing");
            RaisePropertyChanged("IsRefreshEnabled");
            RaisePropertyChanged("IsApplyEnabled");

            if (_model.IsRefreshingDevices || _model.IsApplyingChanges)
            {
                Mouse.OverrideCursor = Cursors.Wait;
            }
            else
            {
                Mouse.OverrideCursor = null;
            }
        }

        /* Audio playback of test audio file */
        private void setupMediaPlayer()
        {
            // Open only queues the file, so its duration becomes known later.
            mediaPlayer = new MediaPlayer();

            // Open the test audio file
            mediaPlayer.Open(testAudioUri);

            // stop playback if media playback ends
            mediaPlayer.MediaEnded += (sender, eventArgs) =>
            {
                stopPlayback();
            };

            // setup UI callback
            playbackTimer.Interval = TimeSpan.FromSeconds(1);
            playbackTimer.Tick += playBackTimerTick;
        }

        private void startPlayback()
        {
            mediaPlayer.Play();

            IsPlaying = true;
            playbackTimer.Start();
            RaisePropertyChanged("IsPlaying");
        }

        /// <summary>
        /// Progress is reset to 0 so the slider returns to the start. This also runs when the media
        /// ends.
        /// </summary>
        private void stopPlayback()
        {
            mediaPlayer.Stop();

            IsPlaying = false;
            PlaybackProgress = 0;

            playbackTimer.Stop();
            RaisePropertyChanged("IsPlaying");
        }

        /// <summary>
        /// This runs once per second while playing. Until the file has opened, NaturalDuration has
        /// no TimeSpan, so progress is left unchanged. The value is the position in seconds, e.g.
        /// 2.5 s in gives 2.5.
        /// </summary>
        private void playBackTimerTick(object sender, EventArgs e)
        {
            // if we have a media source AND the metadata/duration of media has loaded
            if (mediaPlayer.Source != null)
            {
                if (mediaPlayer.NaturalDuration.HasTimeSpan)
                {
                    // update slider progress
                    PlaybackProgress = mediaPlayer.Position.TotalSeconds;
                    RaisePropertyChanged("PlaybackProgress");
                }
            }
        }


    }
}
