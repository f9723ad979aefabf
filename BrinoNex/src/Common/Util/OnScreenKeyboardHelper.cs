using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace BrinoNex.Common.Util
{
    /// <summary>
    /// Keeps a window clear of Windows' touch keyboard, and closes that keyboard.
    /// </summary>
    public static class OnScreenKeyboardHelper
    {
        private const uint WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;

        /// <summary>
        /// Moves the window to the top of the working area, above where the keyboard opens.
        /// </summary>
        public static void ReposeWindow(Window window)
        {
            window.Top = SystemParameters.WorkArea.Top;
        }

        public static void CloseOnscreenKeyboard()
        {
            var keyboard = FindWindow("IPTip_Main_Window", null);
            if (keyboard != IntPtr.Zero)
            {
                PostMessage(keyboard, WM_SYSCOMMAND, (IntPtr)SC_CLOSE, IntPtr.Zero);
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
    }
}
