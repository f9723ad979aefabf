using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BrinoNex.Views.AttachedProperties
{
    /// <summary>
    /// Class that handles all the normal Window handling and also makes it re-sizeable.
    /// </summary>
    public class MainWindowResizing : GetWindowBase
    {
        /// <summary>
        /// Setting this to true on a Thumb makes dragging it move the window's left edge while the
        /// right edge stays put; other targets and false values do nothing.
        /// </summary>
        public static readonly DependencyProperty LeftBorderProperty = DependencyProperty.RegisterAttached("LeftBorder", typeof(bool), typeof(MainWindowResizing), new UIPropertyMetadata(false, new PropertyChangedCallback(LeftResizingEnable)));
        
        public static void SetLeftBorder(DependencyObject target, bool value)
        {
            target.SetValue(LeftBorderProperty, value);
        }

        /// <summary>
        /// Called when [left border changes].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments</param>
        private static void LeftResizingEnable(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // A handler is added only on a change to true on a Thumb, and setting the value back
            // to false does not remove it.
            if (!(sender is Thumb target)) return;
            if (!(e.NewValue is bool)) return;
            if (!(bool)e.NewValue) return;
            {
                var window = GetWindow(sender);

                // If no window is found, the thumb gets no handler and dragging it has no effect.
                if (window != null)
                    target.DragDelta += (s, ea) => ThumbLeft_DragDelta(window, ea);
            }
        }

        /// <summary>
        /// Handles the Moved event of the thumb leftcontrol.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="e">The <see cref="DragDeltaEventArgs"/> instance containing the event data.</param>
        private static void ThumbLeft_DragDelta(Window window, DragDeltaEventArgs e)
        {
            double left;
            double width;

            // A drag to the left has a negative change, so Width grows and Left shrinks by the
            // same amount. Example: Left 100, Width 800, change -50 gives Left 50, Width 850.
            if (window.Width - e.HorizontalChange < window.MinWidth)
            {
                // Only the slack above MinWidth is applied, so the right edge stays fixed.
                // Example: Width 500, MinWidth 400, change +150 gives Left +100, Width 400.
                var offset = window.Width - window.MinWidth;
                left = window.Left + offset;

                width = window.MinWidth;
            }
            else
            {
                width = window.Width - e.HorizontalChange;
                left = window.Left + e.HorizontalChange;
            }

            // The old Left is added back into the width so the right edge does not move. Example:
            // Left 30, Width 800 gives Left 0, Width 830.
            if (left < 0)
            {
                width = window.Width + window.Left;
                left = 0;
            }

            window.Left = left;
            window.Width = width;
        }

        public static readonly DependencyProperty RightBorderProperty = DependencyProperty.RegisterAttached("RightBorder", typeof(bool), typeof(MainWindowResizing), new UIPropertyMetadata(false, new PropertyChangedCallback(RightResizingEnable)));
        
        public static void SetRightBorder(DependencyObject target, bool value)
        {
            target.SetValue(RightBorderProperty, value);
        }

        /// <summary>
        /// Called when [right border changes].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void RightResizingEnable(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is Thumb target)) return;
            if (!(e.NewValue is bool)) return;
            if (!(bool)e.NewValue) return;
            var window = GetWindow(sender);
            if (window != null)
                target.DragDelta += (s, ea) => ThumbRight_DragDelta(window, ea);
        }

        /// <summary>
        /// Handles the Moved event of the thumb rightcontrol.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="e">The <see cref="DragDeltaEventArgs"/> instance containing the event data.</param>
        private static void ThumbRight_DragDelta(Window window, DragDeltaEventArgs e)
        {
            // This sum is only used for the MinWidth test below.
            var width = window.Width + e.HorizontalChange;

            // The work area limit is checked first, so it wins over MinWidth. Example: work area
            // right 1920, Left 1000, Width 900, change +50 gives Width 920.
            if (window.Left + window.Width + e.HorizontalChange > SystemParameters.WorkArea.Right)
            {
                window.Width = SystemParameters.WorkArea.Right - window.Left;
            }
            else if (width < window.MinWidth)
            {
                window.Width = window.MinWidth;
            }
            else
            {
                window.Width += e.HorizontalChange;
            }
        }
    }
}
