/*
 * Log mode bits run from 1 << 0 to 1 << 14, and 1 << 5 is skipped. Progress, Initialize and
 * Terminate reuse the bits of PropertyDump, Verbose and ExtraDebug. ExternalUI ORs nine members
 * into 0x4F0F (20239), so it also sets the PropertyDump bit.
 */
using System;

namespace ProFit.Setup.Uninstall
{
    [Flags]
    internal enum MsiInstallLogMode : UInt32
    {
        None = 0,

        FatalExit = 1 << 0,
        Error = 1 << 1,
        Warning = 1 << 2,
        User = 1 << 3,
        Info = 1 << 4,
        ResolveSource = 1 << 6,
        OutOfDiskSpace = 1 << 7,
        ActionStart = 1 << 8,
        ActionData = 1 << 9,
        CommonData = 1 << 11,
        PropertyDump = 1 << 10,
        Verbose = 1 << 12,
        ExtraDebug = 1 << 13,
        Progress = 1 << 10,
        Initialize = 1 << 12,
        Terminate = 1 << 13,
        ShowDialog = 1 << 14,
        ExternalUI = FatalExit | Error | Warning | User | ActionStart | ActionData | Progress | CommonData | ShowDialog,
    }
}
