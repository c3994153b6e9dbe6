/*
 * Builds the debug read-status request, sub-command 0x02, and decodes its reply into
 * DebugStatusFlags. CreateCommand sends it on the Programming service without the programming lock
 * and gives DecodeResponse to the command as its parser. The decoder validates the length-prefixed
 * block, returns the bytes after it, and casts the first payload byte to the flags.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Debug
{
    using System;
    using global::System.Collections.Generic;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug;

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.GetStatusV1 instead.")]
    public class DebugReadStatusCommandFactory : DeviceSubCommandFactory, IDebugReadStatusCommandFactory
    {
        /****************************************** Constant & Static Fields ******************************************/

        /****************************************** Instance Fields ******************************************/

        /*********************************************** Properties ***********************************************/


        public override Byte CommandCode { get; } = 0x02;
        /// <summary>
        /// The code and bit match the audio read-status factory; only CommandType Debug differs
        /// between the two.
        /// </summary>
        public override Int32 CapabilityBitIndex { get; } = 2;
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Debug;

        /**************************************************** API *************************************************/

        public IPiccoloCommand<DebugStatusFlags> CreateCommand()
        {
            var command =
                new ExtendedPacketizationPiccoloCommand<DebugStatusFlags>
                (
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(),
                    isProgrammingLockRequired: false,
                    DecodeResponse
                );

            return command;
        }

        /*********************************************** Helpers ***********************************************/

        private DebugStatusFlags DecodeResponse(ArraySegment<Byte>  responseFromAid,
                                        out ArraySegment<Byte> remainingBytes)
        {
            // The list view indexes from the segment's offset, so data[0] is this reply's length
            // field.
            var data = (IReadOnlyList<Byte>) responseFromAid;
            var responseSize = data[0];
            // At least one payload byte is needed, because the flags come from data[1].
            const Int32 minSize = 1;

            if (responseSize < minSize)
            {
                throw new ArgumentOutOfRangeException
                (
                    nameof(responseFromAid),
                    $"The aid returned an invalid length field in response to a command: " +
                    $"{responseFromAid.ToHexString()}"
                );
            }

            // A reply 01 03 has size 1 and a block of 2 bytes, and it decodes to flags 0x03.
            var responseBlockSize = responseSize + 1;

            // Rejects a length field that claims more bytes than the segment holds.
            if (data.Count < responseBlockSize)
            {
                throw new ArgumentOutOfRangeException
                (
                    nameof(responseFromAid),
                    $"The aid returned insufficient data in response to a command: " +
                    $"{responseFromAid.ToHexString()}"
                );
            }

            // Any bytes after the block are returned for further parsing.
            remainingBytes = responseFromAid.Skip(responseBlockSize);

            // Only the first payload byte is used; extra payload bytes in the block are consumed
            // but ignored.
            return (DebugStatusFlags) data[1];
        }

    }
}
