/*
 * Builds the RF set-control-flags device sub-command. A four-byte argument block is handed to the
 * inherited GetSubCommandBytes, and the result is wrapped with no response data expected.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.SetControlFlagsV2a instead.", false)]
    public class RadioFrequencySetControlFlagsCommandFactory : DeviceSubCommandFactory,
        IRadioFrequencySetControlFlagsCommandFactory
    {
        public IPiccoloCommand<INullResponse> CreateCommand(bool setCommandFlagsToOne, RadioControlFlags controlFlags)
        {
            controlFlags.Sanitize();

            var flagsMask = (ushort) controlFlags;

            // The block is 0x03, then 1 or 0 from setCommandFlagsToOne, then the mask's high byte
            // and low byte. For example, true with mask 0x0104 gives 03 01 01 04.
            var commandBytes = new byte[]
            {
                0x03,
                Convert.ToByte(setCommandFlagsToOne),
                flagsMask.HighByte(),
                flagsMask.LowByte()
            };
            return
                new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                    GetSubCommandBytes(commandBytes), true);
        }

        public override byte CommandCode { get; } = 0x04;

        public override int CapabilityBitIndex { get; } = 4;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.RadioFrequency;
    }
}
