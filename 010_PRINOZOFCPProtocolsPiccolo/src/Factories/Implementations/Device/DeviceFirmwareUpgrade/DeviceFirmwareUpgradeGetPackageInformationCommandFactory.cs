/*
 * Creates the firmware-upgrade "get package information" command and decodes its reply into a
 * DeviceFirmwareUpgradePackageInformation. The reply starts with a length byte that excludes
 * itself. An 8-byte body carries two integers; a longer body must be at least 10 bytes and adds a
 * 16-bit value. The decoder returns the bytes after the declared length as remainingBytes, so
 * later data in the same response can still be parsed.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.DeviceFirmwareUpgrade
{
    /// <summary>
    ///     Gets package information.
    ///     There should be one instance of this class for each Piccolo instance for each product in use.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetPackageInfoV1a instead.")]
    public class DeviceFirmwareUpgradeGetPackageInformationCommandFactory : DeviceSubCommandFactory,
        IDeviceFirmwareUpgradeGetPackageInformationCommandFactory
    {
        /// <summary>
        /// Room for two 4-byte integers, read at offsets 1 and 5.
        /// </summary>
        private const int MinimumPackageInformationLength = 8;
        /// <summary>
        /// The extra 16-bit value, read at offset 9 when the body is longer than 8.
        /// </summary>
        private const int V1aCommandAdditionalByteCount = 2;

        /// <inheritdoc />
        public override byte CommandCode => 0x05;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 0x05;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.DeviceFirmwareUpgrade;

        /// <inheritdoc />
        public IPiccoloCommand<DeviceFirmwareUpgradePackageInformation> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommand<DeviceFirmwareUpgradePackageInformation>(
                (PiccoloServiceType)0x02,
                GetSubCommandBytes(),
                true,
                DecodePackageInformationResponse);
        }

        private static DeviceFirmwareUpgradePackageInformation DecodePackageInformationResponse(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes)
        {
            // ArraySegment's list indexer counts from the segment's offset, so index 0 is the
            // first byte of this reply, not of the underlying array.
            var responseFromAidList = (IReadOnlyList<byte>)responseFromAid;
            int packageInformationLength = responseFromAidList[0];

            packageInformationLength.ThrowIfLessThan(nameof(responseFromAid), MinimumPackageInformationLength);

            // A length of 9 is rejected here; 8, or 10 and above, pass.
            if (packageInformationLength > MinimumPackageInformationLength)
            {
                packageInformationLength.ThrowIfLessThan(
                    nameof(responseFromAid),
                    MinimumPackageInformationLength + V1aCommandAdditionalByteCount);
            }

            // For a length byte of 10, this consumes 11 bytes: the length byte, the two integers
            // and the 16-bit value.
            var commandLengthPlusLengthField = packageInformationLength + 1;

            responseFromAidList.Count.ThrowIfLessThan(nameof(responseFromAid), commandLengthPlusLengthField);

            var antaDurationInSeconds = responseFromAidList.GetInt(1);
            var antaAverageCurrentInMilliamps = responseFromAidList.GetInt(5);

            // Stays null for an 8-byte body, so callers can tell the shorter form apart.
            int? ldsMaxHil = null;

            if (packageInformationLength > MinimumPackageInformationLength)
            {
                ldsMaxHil = responseFromAidList.GetUInt16(9);
            }

            // this is okay since we did our length check above
            remainingBytes = responseFromAid.Skip(commandLengthPlusLengthField);

            return new DeviceFirmwareUpgradePackageInformation(
                antaDurationInSeconds,
                antaAverageCurrentInMilliamps,
                ldsMaxHil);
        }
    }
}
