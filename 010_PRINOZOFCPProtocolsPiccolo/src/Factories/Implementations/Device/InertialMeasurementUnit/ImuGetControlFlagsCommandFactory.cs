/*
 * Builds the inertial measurement unit's get-control-flags device sub-command and decodes its
 * reply. The command is sent on the programming service with sub-command bytes from the base
 * class. The reply goes through DecodeResponse, which checks the leading length byte and reads a
 * 16-bit flags value that follows it. Any bytes past this reply are handed back through
 * remainingBytes.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.InertialMeasurementUnit
{
    /// <inheritdoc cref="IImuGetControlFlagsCommandFactory"/>
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.GetControlFlagsV1 instead.", false)]
	public class ImuGetControlFlagsCommandFactory : DeviceSubCommandFactory, IImuGetControlFlagsCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x03;

        ///<inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.InertialMeasurementUnit;

        /// <inheritdoc />
        public IPiccoloCommand<ImuControlFlags> CreateCommand()
        {
            // DecodeResponse is passed as a method group, so the command calls it on the reply
            // segment. The third argument is true here, while most factories in this document pass
            // false.
            return new ExtendedPacketizationPiccoloCommand<ImuControlFlags>(PiccoloServiceType.Programming, GetSubCommandBytes(),
                true, DecodeResponse);
        }

        /// <summary>
        /// Expected reply layout is a length byte at index 0 and the flags in the two bytes at
        /// indexes 1 and 2. The length byte counts the bytes that follow it.
        /// </summary>
        private ImuControlFlags DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var source = (IReadOnlyList<byte>)responseFromAid;
            // This is read before any size check, so an empty segment fails at the indexer.
            var lengthField = source[0];

            // A length of 0 or 1 cannot hold the two flag bytes, so only values of 2 or more are
            // accepted.
            if (lengthField <= 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned an invalid length field in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            // The reply spans the length byte plus lengthField bytes, for example 3 bytes when the
            // length byte is 2.
            var lengthFieldPluseOne = lengthField + 1;

            if (source.Count < lengthFieldPluseOne)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned insufficient data in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            // With a length byte of 2 and a 5-byte segment, the first 3 bytes are consumed and 2
            // are returned as remaining.
            remainingBytes = responseFromAid.Skip(lengthFieldPluseOne);
            return (ImuControlFlags)source.GetUInt16(1, true);
        }

        /// <inheritdoc />
        public override int CapabilityBitIndex { get; } = 3;
    }
}
