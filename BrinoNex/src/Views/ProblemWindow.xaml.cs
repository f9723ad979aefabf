using System.Windows;

namespace BrinoNex.Views
{
    /// <summary>
    /// What to do when processing has a problem: put the plug-in on the device with Select Devices.
    /// </summary>
    public partial class ProblemWindow : Window
    {
        public ProblemWindow()
        {
            InitializeComponent();
        }

        private void SelectDevices_Click(object sender, RoutedEventArgs e)
        {
            Close();
            MainWindow.RunSelectDevices("");
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
