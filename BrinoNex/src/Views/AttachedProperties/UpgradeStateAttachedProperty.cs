/*
 * Stores an UpgradeStates value on any DependencyObject through GetUpgradeState and
 * SetUpgradeState. It is registered without metadata, so it holds the enum's default value until
 * set, and a change runs no callback in this class.
 */
using System.Windows;

using BrinoNex.Services;

namespace BrinoNex.Views.AttachedProperties
{
    public class UpgradeStateAttachedProperty
    {
        public static readonly DependencyProperty UpgradeStateProperty = DependencyProperty.RegisterAttached("UpgradeState", typeof(UpgradeStates), typeof(UpgradeStateAttachedProperty));

        public static UpgradeStates GetUpgradeState(DependencyObject obj)
        {
            return (UpgradeStates)obj.GetValue(UpgradeStateProperty);
        }

        public static void SetUpgradeState(DependencyObject obj, UpgradeStates value)
        {
            obj.SetValue(UpgradeStateProperty, value);
        }
    }
}
