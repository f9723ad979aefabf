#pragma warning disable 1591

namespace BrinoNex.Views {
    
    
    /// <summary>
    /// GotItWindow
    /// </summary>
    public class GotItWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        private BrinoNex.ViewModels.GotItViewModel _viewModel;
        
        
        #line 22 "..\..\..\..\..\Views\GotItWindow.xaml"
        internal System.Windows.Controls.Grid Grid;
        
        #line default
        #line hidden
        
        
        #line 31 "..\..\..\..\..\Views\GotItWindow.xaml"
        internal System.Windows.Controls.Border border;
        
        #line default
        #line hidden
        
        
        #line 36 "..\..\..\..\..\Views\GotItWindow.xaml"
        internal System.Windows.Controls.Border PeckerBottom;
        
        #line default
        #line hidden
        
        
        #line 38 "..\..\..\..\..\Views\GotItWindow.xaml"
        internal System.Windows.Controls.Border PeckerLeft;
        
        #line default
        #line hidden
        
        
        #line 40 "..\..\..\..\..\Views\GotItWindow.xaml"
        internal System.Windows.Controls.Border PeckerRight;
        
        #line default
        #line hidden
        
        
        #line 42 "..\..\..\..\..\Views\GotItWindow.xaml"
        internal System.Windows.Controls.Border PeckerTop;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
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
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/BrinoNex;component/views/gotitwindow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\Views\GotItWindow.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.Grid = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.border = ((System.Windows.Controls.Border)(target));
            return;
            case 3:
            this.PeckerBottom = ((System.Windows.Controls.Border)(target));
            return;
            case 4:
            this.PeckerLeft = ((System.Windows.Controls.Border)(target));
            return;
            case 5:
            this.PeckerRight = ((System.Windows.Controls.Border)(target));
            return;
            case 6:
            this.PeckerTop = ((System.Windows.Controls.Border)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
