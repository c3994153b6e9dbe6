/*
 * Declares three parameterless delegate types, one of them returning an IOfficeSystemRoot, and a
 * serializable WINDOWPLACEMENT struct.
 */
using System;
using System.Runtime.InteropServices;

namespace ProFit.Host.Common
{
    public delegate void ClosedEventHandler();

    public delegate void ModalEventHandler();

    public delegate ProFit.OfficeSystem.IOfficeSystemRoot OfficeSystemRootProvider();

    /// <summary>
    /// Sequential layout keeps the fields in declared order for native interop.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }
}
