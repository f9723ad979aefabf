/*
 * Handles Facebook sign-in. LoginCommand passes its command parameter to SessionManager.Login as a
 * token and raises OnClose. On success it returns quietly. On failure it shows one of two modal
 * message boxes: a no-internet box when the result reports no connection, or otherwise a prompt to
 * link an account. That prompt's OK button logs analytics and opens the need-account window.
 */
using System;
using System.Windows.Input;
using analytics;
using BrinoNex.Common.Mvvm;
using BrinoNex.Models;
using BrinoNex.Views;

namespace BrinoNex.ViewModels
{
    public class FacebookLoginViewModel : PropertyChangedBase
    {
        private AnalyticsMgr analyticsMgr = AnalyticsMgr.getInstance();

        #region Events

        /// <summary>
        /// OnClose is raised before the result is checked, so the owning window can close before
        /// any message box appears.
        /// </summary>
        public event Action OnClose;

        #endregion

        #region Properties

        public ICommand LoginCommand { get; }

        #endregion

        #region Constructors

        public FacebookLoginViewModel(SessionManager model)
        {
            LoginCommand = new Command(token =>
            {
                // The parameter is cast to string, so a non-string parameter throws. The first two
                // arguments are passed as null.
                var result = model.Login(null, null, (string)token, true);

                OnClose?.Invoke();

                if (result.Success)
                    return;

                if (result.IsInternetConnected == false)
                {
                    MessageBox noInternetMessage = MessageBox.Create(
                        Common.SolutionEnvironment.ActionResult.NoInternetConnection,
                        "Facebook Login Failed", "", false);
                    // OK here does nothing beyond dismissing the box.
                    noInternetMessage.SetFirstButton("OK", () => {} );
                    noInternetMessage.ShowDialog();

                    return;
                }

                MessageBox couldNotLogIn = MessageBox.Create(
                    "Sign up or link your EvdaBex account with Facebook first.",
                    "Facebook Login Failed", "", false);
                // Analytics are sent only when the user presses OK, not when the box is shown.
                couldNotLogIn.SetFirstButton("OK", () =>
                {
                    analyticsMgr.SendScreen(AnalyticsMgr.Screen.store_links_screen);
                    analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.buttonClick, AnalyticsMgr.Label.CreateAccount);
                    var win = new NeedAccountWindow
                    {
                        Top = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / (4 * Common.WindowHelper.DPI_Y)
                    };
                    // This reads win.Width, so it must come after construction. On a 1920-wide
                    // screen at scale 1 with a 600-wide window, Left is 660. Top puts the top edge
                    // a quarter of the way down, as the login window's account prompt does.
                    win.Left = (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / Common.WindowHelper.DPI_X - win.Width) / 2;
                    win.ShowDialog();
                });
                couldNotLogIn.ShowDialog();
            });
        }

        #endregion
    }
}
