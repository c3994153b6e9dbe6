/*
 * Builds the RF get-control-flags device sub-command for the programming service and decodes the
 * reply into RadioControlFlags. The payload comes from the inherited GetSubCommandBytes, and
 * DecodeResponse is passed to the command as its decoder.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.GetControlFlagsV2a instead.", false)]
    public class RadioFrequencyGetControlFlagsCommandFactory : DeviceSubCommandFactory,
        IRadioFrequencyGetControlFlagsCommandFactory
    {
        public IPiccoloCommand<RadioControlFlags> CreateCommand()
        {
            return
                new ExtendedPacketizationPiccoloCommand<RadioControlFlags>(PiccoloServiceType.Programming,
                    GetSubCommandBytes(), true,
                    DecodeResponse);
        }

        public override byte CommandCode { get; } = 0x03;

        public override int CapabilityBitIndex { get; } = 3;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.RadioFrequency;

        /// <summary>
        /// The reply starts with a length byte that counts the bytes after it; the flags are the
        /// two bytes that follow that length byte.
        /// </summary>
        private RadioControlFlags DecodeResponse(ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes)
        {
            IReadOnlyList<byte> responseFromAidList = responseFromAid;

            // An empty segment throws from this indexer before either length check runs.
            var length = responseFromAidList[0];

            if (length < 1)
            {
                throw new ArgumentOutOfRangeException("responseFromAid",
                    "The aid returned an invalid length field in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            // The total adds the length byte itself. A reply of 02 01 04 gives length 2 and total
            // 3, reads the flags from 01 04 via GetUInt16, and leaves an empty remaining segment.
            var totalLengthOfResponse = length + 1;

            if (responseFromAidList.Count < totalLengthOfResponse)
            {
                throw new ArgumentOutOfRangeException("responseFromAid",
                    "The aid returned insufficient data in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            remainingBytes = responseFromAid.Skip(totalLengthOfResponse);
            var radioControlFlagsRaw = responseFromAidList.GetUInt16(1, true);
            return (RadioControlFlags) radioControlFlagsRaw;
        }
    }
}
