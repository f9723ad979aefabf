/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using BrinoNex.Common;
using BrinoNex.Common.Mvvm;
using BrinoNex.Common.Settings;
using System.Windows;
using System.Windows.Controls;

namespace BrinoNex.Views
{
    public partial class CarouselView : UserControl
    {
        public CarouselView()
        {
            InitializeComponent();

        }
    }
}
