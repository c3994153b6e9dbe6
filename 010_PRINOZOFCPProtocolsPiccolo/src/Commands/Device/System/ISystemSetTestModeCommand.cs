/*
 * Defines the ushort test-mode flags and an obsolete async command that sends them along with an
 * int response payload length.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Flags]
    public enum SystemTestModeFlags : ushort
    {
        /// <summary>
        /// Bits 0x0002 and 0x0004 have no name. Values combine by OR; for example,
        /// enableFastDataLoggingMode | enableFallTrigger gives 0x0009.
        /// </summary>
        None = 0x0000,

        enableFastDataLoggingMode = 0x0001,
        enableFallTrigger = 0x0008,
        enableMultimodalTestModality = 0x0010,
        enableFastBatteryUsageLogging = 0x0020,
    }

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.SetTestModeV1b instead.")]
    public interface ISystemSetTestModeCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task SetTestMode(SystemTestModeFlags flags, int testModeResponsePayloadLength);
    }
}
