/*
 * Shows a small draggable tips menu. Each feature button, when the main window is loaded, logs a
 * menu-click analytics event and then opens one feature: usage recommendations, the setup wizard,
 * device selection or help. The loaded check reads Application.Current.MainWindow, while the
 * feature calls go through App.mainWindow or the static MainWindow.RunSelectDevices.
 */
using System;
using System.Windows;
using System.Windows.Input;
using analytics;
using BrinoNex.ViewModels;

namespace BrinoNex.Views
{
    /// <summary>
    /// Логика взаимодействия для TipsWindow.xaml
    /// </summary>
    public partial class TipsWindow
    {
        public TipsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each handler closes the tips window first. It acts only while the main window is loaded;
        /// otherwise the click just closes tips.
        /// </summary>
        private void HowToUseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
            if (Application.Current.MainWindow.IsLoaded)
            {
                // The event is sent before the feature call, so it is logged even if opening the
                // feature then throws.
                AnalyticsMgr.getInstance().SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.menuClick, AnalyticsMgr.Label.Onboarding);
                App.mainWindow.showRecommendationsForUse();
            }
        }

        private void WizardClick(object sender, RoutedEventArgs e)
        {
            this.Close();
            if (Application.Current.MainWindow.IsLoaded)
            {
                AnalyticsMgr.getInstance().SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.menuClick, AnalyticsMgr.Label.SetupWizard);
                App.mainWindow.showSetupWizard();
            }
        }

        private void SelectDevicesClick(object sender, RoutedEventArgs e)
        {
            this.Close();
            if (Application.Current.MainWindow.IsLoaded)
            {
                // Device selection is started through a static method rather than through the
                // App.mainWindow instance that the other handlers use.
                AnalyticsMgr.getInstance().SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.menuClick, AnalyticsMgr.Label.SelectDevices);
                // This passes an empty argument, unlike the "howToUse" and "enableAllBG" runs in
                // the wizard.
                MainWindow.RunSelectDevices("");
            }
        }
        
        private void HelpClick(object sender, RoutedEventArgs e)
        {
            this.Close();
            if (Application.Current.MainWindow.IsLoaded)
            {
                AnalyticsMgr.getInstance().SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.menuClick, AnalyticsMgr.Label.Help);
                App.mainWindow.showHelpWindow();
            }
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            // Unlike the other buttons, this one sends no analytics event.
            this.Close();
        }

        private void WindowMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, and this handler only runs on a
            // left-button press.
            this.DragMove();
        }
    }
}
