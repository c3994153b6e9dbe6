/*
 * Builds the receiver status query for the programming service and decodes its reply as
 * ReceiverStatusFlags. The base class turns the receiver command type and code 0x02 into the
 * sub-command bytes, and both CreateCommand and DecodeResponse use the enumeration-returning
 * command type, so they read the same reply format.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Receiver;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.GetStatusV1 instead.", false)]
    public class ReceiverReadStatusCommandFactory : DeviceSubCommandFactory, IReceiverReadStatusCommandFactory
    {
        public override byte CommandCode { get; } = 0x02;
        public override int CapabilityBitIndex { get; } = 2;
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Receiver;
        
        /// <summary>
        /// No extra bytes are passed, so the payload is only what GetSubCommandBytes builds from
        /// the receiver type and code 0x02, and no programming lock is taken.
        /// </summary>
        public IPiccoloCommand<ReceiverStatusFlags> CreateCommand ()
        {
            return new ExtendedPacketizationPiccoloCommandReturningEnumeration<ReceiverStatusFlags>
                (PiccoloServiceType.Programming, GetSubCommandBytes (), isProgrammingLockRequired: false);
        }

        public ReceiverStatusFlags DecodeResponse (ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return ExtendedPacketizationPiccoloCommandReturningEnumeration<ReceiverStatusFlags>.DecodeEnumerationResponse (responseFromAid, out remainingBytes);
        }
    }
}
