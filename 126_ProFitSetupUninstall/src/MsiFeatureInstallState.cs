/*
 * Feature install states as flags, powers of two from Advertised (2) to Default (32).
 */
using System;

namespace ProFit.Setup.Uninstall
{
    [Flags]
    internal enum MsiFeatureInstallState
    {
        Advertised = 2,
        Absent = 4,
        Local = 8,
        Source = 16,
        Default = 32
    }
}
