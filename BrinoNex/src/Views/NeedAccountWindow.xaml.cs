using System.Windows;

namespace BrinoNex.Views
{
    /// <summary>
    /// Where a user without an account learns how to get one.
    /// </summary>
    public partial class NeedAccountWindow : Window
    {
        public NeedAccountWindow()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
