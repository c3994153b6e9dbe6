/*
 * Reads the current process's GDI object count through the Win32 GetGuiResources call. The count
 * is taken once at construction and again on each read of HandleCount, which queries afresh each
 * time rather than caching a value.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using PRINOZO.Common.Logging;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Dialogs;

public class GDICounter : IDisposable
{
    #region Constants
    private const int GR_GDIOBJECTS = 0; // Count of GDI objects
    private const int GR_USEROBJECTS = 1;
    #endregion Constants

    private int intialHandleCount = 0;

    /// <summary>
    /// uiFlags selects the counter kind: 0 for GDI objects and 1 for user objects, matching the
    /// constants above.
    /// </summary>
    [DllImport("User32", CharSet = CharSet.Auto, ExactSpelling = true)]
    public static extern int GetGuiResources(IntPtr hProcess, int uiFlags);

    #region Construction
    public GDICounter() : this(true) {}

    public GDICounter(bool alertOnHandleDifference)
    {
        intialHandleCount = GetGDIObjects();
        _alertOnHandleDifference = alertOnHandleDifference;
    }

    private int GetGDIObjects()
    {
        var hProcess = Process.GetCurrentProcess().Handle;

        // A zero handle yields 0, so a count of 0 can mean no objects or no usable handle.
        if (hProcess != IntPtr.Zero)
        {
            return GetGuiResources(hProcess, GR_GDIOBJECTS);
        }

        return 0;
    }

    private bool _alertOnHandleDifference = true;
    #endregion Construction

    #region IDisposable Members

    public void Dispose()
    {
    }

    public int HandleCount
    {
        get
        {
            return GetGDIObjects();
        }
    }
    #endregion
}
