/*
 * Backs a login choice screen with three commands. The Facebook and regular login commands log a
 * click, build their window around a new view model that shares the same SessionManager, raise
 * OnClose, and then show that window modally. The need-account command logs a screen view and a
 * click, then places and shows the need-account window.
 */
using System;
using System.Windows.Input;
using analytics;

using BrinoNex.Common.Mvvm;
using BrinoNex.Models;
using BrinoNex.Views;

namespace BrinoNex.ViewModels
{
    public class LoginChoicesViewModel : PropertyChangedBase
    {
        #region Fields

        /// <summary>
        /// This single instance is handed to every login view model created here.
        /// </summary>
        private SessionManager _sessionManager;

        #endregion

        #region Events

        /// <summary>
        /// Raised after the next window is built but before ShowDialog blocks, so the choices
        /// window can close first.
        /// </summary>
        public event Action OnClose;

        #endregion

        #region Properties

        public ICommand LoginFacebookCommand { get; }
        public ICommand LoginCommand { get; }
        public ICommand NeedAccountCommand { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Field initializers run before the constructor body, so this is ready when the commands
        /// are created.
        /// </summary>
        private AnalyticsMgr analyticsMgr = AnalyticsMgr.getInstance();
        public LoginChoicesViewModel(SessionManager sessionManager)        
        {
            _sessionManager = sessionManager;
            
            LoginFacebookCommand = new Command(o =>
            {
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.buttonClick, AnalyticsMgr.Label.FacebookLogin);
                var window = new FacebookWindow(new FacebookLoginViewModel(_sessionManager));
                OnClose?.Invoke();
                window.ShowDialog();
            });

            LoginCommand = new Command(o =>
            {
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.buttonClick, AnalyticsMgr.Label.LogIn);
                var window = new LoginWindow(new LoginViewModel(_sessionManager));
                OnClose?.Invoke();
                window.ShowDialog();
            });

            NeedAccountCommand = new Command(o =>
            {
                analyticsMgr.SendScreen(AnalyticsMgr.Screen.store_links_screen);
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.buttonClick, AnalyticsMgr.Label.CreateAccount);
                var win = new NeedAccountWindow
                {
                    Top = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / (4 * Common.WindowHelper.DPI_Y)
                };
                // The window is centred horizontally on the primary screen, in WPF units. On a 1920
                // by 1080 screen at scale 1.5 with a 600-wide window, Left is 340 and Top is 180.
                win.Left = (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / Common.WindowHelper.DPI_X - win.Width) / 2;
                win.ShowDialog();
            });
        }

        #endregion
    }
}
