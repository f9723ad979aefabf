using System.Windows;

namespace BrinoNex.Views
{
    /// <summary>
    /// The local help, opened when the online help can't be shown.
    /// </summary>
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
