/*
 * Declares an attached Point named Position that any DependencyObject can hold, with Slider given
 * as the owner type. No metadata is passed, so the default is a zero Point and a change runs no
 * callback.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrinoNex.Views.AttachedProperties
{
    public class ThumbPositionProperties
    {
        public static readonly DependencyProperty PositionProperty = DependencyProperty.RegisterAttached("Position", typeof(Point), typeof(Slider));

        public static Point GetPosition(DependencyObject obj)
        {
            return (Point)obj.GetValue(PositionProperty);
        }

        public static void SetPosition(DependencyObject obj, Point value)
        {
            obj.SetValue(PositionProperty, value);
        }
    }
}
