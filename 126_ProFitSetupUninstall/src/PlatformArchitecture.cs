/*
 * Architecture flags as a uint, with Current at zero meaning no bit is set.
 */
using System;

namespace ProFit.Setup.Uninstall
{
    [Flags]
    internal enum PlatformArchitecture : uint
    {
        Current = 0,
        X86 = 1,
        IA64 = 2
    }
}
