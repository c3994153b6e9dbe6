using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
    /// <summary>
    /// A <see cref="IReadParameterByIdCommandFactory"/> based on the Piccolo protocol.
    /// </summary>
    /// <remarks>
    /// Use myPiccoloProtocol.Services.Programming.Lpi.GetParameterById instead.
    /// </remarks>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetParameterById instead.")]
    public class ReadParameterByIdCommandFactory : IReadParameterByIdCommandFactory
    {
        /// <inheritdoc/>
        public int CapabilityBitIndex => 17;

        /// <inheritdoc/>
        public byte CommandCode => 0x51;

        /// <inheritdoc/>
        public IPiccoloCommand<bool> CreateReadParameterByIdAsBoolCommand(ushort contextId, ushort parameterId)
        {
            // The request is five bytes: the command code, then context id and parameter id, each
            // with the high byte first.
            var commandBytes = CreateCommandBytes(contextId, parameterId);
            return new ExtendedPacketizationPiccoloCommand<bool>(PiccoloServiceType.Programming, commandBytes, false, DecodeResponse<bool>);
        }

        /// <inheritdoc/>
        public IPiccoloCommand<byte> CreateReadParameterByIdAsByteCommand(ushort contextId, ushort parameterId)
        {
            var commandBytes = CreateCommandBytes(contextId, parameterId);
            return new ExtendedPacketizationPiccoloCommand<byte>(PiccoloServiceType.Programming, commandBytes, false, DecodeResponse<byte>);
        }

        /// <inheritdoc/>
        public IPiccoloCommand<DateTimeOffset> CreateReadParameterByIdAsDateTimeOffsetCommand(ushort contextId, ushort parameterId)
        {
            var commandBytes = CreateCommandBytes(contextId, parameterId);
            return new ExtendedPacketizationPiccoloCommand<DateTimeOffset>(PiccoloServiceType.Programming, commandBytes, false, DecodeResponse<DateTimeOffset>);
        }

        /// <inheritdoc/>
        public IPiccoloCommand<double> CreateReadParameterByIdAsDoubleCommand(ushort contextId, ushort parameterId)
        {
            var commandBytes = CreateCommandBytes(contextId, parameterId);
            return new ExtendedPacketizationPiccoloCommand<double>(PiccoloServiceType.Programming, commandBytes, false, DecodeResponse<double>);
        }

        /// <inheritdoc/>
        public IPiccoloCommand<int> CreateReadParameterByIdAsIntCommand(ushort contextId, ushort parameterId)
        {
            var commandBytes = CreateCommandBytes(contextId, parameterId);
            return new ExtendedPacketizationPiccoloCommand<int>(PiccoloServiceType.Programming, commandBytes, false, DecodeResponse<int>);
        }

        /// <summary>
        /// Try reads the logical parameter.
        /// </summary>
        /// <param name="contextId">The context identifier.</param>
        /// <param name="parameterId">The parameter identifier.</param>
        /// <returns>
        /// Returns a command that will try to read the parameter.
        /// </returns>
        public IPiccoloCommand<(bool, bool?)> CreateTryReadParameterAsBoolCommand(ushort contextId, ushort parameterId)
        {
            var commandBytes = CreateCommandBytes(contextId, parameterId);
            return new ExtendedPacketizationPiccoloCommand<(bool, bool?)>(PiccoloServiceType.Programming, commandBytes, false, TryDecodeResponse<bool?>);
        }

        /// <summary>
        /// Try reads the logical parameter.
        /// </summary>
        /// <param name="contextId">The context identifier.</param>
        /// <param name="parameterId">The parameter identifier.</param>
        /// <returns>
        /// Returns a command that will try to read the parameter.
        /// </returns>
        public IPiccoloCommand<(bool, byte?)> CreateTryReadParameterAsByteCommand(ushort contextId, ushort parameterId)
        {
            var commandBytes = CreateCommandBytes(contextId, parameterId);
            return new ExtendedPacketizationPiccoloCommand<(bool, byte?)>(PiccoloServiceType.Programming, commandBytes, false, TryDecodeResponse<byte?>);
        }

        /// <summary>
        /// Try reads the logical parameter.
        /// </summary>
        /// <param name="contextId">The context identifier.</param>
        /// <param name="parameterId">The parameter identifier.</param>
        /// <returns>
        /// Returns a command that will try to read the parameter.
        /// </returns>
        public IPiccoloCommand<(bool, DateTimeOffset?)> CreateTryReadParameterAsDateTimeOffsetCommand(ushort contextId, ushort parameterId)
        {
            var commandBytes = CreateCommandBytes(contextId, parameterId);
            return new ExtendedPacketizationPiccoloCommand<(bool, DateTimeOffset?)>(PiccoloServiceType.Programming, commandBytes, false, TryDecodeResponse<DateTimeOffset?>);
        }

        /// <summary>
        /// Try reads the logical parameter.
        /// </summary>
        /// <param name="contextId">The context identifier.</param>
        /// <param name="parameterId">The parameter identifier.</param>
        /// <returns>
        /// Returns a command that will try to read the parameter.
        /// </returns>
        public IPiccoloCommand<(bool, double?)> CreateTryReadParameterAsDoubleCommand(ushort contextId, ushort parameterId)
        {
            var commandBytes = CreateCommandBytes(contextId, parameterId);
            return new ExtendedPacketizationPiccoloCommand<(bool, double?)>(PiccoloServiceType.Programming, commandBytes, false, TryDecodeResponse<double?>);
        }

        /// <summary>
        /// Try reads the logical parameter.
        /// </summary>
        /// <param name="contextId">The context identifier.</param>
        /// <param name="parameterId">The parameter identifier.</param>
        /// <returns>
        /// Returns a command that will try to read the parameter.
        /// </returns>
        public IPiccoloCommand<(bool, int?)> CreateTryReadParameterAsIntCommand(ushort contextId, ushort parameterId)
        {
            var commandBytes = CreateCommandBytes(contextId, parameterId);
            return new ExtendedPacketizationPiccoloCommand<(bool, int?)>(PiccoloServiceType.Programming, commandBytes, false, TryDecodeResponse<int?>);
        }

        /// <summary>
        /// Decodes the response.
        /// </summary>
        /// <param name="responseFromAid">
        /// The reponse from aid.
        /// </param>
        /// <param name="remainingBytes">The remaining bytes.</param>
        /// <exception cref="InvalidOperationException">The command resulted in an error: {error.ToString()}</exception>
        private static (bool, T) TryDecodeResponse<T>(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var result = new ValueTuple<bool, T>(false, default);
            var responseBytes = (IReadOnlyList<byte>)responseFromAid;
            // Only the error flag is tested here. A code without the flag is not checked, unlike
            // the array factory.
            var error = (byte)(responseBytes[0] & 0b0000_0001);
            // The whole segment is treated as consumed, so nothing is left over for the caller.
            remainingBytes = (responseFromAid).Skip(responseBytes.Count());
            if (error == 0b0000_0001)
            {
                var decodedError = (LpiErrorCode)((0b1111_1100 & responseBytes[0]) >> 2);

                if (decodedError == LpiErrorCode.ParameterNotFound)
                {
                    return result;
                }

                throw new InvalidOperationException($"The command resulted in an error: {decodedError.ToString()}");
            }

            result.Item1 = true;

            // The value is a four-byte integer with the high byte first, starting right after the
            // status byte.
            var value = responseBytes.GetInt(1, true);
            if (typeof(T) == typeof(double) || typeof(T) == typeof(double?))
            {
                // For doubles, bits 2 to 6 of the status byte give a fixed-point exponent encoded
                // as the one's complement of the fraction-bit count minus one. For example, a
                // field of 27 gives ~27&31 = 4, so the scale is 2^-5 and a raw 64 reads as 2.0.
                var twosComplement = ((~(responseBytes[0] >> 2) & 31) + 1) * -1;
                var divisorForFixedPoint = Math.Pow(2, twosComplement);
                result.Item2 = (value * divisorForFixedPoint).ConvertTo<T>();

                return result;
            }
            if (typeof(T) == typeof(DateTimeOffset) || typeof(T) == typeof(DateTimeOffset?))
            {
                // Dates are counted in seconds from 2000-01-01 UTC. The raw value is read as
                // unsigned so that large counts do not turn into negative offsets.
                var offset = new DateTimeOffset(new DateTime(2000, 1, 1), TimeSpan.Zero);

                result.Item2 = offset.AddSeconds((uint)value).ConvertTo<T>();
                return result;
            }

            // The nullable byte and bool targets are converted to their plain type first and then
            // wrapped in the nullable, so the same conversion rules apply to both forms.
            if (typeof(T) == typeof(byte?))
            {
                var byteResult = value.ConvertTo<byte>();

                result.Item2 = byteResult.ConvertTo<T>();
                return result;
            }

            if (typeof(T) == typeof(bool?))
            {
                var boolResult = value.ConvertTo<bool>();

                result.Item2 = boolResult.ConvertTo<T>();
                return result;
            }

            result.Item2 = value.ConvertTo<T>();

            return result;
        }

        /// <summary>
        /// Decodes the response.
        /// </summary>
        /// <param name="responseFromAid">
        /// The reponse from aid.
        /// </param>
        /// <param name="remainingBytes">The remaining bytes.</param>
        /// <exception cref="InvalidOperationException">The command resulted in an error: {LpiErrorCode.ParameterNotFound}</exception>
        private static T DecodeResponse<T>(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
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
        private byte[] CreateCommandBytes(ushort contextId, ushort parameterId)
        {
            return new byte[] { CommandCode, contextId.HighByte(), contextId.LowByte(), parameterId.HighByte(), parameterId.LowByte() };
        }
    }
}
