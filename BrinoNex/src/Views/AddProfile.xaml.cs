/*
 * Window for naming a new profile, which SessionManager adds when the button is clicked; typing in
 * the name box hides the error label.
 */
namespace BrinoNex.Views {
    using BrinoNex.Models;
    using System.Windows;
    using System.Windows.Controls;

    public partial class AddProfile : System.Windows.Window {
        private SessionManager _model;

        public AddProfile(SessionManager model) {

            this._model = model;

            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e) {

            // The window closes before the add runs, so the success box appears after the dialog
            // is gone, and a false result shows nothing.
            Close();

            if (this._model.AddProfile(NameTextBox.Text)) {

                Views.MessageBox.Create("Profile successfully saved. ", string.Empty, "", false).ShowDialog();
            }
        }

        private void NameTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ErrorLabel.Visibility = Visibility.Hidden;
        }
    }
}
