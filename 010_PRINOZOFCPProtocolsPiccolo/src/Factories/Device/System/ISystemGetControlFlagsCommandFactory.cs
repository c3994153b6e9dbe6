/*
 * Declares a factory contract for a command whose result is a SystemControlFlags value, and that
 * 16-bit enum itself, whose members are single bits combined with bitwise OR.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetControlFlagsV1a instead.")]
    public interface ISystemGetControlFlagsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<SystemControlFlags> CreateCommand();
    }

    [Flags]
    public enum SystemControlFlags : ushort
    {
        None = 0,
        /// <summary>
        /// Bits 8 and 9 are 0x0100 and 0x0200, so both set give 0x0300.
        /// </summary>
        InhibitNonVolatileMemoryUpdate = 1 << 8,
        InhibitNonVolatileMemoryHealthCheck = 1 << 9,
        ForceBatteryCheckToUseStreamingThreshold = 1 << 0
    }
}
