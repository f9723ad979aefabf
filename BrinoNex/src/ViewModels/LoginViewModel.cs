/*
 * Handles the login form: a login command checks the entered email and password, then signs in
 * through the SessionManager passed to the constructor. Failures show a message through Error and
 * HasError, and success raises OnClose. Two more commands open the forgot-password and
 * need-account dialogs, centred horizontally and a quarter of the way down the primary screen
 * after adjusting for its DPI.
 */
using System;
using System.Windows;
using System.Windows.Input;
using BrinoNex.Common.Mvvm;
using BrinoNex.Common.SolutionEnvironment;
using BrinoNex.Models;
using BrinoNex.Views;
using analytics;
using System.Windows.Forms;

namespace BrinoNex.ViewModels
{
    public class LoginViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Login and Password are plain fields, so writing to them raises no change notification;
        /// the login command reads them only when it runs.
        /// </summary>
        public string Login;
        public string Password;

        public ICommand LoginCommand { get; }

        public ICommand NeedAccountCommand { get; }
        public ICommand ForgotAccountCommand { get; }
        public event Action OnClose;
        AnalyticsMgr analyticsMgr = AnalyticsMgr.getInstance();

        public LoginViewModel(SessionManager model)
        {
            // RememberMe starts out true, and whatever value it has at click time goes to
            // model.Login.
            RememberMe = true;
            // The checks run in this order: empty email, then empty password, then email format.
            // The first one that fails sets the message and HasError and returns, so model.Login
            // is never called on bad input.
            LoginCommand = new Command(o =>
            {
                if (string.IsNullOrEmpty(Login))
                {
                    Error = "Email is empty!";
                    HasError = true;
                    return;
                }
                if (string.IsNullOrEmpty(Password))
                {
                    Error = "Password is empty!";
                    HasError = true;
                    return;
                }
                if(!Utils.IsValidEmail(Login))
                {
                    Error = "Email is invalid!";
                    HasError = true;
                    return;
                }
                // The third argument is passed as null. On failure the model's own error text
                // replaces the local validation message.
                ActionResult res = model.Login(Login, Password, null, RememberMe);
                if (res.Success)
                {
                    OnClose?.Invoke();
                }
                else
                {
                    Error = res.ErrorMessageText;
                    HasError = true;
                }
            });

            Views.ScreenExtensions.GetDpi(Screen.PrimaryScreen,
                                        Views.DpiType.Effective,
                                        out uint dpiX,
                                        out uint dpiY);
            // Effective DPI divided by the 96 DPI baseline gives the scale from physical pixels to
            // WPF device-independent units. For example, 144 DPI gives 1.5.
            var dpiScaling = new Tuple<double, double>(dpiX / 96.0, dpiY / 96.0);

            ForgotAccountCommand = new Command(o =>
            {
                // Screen bounds are in physical pixels, so they are divided by the scale. A
                // 2160-pixel-high screen at 1.5 gives Top = 2160 / (4 × 1.5) = 360.
                var wind = new ForgotPasswordWindow(model) { Top = Screen.PrimaryScreen.Bounds.Height / (4.0 * dpiScaling.Item2) };
                wind.Left = (Screen.PrimaryScreen.Bounds.Width / dpiScaling.Item1 - wind.Width) / 2;
                wind.ShowDialog();
            });
            NeedAccountCommand = new Command(o =>
            {
                // The analytics screen and click event are sent before the dialog opens, so they
                // are recorded even if the user closes it at once.
                analyticsMgr.SendScreen(AnalyticsMgr.Screen.store_links_screen);
                analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.buttonClick, AnalyticsMgr.Label.CreateAccount);
                var needWind = new NeedAccountWindow() { Top = Screen.PrimaryScreen.Bounds.Height / (4.0 * dpiScaling.Item2) };
                needWind.Left = (Screen.PrimaryScreen.Bounds.Width / dpiScaling.Item1 - needWind.Width) / 2;
                needWind.ShowDialog();
            });
        }

        private bool _hasError;
        public bool HasError
        {
            get { return _hasError; }
            set
            {
                // This compare-then-set pattern, used by all three properties here, raises
                // PropertyChanged only when the value actually changes.
                if (_hasError != value)
                {
                    _hasError = value;
                    RaisePropertyChanged("HasError");
                }
            }
        }
        private string _error;
        public string Error
        {
            get { return _error; }
            set
            {
                if (_error != value)
                {
                    _error = value;
                    RaisePropertyChanged("Error");
                }
            }
        }

        private bool _rememberMe;
        public bool RememberMe
        {
            get { return _rememberMe; }
            set
            {
                if (_rememberMe != value)
                {
                    _rememberMe = value;
                    RaisePropertyChanged("RememberMe");
                }
            }
        }
    }
}
