/*
 * Code-behind for the email and password form: it copies both fields into the view model and shows
 * or closes the on-screen keyboard around the text fields.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrinoNex.Common.Util;
using BrinoNex.ViewModels;
using analytics;

namespace BrinoNex.Views
{
    /// <summary>
    /// Логика взаимодействия для LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow
    {
        private readonly LoginViewModel _viewModel;

        public LoginWindow(LoginViewModel viewModel)
        {
            _viewModel = viewModel;
            DataContext = _viewModel;
            _viewModel.OnClose += Close;
            InitializeComponent();
        }

        private void EmailTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            _viewModel.Login = EmailTextBox.Text;
            // Any edit clears HasError, so an earlier error goes away once the user types.
            _viewModel.HasError = false;
        }

        private void PasswordTextBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a bindable dependency property, so it is copied here by
            // hand.
            _viewModel.Password = PasswordTextBox.Password;
            _viewModel.HasError = false;
        }

        private void OnTouchDown(object sender, RoutedEventArgs e)
        {
            // Only a touch whose original source has the type name TextBoxView repositions the
            // window for the on-screen keyboard.
            if ((e as TouchEventArgs)?.OriginalSource.GetType().Name == "TextBoxView")
            {
                OnScreenKeyboardHelper.ReposeWindow(this);
            }
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            var focusArgs = e as KeyboardFocusChangedEventArgs;

            // If the cast yields null the condition is false, so only focus leaving a text or
            // password box closes the keyboard.
            if (focusArgs?.OldFocus is TextBox || focusArgs?.OldFocus is PasswordBox)
            {
                OnScreenKeyboardHelper.CloseOnscreenKeyboard();
            }
        }
    }
}
