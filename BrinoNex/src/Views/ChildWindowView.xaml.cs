using System.Windows;
using System.Windows.Input;
using BrinoNex.ViewModels;

namespace BrinoNex.Views
{
    /// <summary>
    /// The window ViewModelBase.Show opens for a child window view model.
    /// </summary>
    public partial class ChildWindowView : Window
    {
        public ChildWindowView()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((DataContext as ChildWindowViewModelBase)?.EnableWindowDrag == true)
            {
                DragMove();
            }
        }
    }
}
