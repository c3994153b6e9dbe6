/*
 * Builds the debug command that asks the device to filter one QSpy object. The filter type and a
 * 16-bit object id are packed into three payload bytes and wrapped by the base class's
 * GetSubCommandBytes. The command is sent on the programming service without a programming lock
 * and expects only a null response.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Debug {
    using System;
    using global::System.Collections.Generic;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug;
    using JetBrains.Annotations;

    /// <summary>
    /// Implementation of <see cref="IDebugFilterQSpyObjectCommandFactory"/>.
    /// </summary>
    [Obsolete(message: "Use myPiccoloProtocol.Services.Programming.Device.Debug.FilterQSpyObjectV1 instead.")]
    public class DebugFilterQSpyObjectCommandFactory : DeviceSubCommandFactory,
                                                       IDebugFilterQSpyObjectCommandFactory {
        /// <inheritdoc />
        [NotNull]
        public IPiccoloCommand<INullResponse> CreateCommand(DebugFilterObjectType objectToFilter, int qSpyObjectId) {
            // Integer division makes the limit 32767, so an id up to 0x7FFF passes. An id of 32768
            // or more throws before any bytes are built.
            if(qSpyObjectId > ushort.MaxValue / 2) {
                throw new InvalidOperationException(
                    "Object Id is an invalid value: " + qSpyObjectId);
            }

            var objectIdAsWord = (ushort)qSpyObjectId;
            // The payload is the filter type byte, then the id's high byte and low byte. For id
            // 300 (0x012C) that gives the type byte, then 0x01, then 0x2C.
            var commandBytes = new List<byte> {
                (byte)objectToFilter,
                objectIdAsWord.HighByte(),
                objectIdAsWord.LowByte(),
            };

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                PiccoloServiceType.Programming,
                GetSubCommandBytes(commandBytes),
                isProgrammingLockRequired: false);
        }

        /// <inheritdoc />
        public override byte CommandCode => 5;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 5;

        protected override DeviceCommandType CommandType => DeviceCommandType.Debug;
    }
}
