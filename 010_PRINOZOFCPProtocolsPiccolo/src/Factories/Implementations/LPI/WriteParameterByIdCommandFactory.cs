/*
 * Builds the Piccolo Programming-service command that writes a single parameter value, addressed
 * by context id and parameter id, and decodes its one-byte status reply. CreateCommand and
 * CreateTryCommand send the same bytes from CreateCommandBytes and differ only in the decoder.
 * TryDecodeResponse returns the code that LpiErrorCodeDecoder reads from the first reply byte, and
 * DecodeResponse throws unless that code is NoError. Each decoder consumes exactly one byte and
 * returns the rest as remainingBytes.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

    /// <inheritdoc cref="IWriteParameterByIdCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterByIdV1 instead.")]
    public class WriteParameterByIdCommandFactory : IWriteParameterByIdCommandFactory
    {
        /// <inheritdoc />
        public byte CommandCode => 0x50;

        /// <inheritdoc />
        public int CapabilityBitIndex => 16;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(
            ushort contextId,
            ushort parameterId,
            bool isSigned,
            int floatConversion,
            IReadOnlyCollection<byte> parameterValue)
        {
            return new ExtendedPacketizationPiccoloCommand<INullResponse>(
                    PiccoloServiceType.Programming,
                    this.CreateCommandBytes(contextId, parameterId, isSigned, floatConversion, parameterValue),
                    false,
                    DecodeResponse);
        }

        /// <inheritdoc />
        /// <remarks>
        /// No response error - Use this method if it is required to handle an error from response without throwing exception.
        /// throws exception if error decoding failed.
        /// </remarks>
        public IPiccoloCommand<LpiErrorCode> CreateTryCommand(
            ushort contextId,
            ushort parameterId,
            bool isSigned,
            int floatConversion,
            IReadOnlyCollection<byte> parameterValue)
        {
            return new ExtendedPacketizationPiccoloCommand<LpiErrorCode>(
                    PiccoloServiceType.Programming,
                    this.CreateCommandBytes(contextId, parameterId, isSigned, floatConversion, parameterValue),
                    false,
                    TryDecodeResponse);
        }

        private static INullResponse DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var errorCode = TryDecodeResponse(responseFromAid, out remainingBytes);
            if (errorCode != LpiErrorCode.NoError)
            {
                throw new InvalidOperationException("The command resulted in an error: " + errorCode);
            }

            // Success carries no payload, so the command's result is null.
            return null;
        }

        private static LpiErrorCode TryDecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // An empty reply segment makes this index throw before the decoder is called.
            var result = LpiErrorCodeDecoder.DecodeLpiErrorCodeFromCommandResponse(((IReadOnlyList<byte>)responseFromAid)[0]);

            remainingBytes = ArraySegmentExtensions.Skip(responseFromAid, 1);

            return result;
        }


        private byte[] CreateCommandBytes(
            ushort contextId,
            ushort parameterId,
            bool isSigned,
            int floatConversion,
            IReadOnlyCollection<byte> parameterValue)
        {
            var sign = isSigned ? 1 : 0;
            // Unlike the array command, bit 0 of the format byte is always 0 here; bit 1 is the
            // sign flag and floatConversion starts at bit 2. Example: isSigned true and
            // floatConversion 1 give 2 | 4 = 0x06.
            var byteFormat = (byte)((sign << 1) | (floatConversion << 2));

            // The six-byte header is the command code, then contextId and parameterId, each as
            // high byte then low byte, then the format byte.
            var commandBytes = new List<byte>
                               {
                                   this.CommandCode,
                                   contextId.HighByte(),
                                   contextId.LowByte(),
                                   parameterId.HighByte(),
                                   parameterId.LowByte(),
                                   byteFormat
                               };

            // At most the first four value bytes are sent, and shorter values are not padded. A
            // two-byte value gives an 8-byte command, and a six-byte value is cut to a 10-byte
            // command.
            commandBytes.AddRange(parameterValue.Take(4));

            return commandBytes.ToArray();
        }
    }
}
