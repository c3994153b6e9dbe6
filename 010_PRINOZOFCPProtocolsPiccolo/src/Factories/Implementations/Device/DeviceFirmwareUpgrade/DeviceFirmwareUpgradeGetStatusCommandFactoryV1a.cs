/*
 * Provides the V1a firmware upgrade status command, which sends sub-command code 2 on the
 * programming service without a programming lock. DecodeResponse parses the length-prefixed reply
 * into three flags (ready, request in progress, parcel write in progress), a DfuStatesV1 state and
 * a DfuErrors code. The decoder rejects short segments and short length fields before reading. It
 * then consumes exactly the declared length plus one byte.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.DeviceFirmwareUpgrade {
    using System;
    using global::System.Collections.Generic;
    using PRINOZO.Common.Parameters.MemoryModel;
    using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;
    using PRINOZO.FCP.Protocols.Piccolo.Generated;
    using JetBrains.Annotations;

    /// <summary>
    /// Implementation of <see cref="IDeviceFirmwareUpgradeGetStatusCommandFactoryV1a"/>.
    /// </summary>
    [Obsolete(message: "Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetStatusV1a instead.")]
    public class DeviceFirmwareUpgradeGetStatusCommandFactoryV1a
        : DeviceSubCommandFactory,
          IDeviceFirmwareUpgradeGetStatusCommandFactoryV1a {
        /// <summary>
        /// The smallest accepted segment: a length byte, a flag byte, a state byte and an error
        /// byte.
        /// </summary>
        private const int MinimumStatusByteLength = 4;
        private const byte SubsystemReadyFlagMask    = 0b0000_0001;
        private const byte RequestInProgressMask     = 0b0000_0010;
        private const byte ParcelWriteInProgressMask = 0b0000_0100;

        public override byte CommandCode => 2;

        /// <summary>
        /// The capability bit index depends on AddressRange.GetBitCount(1, 6), not on the command
        /// code.
        /// </summary>
        public override int CapabilityBitIndex =>
            AddressRange.GetBitCount(1, 6);

        protected override DeviceCommandType CommandType => DeviceCommandType.DeviceFirmwareUpgrade;

        /// <summary>
        /// DecodeResponse is public and is used as the command's decoding function. It can also be
        /// called directly on a received segment.
        /// </summary>
        public DeviceFirmwareUpgradeStatus DecodeResponse(
            ArraySegment<byte>  responseFromAid,
            out ArraySegment<byte> remainingBytes) {
            // A segment of fewer than four bytes throws before index 0 is read, so the later reads
            // of indices 1 to 3 stay in range.
            if(responseFromAid.Count < MinimumStatusByteLength) {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    $"Response from aid had length of {responseFromAid.Count} "
                    + $"but expected {MinimumStatusByteLength}");
            }

            IReadOnlyList<byte> buffer = responseFromAid;
            var lengthField = buffer[0];
            // The length field must cover the three data bytes, so 0x03 is the smallest value
            // accepted.
            if(lengthField < MinimumStatusByteLength - 1) {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    $"DFU status response from aid has length field of {lengthField} "
                    + $"but expected at least {MinimumStatusByteLength - 1}");
            }

            // Each flag is one bit of byte 1. For 0x05 the subsystem is ready and a parcel write
            // is in progress, but no request is.
            var isSubsystemReady        = (buffer[1] & SubsystemReadyFlagMask) != 0;
            var isRequestInProgress     = (buffer[1] & RequestInProgressMask) != 0;
            var isParcelWriteInProgress = (buffer[1] & ParcelWriteInProgressMask) != 0;

            remainingBytes = responseFromAid.Skip(count: lengthField + 1);

            // The state and error bytes are cast straight to their enums, so values that have no
            // named member pass through unchanged.
            return new DeviceFirmwareUpgradeStatus(
                isSubsystemReady,
                isRequestInProgress,
                isParcelWriteInProgress,
                (DfuStatesV1)buffer[2],
                (DfuErrors)buffer[3]);
        }

        [NotNull]
        public IPiccoloCommand<DeviceFirmwareUpgradeStatus> CreateCommand() =>
            new ExtendedPacketizationPiccoloCommand<DeviceFirmwareUpgradeStatus>(
                PiccoloServiceType.Programming,
                commandBytes: GetSubCommandBytes(),
                isProgrammingLockRequired: false,
                responseDecodingFunc: DecodeResponse);
    }
}
