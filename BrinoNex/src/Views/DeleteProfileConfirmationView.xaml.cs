using System.Windows;
using BrinoNex.Models;

namespace BrinoNex.Views
{
    /// <summary>
    /// Confirms the deletion of the current profile.
    /// </summary>
    public partial class DeleteProfileConfirmationView : Window
    {
        private readonly SessionManager _model;

        public DeleteProfileConfirmationView(SessionManager model)
        {
            _model = model;
            DataContext = model.CurrentProfile;
            InitializeComponent();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            Close();
            _model.DeleteCurrentProfile();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
