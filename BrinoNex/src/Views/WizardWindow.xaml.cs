/*
 * Walks the user through setup in steps: it enables audio processing on all devices, reports the
 * result, and then plays a bundled test sound while sweeping both boost sliders so the user can
 * say whether the sound changed. CurrentStep drives Button_Click, and the outcome of enabling
 * arrives through updateWithAPO and updateWithResult. During playback a 0.1-second timer moves the
 * sliders relative to the boost values captured at construction. Every exit that finds IsPlaying
 * set stops playback and restores those values.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;
using analytics;
using BrinoNex.ViewModels;
using BrinoNex.Properties;

namespace BrinoNex.Views
{
    /// <summary>
    /// Логика взаимодействия для WizardWindow.xaml
    /// </summary>
    public partial class WizardWindow
    {
        /// <summary>
        /// Set to true once the window is closing. It is public so code holding the window can
        /// check it.
        /// </summary>
        public bool closed = false;

        /// <summary>
        /// The wizard step, from 1 to 4. Button_Click advances it 1→2→3→4, and the Yes button only
        /// acts at step 4, after the test audio has started.
        /// </summary>
        private short CurrentStep = 1;
        private MainViewModel _viewModel;
        /// <summary>
        /// Stored by updateWithResult. At step 2 it decides between the audio test and the how-to
        /// flow.
        /// </summary>
        private bool processingEnabled;

        /// <summary>
        /// Boost values at construction. The sweep measures from them, and resetSliders writes them
        /// back.
        /// </summary>
        private int previousBoostLeftValue;
        private int previousBoostRightValue;
        /// <summary>
        /// The test sound beside the executable, wherever the process was started from.
        /// </summary>
        private Uri testAudioUri = new Uri($@"{AppDomain.CurrentDomain.BaseDirectory}Sounds\test_audio.mp3");
        private DispatcherTimer playbackTimer = new DispatcherTimer();
        /// <summary>
        /// deltaValue is the current offset below the captured boost, and the two flags record
        /// which slider has reached the bottom. Together they give the four phases of
        /// playBackTimerTick.
        /// </summary>
        private int deltaValue;
        private bool leftGotToBottom;
        private bool rightGotToBottom;

        private MediaPlayer mediaPlayer;

        private bool IsPlaying = false;

        public WizardWindow(MainViewModel viewModel)
        {
            _viewModel = viewModel;
            DataContext = _viewModel;
            this.previousBoostLeftValue = _viewModel.Model.CurrentProfile.BoostLeft;
            this.previousBoostRightValue = _viewModel.Model.CurrentProfile.BoostRight;
            InitializeComponent();

            setupMediaPlayer();
        }

        public void updateWithAPO(string apoType)
        {
            ButtonLabel.Text = "Applying " + apoType + " APO type to audio devices...";
        }

        public void updateWithResult(bool enableProcessingResult)
        {
            // Clears the wait cursor that step 1 set when it started enabling.
            Mouse.OverrideCursor = null;

            processingEnabled = enableProcessingResult;

            if (enableProcessingResult)
            {
                TitleLabel.Content = "Processing Enabled";
                DescriptionLabel.Text = "Processing has been successfully enabled for your audio devices!";
                ButtonLabel.Text = "Let\'s test audio in your system";
                NextButton.Content = "Next";

                setupMediaPlayer();
            }
            else
            {
                TitleLabel.Content = "Enabling Processing Error!";
                DescriptionLabel.Text = "An unknown error occured during audio devices processing enabling. Don\'t worry, we can fix it.";
                ButtonLabel.Text = "Please enable processing manually.";
                NextButton.Content = "Let\'s fix it";
            }

            DotsAnimation.Visibility = Visibility.Hidden;
            NextButton.Visibility = Visibility.Visible;
            NoButton.Visibility = Visibility.Hidden;
            YesButton.Visibility = Visibility.Hidden;
        }
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentStep == 1)
            {
                CurrentStep++;
                Mouse.OverrideCursor = Cursors.Wait;
                // Enabling starts here. The dots animation shows and every button is hidden until
                // updateWithResult makes NextButton visible again.
                MainWindow.RunSelectDevices("enableAllBG");
                TitleLabel.Content = "Enabling Processing...";
                DescriptionLabel.Text = "EvdaBex is now enabling processing for your audio devices. Please be patient, this action can take up to 30 seconds.";
                ButtonLabel.Text = "Getting audio devices list...";

                DotsAnimation.Visibility = Visibility.Visible;
                ImageView.Visibility = Visibility.Hidden;
                NextButton.Visibility = Visibility.Hidden;
                NoButton.Visibility = Visibility.Hidden;
                YesButton.Visibility = Visibility.Hidden;
            }
            else if (CurrentStep == 2)
            {
                // On failure the button labelled "Let's fix it" opens the how-to flow and closes
                // the wizard without advancing.
                if (!processingEnabled)
                {
                    MainWindow.RunSelectDevices("howToUse");
                    Close();
                    return;
                }
                CurrentStep++;
                TitleLabel.Content = "Let\'s Test Audio";
                DescriptionLabel.Text = "We will play local audio fragment with Alex Example speaking.";
                ButtonLabel.Text = "Click on the button when you\'re ready.";
                NextButton.Content = "Test Audio";

                NextButton.Visibility = Visibility.Visible;
                NoButton.Visibility = Visibility.Hidden;
                YesButton.Visibility = Visibility.Hidden;
            }
            else if (CurrentStep == 3)
            {
                CurrentStep++;

                // CurrentStep is already 4, so the Yes button that appears below takes effect.
                startPlayback();

                TitleLabel.Content = "Playing Audio...";
                // Setting Text replaces earlier content, so the bold BOOST run and the rest of the
                // sentence are appended after it.
                DescriptionLabel.Text = "Now we're slightly increasing and decreasing ";
                DescriptionLabel.Inlines.Add(new System.Windows.Documents.Run("BOOST")
                {
                    FontWeight = FontWeights.DemiBold,
                    FontStyle = FontStyles.Italic,
                    FontSize = 17
                });
                DescriptionLabel.Inlines.Add(" sliders for you. Audio should sound different if processing was enabled successfully.");
                ButtonLabel.Text = "Do you hear volume changes?";

                DotsAnimation.Visibility = Visibility.Visible;
                NextButton.Visibility = Visibility.Hidden;
                NoButton.Visibility = Visibility.Visible;
                YesButton.Visibility = Visibility.Visible;
            }
        }

        private void Button_Click_No(object sender, RoutedEventArgs e)
        {
            // Stops the sweep and restores the sliders first, so leaving through No does not leave
            // the boost values changed.
            if (IsPlaying)
            {
                stopPlayback();
                resetSliders();
            }
            MainWindow.RunSelectDevices("howToUse");
            Close();
        }

        private void Button_Click_Yes(object sender, RoutedEventArgs e)
        {
            if (CurrentStep == 4)
            {
                if (IsPlaying)
                {
                    stopPlayback();
                    resetSliders();
                }
                // Completion is recorded on the user and saved through Storage. The
                // recommendations are shown after this window has closed.
                _viewModel.Model.CurrentUser.WizardCompleted = true;
                _viewModel.Model.Storage.SaveUserSettings(_viewModel.Model.CurrentUser.ConvertToScUser());
                this.Close();

                _viewModel.ShowRecommendationsForUse();
            }
        }

        private void Button_Click_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void WindowOnClosing(object sender, EventArgs e)
        {
            // Closing by any route stops playback, restores the sliders, releases the player and
            // clears a wait cursor that may still be set from enabling.
            if (IsPlaying)
            {
                stopPlayback();
                resetSliders();
            }
            mediaPlayer.Close();
            Mouse.OverrideCursor = null;
            closed = true;
        }

        private void WindowMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void resetSliders()
        {
            // Index 0 is the left slider and index 1 is the right, matching playBackTimerTick.
            _viewModel.Model.SetBoostSlider(0, previousBoostLeftValue);
            _viewModel.Model.SetBoostSlider(1, previousBoostRightValue);
        }

        private void setupMediaPlayer()
        {
            // Any earlier player is closed before it is replaced. Removing and then re-adding Tick
            // keeps the timer from calling playBackTimerTick twice when this method runs again.
            mediaPlayer?.Close();
            mediaPlayer = new MediaPlayer();
            mediaPlayer.Open(testAudioUri);
            // When the clip ends the sweep stops and the sliders go back, while the Yes and No
            // buttons stay up for the answer.
            mediaPlayer.MediaEnded += delegate
            {
                TitleLabel.Content = "Playback Finished";
                ButtonLabel.Text = "Did you hear volume changes?";

                DotsAnimation.Visibility = Visibility.Hidden;

                stopPlayback();
                resetSliders();
            };
            playbackTimer.Interval = TimeSpan.FromSeconds(0.1);
            playbackTimer.Tick -= playBackTimerTick;
            playbackTimer.Tick += playBackTimerTick;
        }

        private void startPlayback()
        {
            mediaPlayer.Play();
            IsPlaying = true;
            playbackTimer.Start();
        }

        private void stopPlayback()
        {
            mediaPlayer.Stop();
            IsPlaying = false; 
            playbackTimer.Stop();
        }

        /// <summary>
        /// Each tick moves one slider by 2, in four phases that then repeat: left down to 0, right
        /// down to 0, left back up, right back up. For example, with left 4 and right 6 the left
        /// slider goes to 2 and 0, and the right to 4, 2 and 0. deltaValue then becomes 4, so the
        /// left slider goes to 2 and 4. deltaValue then becomes 6, so the right slider goes to 2, 4
        /// and 6.
        /// </summary>
        private void playBackTimerTick(object sender, EventArgs e)
        {
            if (!leftGotToBottom && !rightGotToBottom)
            {
                deltaValue += 2;
                _viewModel.Model.SetBoostSlider(0, previousBoostLeftValue - deltaValue);
                if (deltaValue >= previousBoostLeftValue)
                {
                    leftGotToBottom = true;
                    deltaValue = 0;
                }
            } else if (leftGotToBottom && !rightGotToBottom)
            {
                deltaValue += 2;
                _viewModel.Model.SetBoostSlider(1, previousBoostRightValue - deltaValue);
                if (deltaValue >= previousBoostRightValue)
                {
                    rightGotToBottom = true;
                    // The rising phase starts from the full left offset, so the left slider climbs
                    // back from the bottom.
                    deltaValue = previousBoostLeftValue;
                }
            } else if (leftGotToBottom && rightGotToBottom)
            {
                deltaValue -= 2;
                _viewModel.Model.SetBoostSlider(0, previousBoostLeftValue - deltaValue);
                if (deltaValue <= 0)
                {
                    leftGotToBottom = false;
                    deltaValue = previousBoostRightValue;
                }
            } else if (!leftGotToBottom && rightGotToBottom)
            {
                deltaValue -= 2;
                _viewModel.Model.SetBoostSlider(1, previousBoostRightValue - deltaValue);
                if (deltaValue <= 0)
                {
                    rightGotToBottom = false;
                    // Both sliders are back at their captured values, so the next tick starts the
                    // downward sweep again.
                    deltaValue = 0;
                }
            }
        }
    }
}
