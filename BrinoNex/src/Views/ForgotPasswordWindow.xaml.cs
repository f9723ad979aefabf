using System.Windows;
using System.Windows.Controls;
using BrinoNex.Models;

namespace BrinoNex.Views
{
    /// <summary>
    /// Asks for the account's email and has the profile server send a password reset.
    /// </summary>
    public partial class ForgotPasswordWindow : Window
    {
        private readonly SessionManager _model;

        public ForgotPasswordWindow(SessionManager model)
        {
            _model = model;
            InitializeComponent();
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            if (!Utils.IsValidEmail(EmailTextBox.Text))
            {
                ErrorText.Visibility = Visibility.Visible;
                return;
            }
            Close();
            _model.ForgotPassword(EmailTextBox.Text);
        }

        private void EmailTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ErrorText.Visibility = Visibility.Collapsed;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
