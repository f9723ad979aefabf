/*
 * Runs a Facebook sign-in inside the window's Browser control and passes the resulting access
 * token to the view model's LoginCommand. On load it builds a login URL that asks for a token in
 * the redirect, navigates to it, and waits on a TaskCompletionSource. The Navigated handler
 * completes that task with the redirect URI, or with null on a denial. Success or failure is
 * reported to analytics, and then the window closes.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using Facebook;
using BrinoNex.ViewModels;
using analytics;

namespace BrinoNex.Views
{
    /// <summary>
    /// Логика взаимодействия для FacebookWindow.xaml
    /// </summary>
    public partial class FacebookWindow
    {
        private readonly FacebookLoginViewModel _viewModel;

        public FacebookWindow(FacebookLoginViewModel viewModel)
        {
            _viewModel = viewModel;
            _viewModel.OnClose += Close;
            InitializeComponent();
        }

        private const string AppId = "YOUR_FACEBOOK_APP_ID";
        private const string FBSuccess = "https://www.facebook.com/connect/login_success.html";
        private AnalyticsMgr analyticsMgr = AnalyticsMgr.getInstance();

        private void FacebookWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            var fb = new FacebookClient();

            // response_type token makes Facebook redirect to FBSuccess with the token in the URL
            // fragment, which the regex below reads.
            var loginUri = fb.GetLoginUrl(new
            {
                client_id = AppId,
                redirect_uri = FBSuccess,
                display = "popup",
                response_type = "token"
            });

            // The async lambda is queued on the UI thread, so awaiting the task does not block the
            // window while the user signs in.
            Dispatcher?.InvokeAsync(async () =>
            {
                var tcs = new TaskCompletionSource<string>();
                Browser.Navigated += (s, args) =>
                {
                    if (args.Uri != null)
                    {
                        if (args.Uri.OriginalString.Contains("access_token"))
                        {
                            // Only the first matching navigation completes tcs; later ones
                            // are ignored.
                            tcs.TrySetResult(args.Uri.ToString());
                        }
                        // A denial completes the task with null, which takes the failure branch
                        // below.
                        if (args.Uri.OriginalString.Contains("error=access_denied"))
                        {
                            tcs.TrySetResult(null);
                        }
                    }
                };

                Browser.Navigate(loginUri);

                var result = await tcs.Task;
                if (result != null)
                {
                    // This captures the text between "#access_token=" and "&expires_in=". For
                    // example, for ...#access_token=abc&expires_in=3600 the group holds abc.
                    string pattern = $@"{FBSuccess}#access_token=(?<access_token>.+)&expires_in=(?<expires_in>.+)";
                    Match m = Regex.Match(result, pattern);
                    _viewModel.LoginCommand.Execute(m.Groups["access_token"].Value);
                    analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.automatic, AnalyticsMgr.Label.FacebookLoginSuccess);
                }
                else
                {
                    analyticsMgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.automatic, AnalyticsMgr.Label.FacebookLoginFailed);
                }

                Close();
            });
        }
    }
}
