using System.Windows;
using System.Windows.Controls;
using BrinoNex.ViewModels;

namespace BrinoNex.Views.AttachedProperties
{

    /// <summary>
    /// This class will handle the behavior of the window.
    /// </summary>
    public class WindowBehaviours : GetWindowBase
    {

        /// <summary>
        /// Gets the close.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>bool.</returns>
        public static bool GetClose(DependencyObject obj) => (bool)obj.GetValue(CloseProperty);

        /// <summary>
        /// Sets the close.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public static void SetClose(DependencyObject target, bool value) => target.SetValue(CloseProperty, value);

        // Using a DependencyProperty as the backing store for Close.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CloseProperty = DependencyProperty.RegisterAttached("Close", typeof(bool), typeof(WindowBehaviours), new UIPropertyMetadata(false, OnClose));

        /// <summary>
        /// Raises the <see cref="E:Close" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnClose(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Only Buttons take part. The Click handler is added on each change to true and is
            // never removed.
            if (!(sender is Button button)) return;
            if (!(e.NewValue is bool) || !(bool)e.NewValue) return;
            // The window is captured now, so the button always acts on the window it sat in when
            // this value was set.
            var window = GetWindow(sender);
            if (window != null)
                button.Click += (s, ea) => window.Close();
        }

        /// <summary>
        /// Gets the hide.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>bool.</returns>
        public static bool GetHide(DependencyObject obj)
        {
            return (bool)obj.GetValue(HideProperty);
        }

        /// <summary>
        /// Sets the hide.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public static void SetHide(DependencyObject target, bool value)
        {
            target.SetValue(HideProperty, value);
        }

        // Using a DependencyProperty as the backing store for Hide.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HideProperty = DependencyProperty.RegisterAttached("Hide", typeof(bool), typeof(WindowBehaviours), new UIPropertyMetadata(false, OnHide));

        /// <summary>
        /// Raises the <see cref="E:Hide" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnHide(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is Button button)) return;
            if (!(e.NewValue is bool) || !(bool)e.NewValue) return;
            
            var window = GetWindow(sender);
            if (window != null)
                button.Click += (s, ea) => window.WindowState = WindowState.Minimized;

        }

        /// <summary>
        /// Gets the maximize.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>bool.</returns>
        public static bool GetMaximize(DependencyObject obj)
        {
            return (bool)obj.GetValue(MaximizeProperty);
        }

        /// <summary>
        /// Sets the maximize.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public static void SetMaximize(DependencyObject target, bool value)
        {
            target.SetValue(MaximizeProperty, value);
        }

        // Using a DependencyProperty as the backing store for Maximize.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MaximizeProperty = DependencyProperty.RegisterAttached("Maximize", typeof(bool), typeof(WindowBehaviours), new UIPropertyMetadata(false, OnMaximize));

        /// <summary>
        /// Raises the <see cref="E:Maximize" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnMaximize(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is Button button)) return;
            if (!(e.NewValue is bool) || !(bool)e.NewValue) return;
            var window = GetWindow(sender);
            if (window != null)
                button.Click += (s, ea) => 
                {
                    // The toggle state lives in the view model, so the button does nothing unless
                    // the DataContext is a MainViewModel.
                    if (!(window.DataContext is MainViewModel viewModel)) return;
                    if (!viewModel.IsMaximized)
                    {
                        // The bounds are saved before the width changes so that the restore below
                        // returns to them.
                        viewModel.NormalLeft = window.Left;
                        viewModel.NormalWidth = window.Width;
                        viewModel.IsMaximized = true;
                        // Only the horizontal extent and Left change, and WindowState is left
                        // alone. Example: a work area from 60 to 1920 gives Left 60 and Width 1860.
                        window.Width = SystemParameters.WorkArea.Width;
                        window.Left = SystemParameters.WorkArea.Left;
                    }
                    else
                    {
                        // This restores the bounds saved when the window was widened.
                        window.Left = viewModel.NormalLeft;
                        window.Width = viewModel.NormalWidth;
                        viewModel.IsMaximized = false;
                    }
                };
        }
    }
}
