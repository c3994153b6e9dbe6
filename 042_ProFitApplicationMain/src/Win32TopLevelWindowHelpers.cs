/*
 * Makes one native window the owner of another by writing the owner's handle into the owned
 * window's GWL_HWNDPARENT slot through SetWindowLong.
 */
using System;
using System.Runtime.InteropServices;

namespace ProFit.Application.Main
{
    public static class Win32TopLevelWindowHelpers
    {

        #region " DllImports "

        const int GWL_HWNDPARENT = -8;

        [DllImport("user32.dll")]
        static extern int SetWindowLong(HandleRef hWnd, int nIndex, int dwNewLong);

        #endregion // DllImports

        public static bool SetHwndAsOwner(HandleRef handleOfWindowToBeOwned, HandleRef handleOfOwnerWindow)
        {
            // Both handles must be non-zero; a zero handle throws ArgumentException before any
            // native call is made.
            if (handleOfWindowToBeOwned.Handle == IntPtr.Zero)
                throw new ArgumentException("Handle of window to be owned is NULL");
            if (handleOfOwnerWindow.Handle == IntPtr.Zero)
                throw new ArgumentException("Handle of owner window is NULL");
            int result = SetWindowLong(handleOfWindowToBeOwned, GWL_HWNDPARENT, handleOfOwnerWindow.Handle.ToInt32());
            // SetWindowLong returns the previous value at that index, so false comes back both on
            // failure and when the window had no owner before.
            if (result != 0)
                return true;
            else
                return false;
        }

    }
}
