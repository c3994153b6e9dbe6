/*
 * Sets the fixed identifiers for the V2 record-count command: service 2 and command byte 0x1B as
 * in V1, but subcommand and capability bit 13, which is what sets it apart from V1 on the wire.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal partial class InternalMmGetNumberOfRecordsAvailableV2Command
    {
        public const int CapabilityBitIndex = 13;

        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 0x1B;
        public static byte SubcmdId { get; } = CapabilityBitIndex;

        private readonly bool _isProgrammingLockRequired;
    }
}
