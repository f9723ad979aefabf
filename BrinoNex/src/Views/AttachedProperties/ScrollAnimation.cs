/*
 * Scrolls a ListBox's own ScrollViewer horizontally, with an animation, so that the selected item
 * starts at the left edge. Setting IsEnabled true on a ListBox waits for its first Loaded event.
 * It then gives the scroller a 200 ms TimeDuration and hooks SelectionChanged, Loaded and
 * LayoutUpdated. Each of these handlers sums the widths of the items before the selection and
 * starts a storyboard on the scroller's attached HorizontalOffset. That property's change callback
 * calls ScrollToHorizontalOffset, because ScrollViewer.HorizontalOffset itself is read-only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BrinoNex.Views.AttachedProperties
{
    public static class ScrollAnimation
    {
        /// <summary>
        /// A storyboard cannot drive the ScrollViewer's read-only offset, so each animated value
        /// lands in this property and the callback forwards it. The default is 0.0.
        /// </summary>
        public static DependencyProperty HorizontalOffsetProperty = DependencyProperty.RegisterAttached("HorizontalOffset", typeof(double), typeof(ScrollAnimation),
                new UIPropertyMetadata(0.0, new PropertyChangedCallback(OnHorizontalOffsetChanged)));
 
        public static void SetHorizontalOffset(FrameworkElement target, double value)
        {
            target.SetValue(HorizontalOffsetProperty, value);
        }
 
        public static double GetHorizontalOffset(FrameworkElement target)
        {
            return (double)target.GetValue(HorizontalOffsetProperty);
        }
 
        /// <summary>
        /// AnimateScroll reads this from the ScrollViewer, not from the ListBox. The default is
        /// zero, and ListBoxFirstLoaded sets it to 200 ms.
        /// </summary>
        public static DependencyProperty TimeDurationProperty = DependencyProperty.RegisterAttached("TimeDuration", typeof(TimeSpan), typeof(ScrollAnimation), new PropertyMetadata(new TimeSpan(0, 0, 0, 0, 0)));
 
        public static void SetTimeDuration(FrameworkElement target, TimeSpan value)
        {
            target.SetValue(TimeDurationProperty, value);
        }
 
        public static TimeSpan GetTimeDuration(FrameworkElement target)
        {
            return (TimeSpan)target.GetValue(TimeDurationProperty);
        }
 
        private static void OnHorizontalOffsetChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // A target that is not a ScrollViewer keeps the value, but nothing scrolls.
            if (target is ScrollViewer scrollViewer) scrollViewer.ScrollToHorizontalOffset((double)e.NewValue);
        }
 
        public static DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ScrollAnimation), new UIPropertyMetadata(false, OnIsEnabledChanged));
 
        public static void SetIsEnabled(FrameworkElement target, bool value)
        {
            target.SetValue(IsEnabledProperty, value);
        }
 
        public static bool GetIsEnabled(FrameworkElement target)
        {
            return (bool)target.GetValue(IsEnabledProperty);
        }
 
        private static void OnIsEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The scroller is looked up on Loaded because the template is not applied before then.
            // True subscribes; false detaches the behaviour.
            if (!(sender is ListBox myListBox)) return;
            // All four handlers are removed first, so setting true again does not subscribe twice
            // and setting false leaves none attached. Removing a handler that is not attached has
            // no effect.
            myListBox.Loaded -= ListBoxFirstLoaded;
            myListBox.SelectionChanged -= ListBoxSelectionChanged;
            myListBox.Loaded -= ListBoxLoaded;
            myListBox.LayoutUpdated -= ListBoxLayoutUpdated;
            if ((bool)e.NewValue) myListBox.Loaded += ListBoxFirstLoaded;
        }
 
        private static void AnimateScroll(ScrollViewer scrollViewer, double ToValue)
        {
            // From is the current offset, so each animation starts where the scroller is now, even
            // partway through an earlier animation.
            var animation = new DoubleAnimation
            {
                From = scrollViewer.HorizontalOffset,
                To = ToValue,
                Duration = new Duration(GetTimeDuration(scrollViewer)),
            };
            var sb = new Storyboard();
            sb.Children.Add(animation);
            Storyboard.SetTarget(animation, scrollViewer);
            Storyboard.SetTargetProperty(animation, new PropertyPath(HorizontalOffsetProperty));
            sb.Begin();
        }
 
        private static void UpdateScrollPosition(object sender)
        {
            if (!(sender is ListBox listBox)) return;
            // Example: items 80, 120 and 100 wide with SelectedIndex 2 give 80 + 120 = 200.
            // SelectedIndex -1 or 0 gives 0. Items whose container has not been generated add
            // nothing, so the offset can fall short.
            double xPos = 0;
            for (var i = 0; i < listBox.SelectedIndex; i++)
            {
                if (!(listBox.ItemContainerGenerator.ContainerFromItem(listBox.Items[i]) is ListBoxItem item)) continue;
                xPos = xPos + item.ActualWidth;
            }
            AnimateScroll(Scroller(listBox), xPos);
        }
 
        private static void ListBoxFirstLoaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is ListBox listBox)) return;
            // Once per ListBox: the handlers below stay when it is unloaded and loaded again.
            listBox.Loaded -= ListBoxFirstLoaded;
            // The duration is set on the scroller because AnimateScroll reads it from the
            // ScrollViewer it animates.
            SetTimeDuration(Scroller(listBox), new TimeSpan(0, 0, 0, 0, 200));

            listBox.SelectionChanged += ListBoxSelectionChanged;
            listBox.Loaded += ListBoxLoaded;
            listBox.LayoutUpdated += ListBoxLayoutUpdated;
        }

        /// <summary>
        /// The ListBox's own scroller. This assumes the ListBox template's root is a Border whose
        /// first child is the ScrollViewer; any other shape makes the cast throw.
        /// </summary>
        private static ScrollViewer Scroller(ListBox listBox) => (ScrollViewer)VisualTreeHelper.GetChild((Border)VisualTreeHelper.GetChild(listBox, 0), 0);

        /// <summary>
        /// LayoutUpdated recomputes the target after layout passes, for example once item widths
        /// have been measured. All three handlers run the same calculation.
        /// </summary>
        private static void ListBoxLayoutUpdated(object sender, EventArgs e) => UpdateScrollPosition(sender);

        private static void ListBoxLoaded(object sender, RoutedEventArgs e) => UpdateScrollPosition(sender);
 
        private static void ListBoxSelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateScrollPosition(sender);
    }
}
