/*
 * Creates the emergency-management "read status" command and decodes its reply into
 * EmergencyManagementStatusFlags. The decoder checks a leading length byte that excludes itself
 * and requires that many bytes to follow. It takes the single byte after the length as the flags
 * and returns the bytes past the declared length as remainingBytes.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EmergencyManagement;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.EmergencyManagement
{
    /// <summary>
    ///     A factory capable of creating a piccolo command to read the status flags.
    ///     There should be one instance of this class for each Piccolo instance for each product in use.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.GetStatusV1 instead.")]
    public class EmergencyManagementReadStatusCommandFactory : DeviceSubCommandFactory,
        IEmergencyManagementReadStatusCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode { get; } = 0x02;

        /// <inheritdoc />
        public override int CapabilityBitIndex { get; } = 0x02;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.EmergencyManagement;

        /// <inheritdoc />
        public IPiccoloCommand<EmergencyManagementStatusFlags> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommand<EmergencyManagementStatusFlags>(
                PiccoloServiceType.Programming,
                GetSubCommandBytes(),
                false,
                DecodeResponse);
        }

        /// <summary>
        /// Fits the decoder shape the command takes: it returns the decoded value and reports the
        /// unconsumed bytes through the out parameter.
        /// </summary>
        private EmergencyManagementStatusFlags DecodeResponse(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes)
        {
            var responseFromAidList = (IReadOnlyList<byte>)responseFromAid;

            var lengthField = responseFromAidList[0];

            // One status byte needs a length of at least 1, so a length of 0 is rejected.
            if (lengthField < 0x01)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    "The aid returned an invalid length field in response to a command: " +
                    $"{responseFromAid.ToHexString()}");
            }

            // A length of 1 consumes 2 bytes, so the next data starts at index 2 of this segment.
            // A length of 3 would also skip the two bytes beyond the flags.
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

            // Only one byte is read, whatever the declared length, and undefined bits pass through
            // the enum cast unchanged.
            return (EmergencyManagementStatusFlags)responseFromAidList[1];
        }
    }
}
