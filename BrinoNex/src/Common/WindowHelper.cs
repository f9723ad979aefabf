using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BrinoNex.Views;

namespace BrinoNex.Common
{
    public static class WindowHelper
    {
        private const int SW_SHOW = 5;

        /// <summary>The primary screen's horizontal DPI as a scale factor of 96.</summary>
        public static double DPI_X
        {
            get
            {
                Screen.PrimaryScreen.GetDpi(DpiType.Effective, out uint dpiX, out _);
                return dpiX / 96d;
            }
        }

        /// <summary>The primary screen's vertical DPI as a scale factor of 96.</summary>
        public static double DPI_Y
        {
            get
            {
                Screen.PrimaryScreen.GetDpi(DpiType.Effective, out _, out uint dpiY);
                return dpiY / 96d;
            }
        }

        /// <summary>
        /// Opens the notification area's overflow, where the tray icon may be hidden.
        /// </summary>
        public static void ShowTrayWindow()
        {
            var overflow = FindWindow("NotifyIconOverflowWindow", null);
            if (overflow != IntPtr.Zero)
            {
                ShowWindow(overflow, SW_SHOW);
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    }
}
