/*
 * Builds the command that asks the device firmware upgrade subsystem to carry out one request
 * type. The reply is a single byte read as a DfuErrors value. The command bytes are laid out here
 * directly rather than through GetSubCommandBytes.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.DeviceFirmwareUpgrade {
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;
    using PRINOZO.FCP.Protocols.Piccolo.Generated;
    using System;
    using JetBrains.Annotations;

    /// <summary>
    /// Implementation of <see cref="IDeviceFirmwareUpgradeRequestOperationCommandFactory"/>.
    /// </summary>
    [Obsolete(message: "Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.RequestV1 instead.")]
    public class DeviceFirmwareUpgradeRequestOperationCommandFactory
        : DeviceSubCommandFactory,
          IDeviceFirmwareUpgradeRequestOperationCommandFactory {
        public override byte CommandCode => 6;

        public override int CapabilityBitIndex => 6;

        protected override DeviceCommandType CommandType => DeviceCommandType.DeviceFirmwareUpgrade;

        [NotNull]
        public IPiccoloCommand<DfuErrors> CreateCommand(DfuRequestsV1 requestType) {
            // Any bits of requestType that HasUndefinedFlags reports as undefined make the call
            // throw, with those bits in the message.
            if(requestType.HasUndefinedFlags(out var undefinedFlags)) {
                throw new ArgumentOutOfRangeException($"Undefined request type {undefinedFlags}");
            }

            // Four bytes in order: the command type, command code 6, a literal 1, then the request
            // value cast to a byte.
            var commandBytes = new[] {
                (byte)CommandType,
                CommandCode,
                (byte)1,
                (byte)requestType,
            };

            // The command is sent without a programming lock, and the reply is expected to carry
            // one data byte holding the DfuErrors value.
            return new ExtendedPacketizationPiccoloCommandReturningEnumeration<DfuErrors>(
                PiccoloServiceType.Programming, 
                commandBytes,
                false,
                responseDataLength: 1);
        }
    }
}
