using System.Windows;

namespace BrinoNex.Views.AttachedProperties
{
    /// <summary>
    /// Base of the attached behaviours that act on the window an element sits in.
    /// </summary>
    public class GetWindowBase
    {
        /// <summary>
        /// The element's window, or null when it is in none.
        /// </summary>
        public static Window GetWindow(DependencyObject element)
        {
            while (element != null)
            {
                if (element is Window window)
                {
                    return window;
                }
                element = LogicalTreeHelper.GetParent(element) ?? (element as FrameworkElement)?.TemplatedParent;
            }
            return null;
        }
    }
}
