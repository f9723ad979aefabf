/*
 * Shows the login choices bound to its view model, and closes the window when the view model
 * raises OnClose.
 */
using System.Windows;
using BrinoNex.ViewModels;

namespace BrinoNex.Views
{
    /// <summary>
    /// Логика взаимодействия для LoginChoices.xaml
    /// </summary>
    public partial class LoginChoicesWindow
    {
        private LoginChoicesViewModel _viewModel;

        public LoginChoicesWindow(LoginChoicesViewModel vm)
        {
            _viewModel = vm;
            DataContext = _viewModel;

            _viewModel.OnClose += Close;
            InitializeComponent();
        }
    }
}
