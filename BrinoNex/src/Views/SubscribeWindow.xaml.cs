/*
 * Offers a subscription. The button hands Process.Start a checkout URL carrying the stored email
 * and user id, each URL-escaped and treated as empty when null, and then closes the window.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace BrinoNex.Views
{
    /// <summary>
    /// Логика взаимодействия для SubscribeWindow.xaml
    /// </summary>
    public partial class SubscribeWindow : Window
    {
        private readonly string _email;
        private readonly string _userId;

        public SubscribeWindow(string email, string userId)
        {
            _email = email;
            _userId = userId;
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Process.Start($"https://hps.checkout.example/checkout/stripe/?email={Uri.EscapeDataString(_email ?? string.Empty)}&id={Uri.EscapeDataString(_userId ?? string.Empty)}");
            Close();
        }
    }
}
