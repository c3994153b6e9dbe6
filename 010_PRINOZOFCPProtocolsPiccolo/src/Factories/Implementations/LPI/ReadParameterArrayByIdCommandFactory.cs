using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
    /// <summary>
    /// A <see cref="IReadParameterArrayByIdCommandFactory"/> based on the Piccolo protocol.
    /// </summary>
    /// <remarks>
    /// Use myPiccoloProtocol.Services.Programming.Lpi.GetParameterArrayById instead.
    /// </remarks>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetParameterArrayById instead.")]
    public class ReadParameterArrayByIdCommandFactory : IReadParameterArrayByIdCommandFactory
    {
        /// <inheritdoc/>
        public int CapabilityBitIndex => 19;

        /// <inheritdoc/>
        public byte CommandCode => 0x53;

        /// <inheritdoc/>
        public IPiccoloCommand<bool[]> CreateReadParameterByIdAsBoolArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0)
        {
            // The request is nine bytes: the command code, then context id, parameter id, starting
            // element index and element count, each as two bytes with the high byte first.
            var commandBytes = CreateCommandBytes(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<bool[]>(PiccoloServiceType.Programming, commandBytes, false, DecodeResponse<bool>);
        }

        /// <inheritdoc/>
        public IPiccoloCommand<byte[]> CreateReadParameterByIdAsByteArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0)
        {
            var commandBytes = CreateCommandBytes(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<byte[]>(PiccoloServiceType.Programming, commandBytes, false, DecodeResponse<byte>);
        }

        /// <inheritdoc/>
        public IPiccoloCommand<DateTimeOffset[]> CreateReadParameterByIdAsDateTimeOffsetArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0)
        {
            var commandBytes = CreateCommandBytes(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<DateTimeOffset[]>(PiccoloServiceType.Programming, commandBytes, false, DecodeResponse<DateTimeOffset>);
        }

        /// <inheritdoc/>
        public IPiccoloCommand<double[]> CreateReadParameterByIdAsDoubleArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0)
        {
            var commandBytes = CreateCommandBytes(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<double[]>(PiccoloServiceType.Programming, commandBytes, false, DecodeResponse<double>);
        }

        /// <inheritdoc/>
        public IPiccoloCommand<int[]> CreateReadParameterByIdAsIntArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0)
        {
            var commandBytes = CreateCommandBytes(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<int[]>(PiccoloServiceType.Programming, commandBytes, false, DecodeResponse<int>);
        }

        /// <inheritdoc/>
        public IPiccoloCommand<string> CreateReadParameterByIdAsStringCommand(ushort contextId, ushort parameterId)
        {
            // From aid:
            // If the requested element type is a string, this parameter should be set to zero
            var commandBytes = CreateCommandBytes(contextId, parameterId, 0, 0);
            return new ExtendedPacketizationPiccoloCommand<string>(PiccoloServiceType.Programming, commandBytes, false, DecodeResponseAsString);
        }

        /// <summary>
        /// Try reads the logical parameter.
        /// </summary>
        /// <param name="contextId">The context identifier.</param>
        /// <param name="parameterId">The parameter identifier.</param>
        /// <returns>
        /// Returns a command that will try to read the parameter.
        /// </returns>
        public IPiccoloCommand<(bool, string)> CreateTryReadParameterArrayAsStringCommand(ushort contextId, ushort parameterId)
        {
            // From aid:
            // If the requested element type is a string, this parameter should be set to zero
            var commandBytes = CreateCommandBytes(contextId, parameterId, 0, 0);
            return new ExtendedPacketizationPiccoloCommand<(bool, string)>(PiccoloServiceType.Programming, commandBytes, false, TryDecodeResponseAsString);
        }

        /// <summary>
        /// Try reads the logical parameter.
        /// </summary>
        /// <param name="contextId">The context identifier.</param>
        /// <param name="parameterId">The parameter identifier.</param>
        /// <param name="startingElementIndex">The starting element index.</param>
        /// <param name="elementCount">The element count.</param>
        /// <returns>
        /// Returns a command that will try to read the parameter.
        /// </returns>
        public IPiccoloCommand<(bool, bool[])> CreateTryReadParameterByIdAsBoolArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0)
        {
            var commandBytes = CreateCommandBytes(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<(bool, bool[])>(PiccoloServiceType.Programming, commandBytes, false, TryDecodeResponse<bool>);
        }

        /// <summary>
        /// Try reads the logical parameter.
        /// </summary>
        /// <param name="contextId">The context identifier.</param>
        /// <param name="parameterId">The parameter identifier.</param>
        /// <param name="startingElementIndex">The starting element index.</param>
        /// <param name="elementCount">The element count.</param>
        /// <returns>
        /// Returns a command that will try to read the parameter.
        /// </returns>
        public IPiccoloCommand<(bool, byte[])> CreateTryReadParameterByIdAsByteArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0)
        {
            var commandBytes = CreateCommandBytes(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<(bool, byte[])>(PiccoloServiceType.Programming, commandBytes, false, TryDecodeResponse<byte>);
        }

        /// <summary>
        /// Try reads the logical parameter.
        /// </summary>
        /// <param name="contextId">The context identifier.</param>
        /// <param name="parameterId">The parameter identifier.</param>
        /// <param name="startingElementIndex">The starting element index.</param>
        /// <param name="elementCount">The element count.</param>
        /// <returns>
        /// Returns a command that will try to read the parameter.
        /// </returns>
        public IPiccoloCommand<(bool, DateTimeOffset[])> CreateTryReadParameterByIdAsDateTimeOffsetArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0)
        {
            var commandBytes = CreateCommandBytes(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<(bool, DateTimeOffset[])>(PiccoloServiceType.Programming, commandBytes, false, TryDecodeResponse<DateTimeOffset>);
        }

        /// <summary>
        /// Try reads the logical parameter.
        /// </summary>
        /// <param name="contextId">The context identifier.</param>
        /// <param name="parameterId">The parameter identifier.</param>
        /// <param name="startingElementIndex">The starting element index.</param>
        /// <param name="elementCount">The element count.</param>
        /// <returns>
        /// Returns a command that will try to read the parameter.
        /// </returns>
        public IPiccoloCommand<(bool, double[])> CreateTryReadParameterByIdAsDoubleArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0)
        {
            var commandBytes = CreateCommandBytes(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<(bool, double[])>(PiccoloServiceType.Programming, commandBytes, false, TryDecodeResponse<double>);
        }

        /// <summary>
        /// Try reads the logical parameter.
        /// </summary>
        /// <param name="contextId">The context identifier.</param>
        /// <param name="parameterId">The parameter identifier.</param>
        /// <param name="startingElementIndex">The starting element index.</param>
        /// <param name="elementCount">The element count.</param>
        /// <returns>
        /// Returns a command that will try to read the parameter.
        /// </returns>
        public IPiccoloCommand<(bool, int[])> CreateTryReadParameterByIdAsIntArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0)
        {
            var commandBytes = CreateCommandBytes(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<(bool, int[])>(PiccoloServiceType.Programming, commandBytes, false, TryDecodeResponse<int>);
        }

        /// <summary>
        /// Decodes the response.
        /// </summary>
        /// <param name="responseFromAid">
        /// The reponse from aid.
        /// </param>
        /// <param name="remainingBytes">The remaining bytes.</param>
        private static (bool, string) TryDecodeResponseAsString(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // A string is read as a byte array and then decoded as UTF-8, so each element must
            // come back as one byte for the text to be rebuilt correctly.
            var responseTuple = TryDecodeResponse<byte>(responseFromAid, out remainingBytes);
            var (success, value) = responseTuple;
            // Trailing NUL bytes are removed because the device may pad text to a fixed length.
            // NULs inside the text are kept. On a failed try the value is null, not an empty
            // string.
            var result = success ? Encoding.UTF8.GetString(value).TrimEnd('\0') : null;
            return (success, result);
        }

        /// <summary>
        /// Decodes the response.
        /// </summary>
        /// <param name="responseFromAid">
        /// The reponse from aid.
        /// </param>
        /// <param name="remainingBytes">The remaining bytes.</param>
        private static (bool, T[]) TryDecodeResponse<T>(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // The out value and the result are set before any early return. This way a
            // parameter-not-found reply still hands back a defined (false, null) pair with an
            // empty remainder.
            remainingBytes = default(ArraySegment<byte>);
            var result = (false, default(T[]));
            var responseBytes = (IReadOnlyList<byte>)responseFromAid;
            var error = DecodeResponseErrors(responseBytes);
            // ParameterNotFound is the only error turned into a failed try. Every other device
            // error code throws.
            if (error == LpiErrorCode.ParameterNotFound)
            {
                return result;
            }

            if (error != LpiErrorCode.NoError)
            {
                throw new InvalidOperationException($"The command resulted in an error: {error}");
            }

            // Bit 1 of the status byte marks the elements as signed. The result is 2 for a set
            // bit, so the test "> 1" is the same as testing for nonzero.
            var isMinusSpecial = (responseBytes[0] & 0x02) > 1;
            // Reply layout: a status byte, a two-byte element count with the high byte first, a
            // bits-per-element byte, and then the packed data.
            var elementCount = responseBytes.GetUInt16(1, true);
            var bitsPerElement = responseBytes[3];
            // Elements are packed with no gaps, so the data length is the total bit count rounded
            // up to whole bytes. For example, 5 elements of 12 bits give 60 bits, which is 8
            // bytes.
            var dataSizeInBytes = AddressRange.GetByteCount(elementCount * bitsPerElement);
            var dataBytes = responseBytes.Skip(4).Take(dataSizeInBytes).ToArray();
            // Anything after the packed data is handed back as unread, so the caller can go on
            // parsing the rest of the reply.
            remainingBytes = responseFromAid.Skip(4 + dataSizeInBytes);
            result.Item1 = true;
            result.Item2 = UnpackAndDecodeParameterElementData<T>(dataBytes, bitsPerElement, elementCount, isMinusSpecial);
            return result;
        }

        /// <summary>
        /// Decodes the response as string.
        /// </summary>
        /// <param name="responseFromAid">The response from aid.</param>
        /// <param name="remainingBytes">The remaining bytes.</param>
        /// <exception cref="InvalidOperationException">The command resulted in an error: {LpiErrorCode.ParameterNotFound}</exception>
        private static string DecodeResponseAsString(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var responseTuple = TryDecodeResponseAsString(responseFromAid, out remainingBytes);
            // The message names ParameterNotFound because that is the only way the try can fail
            // without throwing.
            if (!responseTuple.Item1)
            {
                throw new InvalidOperationException($"The command resulted in an error: {LpiErrorCode.ParameterNotFound}");
            }

            return responseTuple.Item2;
        }

        /// <summary>
        /// Decodes the response.
        /// </summary>
        /// <exception cref="InvalidOperationException">The command resulted in an error: {LpiErrorCode.ParameterNotFound}</exception>
        private static T[] DecodeResponse<T>(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var responseTuple = TryDecodeResponse<T>(responseFromAid, out remainingBytes);
            if (!responseTuple.Item1)
            {
                throw new InvalidOperationException($"The command resulted in an error: {LpiErrorCode.ParameterNotFound}");
            }
            return responseTuple.Item2;
        }

        /// <summary>
        /// Creates the command bytes.
        /// </summary>
        /// <param name="contextId">The context identifier.</param>
        /// <param name="parameterId">The parameter identifier.</param>
        /// <param name="startingElementIndex">The starting element index.</param>
        /// <param name="elementCount">The element count.</param>
        private byte[] CreateCommandBytes(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0)
        {
            // The casts keep only the low 16 bits. A negative or larger index or count wraps
            // around instead of throwing. For example, 65536 is sent as 0.
            var silencedStartingElementIndex = (ushort)startingElementIndex;
            var silencedElementCount = (ushort)elementCount;
            return new[] { CommandCode, contextId.HighByte(), contextId.LowByte(), parameterId.HighByte(), parameterId.LowByte(), silencedStartingElementIndex.HighByte(), silencedStartingElementIndex.LowByte(), silencedElementCount.HighByte(), silencedElementCount.LowByte() };
        }

        /// <summary>
        /// Decodes the response errors.
        /// </summary>
        /// <param name="responseAsBytes">The response as bytes.</param>
        /// <exception cref="InvalidOperationException">Invalid response from aid. Error bit is set, but no error code returned.</exception>
        private static LpiErrorCode DecodeResponseErrors(IReadOnlyList<byte> responseAsBytes)
        {
            // Status byte: bit 0 is the error flag and bits 2 to 7 hold the error code. The flag
            // and the code must agree, otherwise the reply is rejected as malformed.
            var errorBit = (responseAsBytes[0] & 0x01) != 0;
            var errorCode = (LpiErrorCode)((0b1111_1100 & responseAsBytes[0]) >> 2);
            if (errorBit && errorCode == LpiErrorCode.NoError)
            {
                throw new InvalidOperationException("Invalid response from aid. Error bit is set, but no error code returned.");
            }

            if (errorCode != LpiErrorCode.NoError && !errorBit)
            {
                throw new InvalidOperationException($"Invalid response from aid. Error bit is not set, but returned error code {errorCode}");
            }

            return errorCode;
        }

        /// <summary>
        /// Unpacks a packed bitfield into a set of elements based on the number of bits per element within the bitfield.
        /// </summary>
        /// <param name="packedParameterData">The packed bitfield.</param>
        /// <param name="bitsPerElement">The bits per element.</param>
        /// <param name="elementCount">The element count.</param>
        /// <param name="isSigned">is the value signed</param>
        private static T[] UnpackAndDecodeParameterElementData<T>(byte[] packedParameterData, int bitsPerElement, int elementCount, bool isSigned)
        {
            var currentByteIndex = 0;
            var currentElementBitOffset = 0;

            // Elements are read most significant bit first. An element may start partway into a
            // byte and may span several bytes.
            var result = new List<T>(elementCount);
            for (var i = 0; i < elementCount; i++)
            {
                // This reads only the bytes the current element touches, counted from its bit
                // offset, right-aligned into 64 bits.
                var paddedResult = NonCompressedLogicalParameterCodec.GetRightAlignedUnsignedLong(packedParameterData, currentByteIndex, AddressRange.GetByteCount(currentElementBitOffset + bitsPerElement));

                // The mask selects this element's bits. The shifts assume the fetched bytes sit at
                // the top of the 64-bit word. A bitsPerElement of 0 would make a shift of 64,
                // which C# treats as a shift of 0.
                var overflowBits = ulong.MaxValue << (64 - bitsPerElement) >> currentElementBitOffset;

                if (isSigned)
                {
                    // The element is sign-extended by inverting it, shifting it down, and
                    // inverting it back. This fills the high bits with ones and keeps only 32
                    // bits, so signed values wider than 32 bits are cut short.
                    var negativeValue = (~((~(paddedResult & overflowBits)) >> (64 - bitsPerElement - currentElementBitOffset)) & 0xFFFF_FFFF);

                    result.Add(((int)negativeValue).ConvertTo<T>());
                }
                else
                {
                    var value = (paddedResult & overflowBits) >> (64 - bitsPerElement - currentElementBitOffset);

                    result.Add((value).ConvertTo<T>());
                }


                // The byte index and bit offset move forward together. For example, with 12-bit
                // elements the first element ends at byte 1, bit 4, so the next element starts at
                // offset 4 of byte 1.
                currentByteIndex += (currentElementBitOffset + bitsPerElement) / 8;
                currentElementBitOffset = (currentElementBitOffset + bitsPerElement) % 8;
            }

            return result.ToArray();
        }
    }
}
