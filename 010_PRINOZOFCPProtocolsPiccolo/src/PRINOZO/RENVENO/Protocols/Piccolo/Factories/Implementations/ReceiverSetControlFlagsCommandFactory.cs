/*
 * Builds the receiver set-control-flags command for the programming service. It appends a
 * four-byte argument block to the sub-command bytes the base class derives from the receiver type
 * and code 0x04. The command expects no data back and requires the programming lock.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Receiver;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.SetControlFlagsV1a instead.", false)]
    public class ReceiverSetControlFlagsCommandFactory : DeviceSubCommandFactory, IReceiverSetControlFlagsCommandFactory
    {
        public override byte CommandCode { get; } = 0x04;
        public override int CapabilityBitIndex { get; } = 4;
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Receiver;

        public IPiccoloCommand<INullResponse> CreateCommand (bool setCommandFlagsToOne, ReceiverControlFlags controlFlags)
        {
			controlFlags.Sanitize ();
            var incomingBitFlags = (UInt16)controlFlags;
            // The argument block is 0x03, then 1 or 0 for setCommandFlagsToOne, then the flags
            // high byte first; for example, flags 0x0102 with true give 03 01 01 02.
            var commandBytes = new byte[] { 0x03, Convert.ToByte(setCommandFlagsToOne), incomingBitFlags.HighByte(), incomingBitFlags.LowByte()};
			return new ExtendedPacketizationPiccoloCommandWithNullResponse (
                PiccoloServiceType.Programming, GetSubCommandBytes(commandBytes), isProgrammingLockRequired: true);
        }
    }
}
