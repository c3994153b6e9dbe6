/*
 * Message types sit in the top byte: each is its index shifted left 24 bits, so Progress is 10 <<
 * 24 = 0x0A000000 and FatalExit is zero. The enum is backed by long.
 */
namespace ProFit.Setup.Uninstall
{
    internal enum MsiInstallMessage : long
    {
        FatalExit = 0x00000000L,
        Error = 0x01000000L,
        Warning = 0x02000000L,
        User = 0x03000000L,
        Info = 0x04000000L,
        FilesInUse = 0x05000000L,
        ResolveSource = 0x06000000L,
        OutOfDiskSpace = 0x07000000L,
        ActionStart = 0x08000000L,
        ActionData = 0x09000000L,
        Progress = 0x0A000000L,
        CommonData = 0x0B000000L,
        Initialize = 0x0C000000L,
        Terminate = 0x0D000000L,
        ShowDialog = 0x0E000000L
    }
}
