/*
 * Wraps two user32 calls so that the splash screen window can be found by its window class name
 * and asked to close.
 */
using System;
using System.Runtime.InteropServices;

namespace ProFit.Application.Main
{
    public struct Win32
    {

        public const int WM_CLOSE = 0x0010; //  10, 16

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int PostMessage(IntPtr hWnd, int message, IntPtr wParam, IntPtr lParam);

        public static void CloseSplashScreen()
        {
            // FindWindow returns IntPtr.Zero when no window of this class exists, so the call does
            // nothing once the splash screen is gone.
            var hwnd = FindWindow("ProFitSplashScreen", null);
            if (hwnd != IntPtr.Zero)
            {
                // PostMessage only queues WM_CLOSE and returns without waiting for the splash
                // window to handle it.
                PostMessage(hwnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

    }
}
