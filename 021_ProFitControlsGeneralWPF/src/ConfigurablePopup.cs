/*
 * Popup base class that, each time the popup opens, sets the z-order of its native window with the
 * Win32 SetWindowPos call. The subclass's IsTopMost answer decides whether the window goes into
 * the topmost band or out of it, and the window is not moved, resized or activated.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace ProFit.Controls.General.WPF
{
    public abstract class ConfigurablePopup : Popup
    {
        #region Public Properties

        public abstract bool IsTopMost { get; }

        #endregion

        #region Private Const Fields

        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOACTIVATE = 0x0010;
        private const int HWND_TOPMOST = -1;
        private const int HWND_NOTOPMOST = -2;
        

        #endregion

        #region Menthods

        [DllImport("user32")]
        private static extern int SetWindowPos(IntPtr hWnd, int hwndInsertAfter, int x, int y, int cx, int cy, int wFlags);

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            // Looks up the native window that hosts Child, after base.OnOpened has shown the
            // popup.
            var parentHwnd = ((HwndSource)PresentationSource.FromVisual(Child)).Handle;

            SetWindowPos(parentHwnd,
                         IsTopMost ? HWND_TOPMOST : HWND_NOTOPMOST,
                         0,
                         0,
                         0,
                         0,
                         SWP_NOACTIVATE | SWP_NOMOVE | SWP_NOSIZE);
        }

        protected ConfigurablePopup() : base()
        {

        }

        #endregion
    }
}
