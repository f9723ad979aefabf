namespace BrinoNex.Views {
    
    
    /// <summary>
    /// GotItWindow
    /// </summary>
    public partial class GotItWindow : System.Windows.Window {
        
        private BrinoNex.ViewModels.GotItViewModel _viewModel;
        
        public GotItWindow(BrinoNex.ViewModels.GotItViewModel model) {
            _viewModel = model;
            this.DataContext = _viewModel;
            _viewModel.OnClose += new System.Action(Close);
            InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(GotItWindow_Loaded);
            WindowState = System.Windows.WindowState.Maximized;
            Repose();
        }
        
        private void Repose() {
            BrinoNex.Common.Util.Taskbar taskbar = new BrinoNex.Common.Util.Taskbar();
            System.Drawing.Rectangle bounds = taskbar.Bounds;
            switch (taskbar.Position)
            {
            case BrinoNex.Common.Util.TaskbarPosition.Left:
                Grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                Grid.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                Grid.Margin = new System.Windows.Thickness(bounds.Width / BrinoNex.Common.WindowHelper.DPI_X, 0d, 0d, 0d);
                ShowPecker(PeckerLeft);
                return;
            case BrinoNex.Common.Util.TaskbarPosition.Top:
                Grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                Grid.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                Grid.Margin = new System.Windows.Thickness(Grid.Width / BrinoNex.Common.WindowHelper.DPI_X, bounds.Height / BrinoNex.Common.WindowHelper.DPI_Y, 0d, 0d);
                ShowPecker(PeckerTop);
                return;
            case BrinoNex.Common.Util.TaskbarPosition.Right:
                Grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                Grid.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                Grid.Margin = new System.Windows.Thickness(0d, 0d, bounds.Width / BrinoNex.Common.WindowHelper.DPI_X, 0d);
                ShowPecker(PeckerRight);
                return;
            default:
                Grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                Grid.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                Grid.Margin = new System.Windows.Thickness(Grid.Width / BrinoNex.Common.WindowHelper.DPI_X, 0d, 0d, bounds.Height / BrinoNex.Common.WindowHelper.DPI_Y);
                ShowPecker(PeckerBottom);
                return;
            }
        }
        
        private void ShowPecker(System.Windows.Controls.Border visiblePecker) {
            PeckerBottom.Visibility = System.Windows.Visibility.Hidden;
            PeckerLeft.Visibility = System.Windows.Visibility.Hidden;
            PeckerRight.Visibility = System.Windows.Visibility.Hidden;
            PeckerTop.Visibility = System.Windows.Visibility.Hidden;
            visiblePecker.Visibility = System.Windows.Visibility.Visible;
        }
        
        private void GotItWindow_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            BrinoNex.Common.WindowHelper.ShowTrayWindow();
        }
    }
}
