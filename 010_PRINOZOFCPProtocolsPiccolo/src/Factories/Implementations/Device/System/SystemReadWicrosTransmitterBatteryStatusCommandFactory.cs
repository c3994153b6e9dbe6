/*
 * Builds the sub-command that reads a battery status over the WiCros service type rather than
 * Programming. DecodeResponse checks a length byte and a payload of at least two bytes. It takes
 * payload byte 1 as the state of charge and bit 0 of payload byte 2 as the low-battery warning,
 * and rejects a charge outside 0 to 100.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetWiCrosTxBatteryStatusV1 instead.", false)]
    public class SystemReadWicrosTransmitterBatteryStatusCommandFactory
                                                                        : DeviceSubCommandFactory,
                                                                          ISystemReadWicrosTransmitterBatteryStatusCommandFactory
    {
        public override byte CommandCode => 26;

        public override int CapabilityBitIndex => 26;

        protected override DeviceCommandType CommandType => DeviceCommandType.System;

        public IPiccoloCommand<(int Charge, bool KnownStatus)> CreateCommand()
        {
            // The interface names the elements Charge and KnownStatus. Tuple conversion is
            // positional, so Charge carries stateOfCharge and KnownStatus carries
            // lowBatteryWarning.
            return new ExtendedPacketizationPiccoloCommand<(int stateOfCharge, bool lowBatteryWarning)>(
                    PiccoloServiceType.WiCros,
                    GetSubCommandBytes(),
                    true,
                    DecodeResponse);
        }

        private static (int stateOfCharge, bool lowBatteryWarning) DecodeResponse(
                                                                                  ArraySegment<byte> responseFromAid,
                                                                                  out ArraySegment<byte>  remainingBytes)
        {
            var reponseList = responseFromAid as IReadOnlyList<byte>;
            // The length byte comes first. An empty segment throws at this index.
            var payloadLength = reponseList[0];

            if (payloadLength < 2)
            {
                throw new ArgumentOutOfRangeException(
                        nameof(responseFromAid),
                        $"The aid returned an invalid length field in response to a command: {responseFromAid.ToHexString(" ")}");
            }

            // The total counts the length byte. For example, 02 4B 03 gives a total of 3, a charge
            // of 75, and a warning of true, since 0x03 has bit 0 set; 0x02 would give false.
            var totalBytesReturned = payloadLength + 1;

            if (reponseList.Count < totalBytesReturned)
            {
                throw new ArgumentOutOfRangeException(
                        nameof(responseFromAid),
                        $"The aid returned insufficient data in response to a command: {responseFromAid.ToHexString(" ")}");
            }

            var stateOfCharge = Convert.ToInt32(reponseList[1]);
            // Masking keeps only bit 0, so the other bits in that byte never affect the result.
            var lowBatteryBit = unchecked((byte) (1 & reponseList[2]));
            var lowBatteryWarning = Convert.ToBoolean(lowBatteryBit);

            var result = (stateOfCharge, lowBatteryWarning);

            // A charge above 100 throws here, before remainingBytes is assigned.
            result.stateOfCharge.ThrowIfOutOfBounds(nameof(result), 0, 100);

            remainingBytes = responseFromAid.Skip(totalBytesReturned);

            return result;
        }
    }
}
