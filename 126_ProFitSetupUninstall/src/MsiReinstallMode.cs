/*
 * Reinstall mode flags, one bit each from Repair (1) to Package (1024), ORed together to form a
 * single reinstall mode value.
 */
using System;

namespace ProFit.Setup.Uninstall
{
    [Flags]
    internal enum MsiReinstallMode : uint
    {
        Repair = 1,
        FileMissing = 2,
        FileOlderVersion = 4,
        FileEqualVersion = 8,
        FileExact = 16,
        FileVerify = 32,
        FileReplace = 64,
        MachineData = 128,
        UserData = 256,
        Shortcut = 512,
        Package = 1024,
    }
}
