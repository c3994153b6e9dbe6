/*
 * Creates the emergency-management "get control flags" command and decodes its reply into
 * EmergencyManagementControlFlags. The decoder checks a leading length byte and requires the
 * buffer to hold that many bytes after it. It reads a 16-bit flag value from the next two bytes
 * and returns everything past the declared length as remainingBytes.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EmergencyManagement;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.EmergencyManagement
{
    /// <summary>
    ///     A factory capable of creating a piccolo command to read the control flags.
    ///     There should be one instance of this class for each Piccolo instance for each product in use.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.GetControlFlagsV1 instead.")]
    public class EmergencyManagementGetControlFlagsCommandFactory : DeviceSubCommandFactory,
        IEmergencyManagementGetControlFlagsCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode { get; } = 0x03;

        /// <inheritdoc />
        public override int CapabilityBitIndex { get; } = 0x03;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.EmergencyManagement;

        /// <inheritdoc />
        public IPiccoloCommand<EmergencyManagementControlFlags> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommand<EmergencyManagementControlFlags>(
                PiccoloServiceType.Programming,
                GetSubCommandBytes(),
                true,
                DecodeResponse);
        }

        private EmergencyManagementControlFlags DecodeResponse(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes)
        {
            var responseFromAidList = (IReadOnlyList<byte>)responseFromAid;

            var lengthField = responseFromAidList[0];

            // The two flag bytes need a length of at least 2. A larger length is accepted, and its
            // extra bytes are skipped along with the rest.
            if (lengthField < 0x02)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    "The aid returned an invalid length field in response to a command: " +
                    $"{responseFromAid.ToHexString()}");
            }

            // The length byte does not count itself, so a length of 2 consumes 3 bytes.
            var totalSubCommandLength = (int)lengthField + 1;

            if (responseFromAidList.Count < totalSubCommandLength)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    "The aid returned insufficient data in response to a command: " +
                    $"{responseFromAid.ToHexString()}");
            }

            // this is okay since we did our length check above
            remainingBytes = responseFromAid.Skip(totalSubCommandLength);

            // Reads the two bytes after the length byte as one value and casts it to the flags
            // enum. Bits with no named member stay set in the result.
            return (EmergencyManagementControlFlags)responseFromAidList.GetUInt16(1);
        }
    }
}
