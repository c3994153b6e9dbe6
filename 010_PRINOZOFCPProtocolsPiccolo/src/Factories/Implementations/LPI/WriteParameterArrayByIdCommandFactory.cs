/*
 * Builds the Piccolo Programming-service command that writes a run of array elements of one
 * parameter, addressed by context id and parameter id, and decodes its one-byte status reply.
 * CreateCommand and CreateTryCommand send identical bytes from CreateCommandBytes and differ only
 * in the decoder. TryDecodeResponse hands the first reply byte to LpiErrorCodeDecoder and returns
 * the code, while DecodeResponse wraps it and throws unless the code is NoError. Each decoder
 * consumes exactly one byte and returns the rest as remainingBytes.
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

    /// <inheritdoc cref="IWriteParameterArrayByIdCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterArrayByIdV1 instead.")]
    public class WriteParameterArrayByIdCommandFactory : IWriteParameterArrayByIdCommandFactory
    {
        /// <inheritdoc />
        public byte CommandCode => 0x52;

        /// <inheritdoc />
        public int CapabilityBitIndex => 18;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(
            ushort contextId,
            ushort parameterId,
            ushort elementIndex,
            ushort numberOfElements,
            bool padWithZeros,
            bool isSigned,
            int floatConversion,
            int bitsPerElement,
            IReadOnlyCollection<byte> elementValues)
        {
            // CreateCommandBytes takes elementIndex and numberOfElements after floatConversion, so
            // the arguments here follow that order rather than this method's own parameter order.
            return new ExtendedPacketizationPiccoloCommand<INullResponse>(
                PiccoloServiceType.Programming,
                this.CreateCommandBytes(
                    contextId,
                    parameterId,
                    padWithZeros,
                    isSigned,
                    floatConversion,
                    elementIndex,
                    numberOfElements,
                    bitsPerElement,
                    elementValues),
                    false,
                DecodeResponse);
        }

        /// <inheritdoc />
        public IPiccoloCommand<LpiErrorCode> CreateTryCommand(
                                    ushort contextId,
            ushort parameterId,
            ushort elementIndex,
            ushort numberOfElements,
            bool padWithZeros,
            bool isSigned,
            int floatConversion,
            int bitsPerElement,
            IReadOnlyCollection<byte> elementValues)
        {
            return new ExtendedPacketizationPiccoloCommand<LpiErrorCode>(
                        PiccoloServiceType.Programming,
                        this.CreateCommandBytes(
                            contextId,
                            parameterId,
                            padWithZeros,
                            isSigned,
                            floatConversion,
                            elementIndex,
                            numberOfElements,
                            bitsPerElement,
                            elementValues),
                        false,
                        TryDecodeResponse);
        }


        private static INullResponse DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var errorCode = TryDecodeResponse(responseFromAid, out remainingBytes);
            // Any code other than NoError becomes an exception here, and CreateTryCommand is the
            // path that returns the code instead.
            if (errorCode != LpiErrorCode.NoError)
            {
                throw new InvalidOperationException("The command resulted in an error: " + errorCode);
            }

            // Success carries no payload, so the command's result is null.
            return null;
        }

        private static LpiErrorCode TryDecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // An empty reply segment makes this index throw before any decoding.
            var result = LpiErrorCodeDecoder.DecodeLpiErrorCodeFromCommandResponse(((IReadOnlyList<byte>)responseFromAid)[0]);

            remainingBytes = ArraySegmentExtensions.Skip(responseFromAid, 1);

            return result;
        }

        private byte[] CreateCommandBytes(
            ushort contextId,
            ushort parameterId,
            bool padWithZeros,
            bool isSigned,
            int floatConversion,
            ushort elementIndex,
            ushort numberOfElements,
            int bitsPerElement,
            IReadOnlyCollection<byte> elementValues)
        {
            var pad = padWithZeros ? 1 : 0;
            var sign = isSigned ? 1 : 0;
            // In the format byte, bit 0 is the padding flag, bit 1 is the sign flag, and
            // floatConversion is shifted in from bit 2 upward. Example: padWithZeros true,
            // isSigned true and floatConversion 2 give 1 | 2 | 8 = 0x0B.
            var byteFormat = (byte)(pad | (sign << 1) | (floatConversion << 2));

            // The fixed 11-byte header is the command code, then contextId, parameterId,
            // elementIndex and numberOfElements, each as high byte then low byte, then the format
            // byte and bitsPerElement cast to a byte.
            var commandBytes = new List<byte>
                               {
                                   this.CommandCode,
                                   contextId.HighByte(),
                                   contextId.LowByte(),
                                   parameterId.HighByte(),
                                   parameterId.LowByte(),
                                   elementIndex.HighByte(),
                                   elementIndex.LowByte(),
                                   numberOfElements.HighByte(),
                                   numberOfElements.LowByte(),
                                   byteFormat,
                                   (byte)bitsPerElement
                               };

            // The element values follow the header unchanged, so three value bytes produce a
            // 14-byte command.
            commandBytes.AddRange(elementValues);

            return commandBytes.ToArray();
        }
    }
}
