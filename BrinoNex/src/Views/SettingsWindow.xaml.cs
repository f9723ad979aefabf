using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using BrinoNex.ViewModels;

namespace BrinoNex.Views
{
    /// <summary>
    /// Class for the settings window
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private readonly analytics.AnalyticsMgr analyticsMgr = analytics.AnalyticsMgr.getInstance();
        private SettingsViewModel _viewModel;

        /// <summary>
        /// Constructor to pass a view model to be the window's data context
        /// </summary>
        /// <param name="vm">The view model for the window to use as it's data context</param>
        public SettingsWindow(SettingsViewModel vm)
        {
            this._viewModel = vm;
            this.DataContext = this._viewModel;
            InitializeComponent();
            // Must follow InitializeComponent, which creates VersionLabel. This is the version of
            // the assembly holding this window, shown through its ToString, for example 1.2.0.0.
            this.VersionLabel.Content = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
