/*
 * Adds typed helpers to IWriteParameterByIdCommandFactory that turn byte, int, uint, double, bool
 * and DateTimeOffset values into the four-byte value field, plus the flag and exponent arguments,
 * of CreateCommand or CreateTryCommand. Each plain helper pairs with a Try helper that shapes the
 * value the same way. The plain helpers produce a command with no response data, and the Try
 * helpers a command whose result is an LpiErrorCode, which IsLpiNotFoundError can classify.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterByIdV1 instead.", false)]
    public static class WriteParameterByIdCommandFactoryExtensions
    {
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterByIdV1 instead.", false)]
        public static IPiccoloCommand<INullResponse> CreateWriteParameterByIdAsByteCommand(
            this IWriteParameterByIdCommandFactory factory,
            ushort contextId,
            ushort parameterId,
            byte parameterValue)
        {
            // A single byte fills the last of four bytes, with three zero bytes before it, so 0x7F
            // is sent as 00 00 00 7F with false and exponent 0.
            var paramValue = new List<byte> {0x00, 0x00, 0x00, parameterValue};
            return factory.CreateCommand(contextId, parameterId, false, 0, paramValue);
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterByIdV1 instead.", false)]
        public static IPiccoloCommand<INullResponse> CreateWriteParameterByIdAsIntCommand(
            this IWriteParameterByIdCommandFactory factory,
            ushort contextId,
            ushort parameterId,
            int parameterValue)
        {
            // Has the same four-byte width as the byte form but passes true as the third argument;
            // the int and double helpers are the only ones here that do.
            return factory.CreateCommand(contextId, parameterId, true, 0, parameterValue.ToBigEndianBytes(4));
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterByIdV1 instead.", false)]
        public static IPiccoloCommand<INullResponse> CreateWriteParameterByIdAsUIntCommand(
            this IWriteParameterByIdCommandFactory factory,
            ushort contextId,
            ushort parameterId,
            uint parameterValue)
        {
            // Passes false where the int form passes true, so only that argument separates a uint
            // from an int built from the same bytes.
            return factory.CreateCommand(contextId, parameterId, false, 0, parameterValue.ToBigEndianBytes(4));
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterByIdV1 instead.", false)]
        public static IPiccoloCommand<INullResponse> CreateWriteParameterByIdAsDoubleCommand(
            this IWriteParameterByIdCommandFactory factory,
            ushort contextId,
            ushort parameterId,
            ushort numberOfFractionalBits,
            double parameterValue)
        {
            // This is a fixed-point encoding: the value is multiplied by 2^bits and sent with
            // exponent -bits. With 8 fractional bits the exponent is -8 and 1.5 becomes 1.5 / 2^-8
            // = 384 (0x180). Only the low byte of numberOfFractionalBits counts, so 264 behaves
            // like 8.
            var fractionalExponent = numberOfFractionalBits.LowByte() * -1;

            // The long cast truncates toward zero, so 1.999 × 256 = 511.74 becomes 511. The
            // unchecked uint cast keeps the two's-complement bits of negatives, so -1.5 with 8
            // bits becomes 0xFFFFFE80.
            var normalizedParamVal = unchecked((uint)(long)(parameterValue/Math.Pow(2, fractionalExponent)));
            return factory.CreateCommand(contextId, parameterId, true, fractionalExponent,
                normalizedParamVal.ToBigEndianBytes(4));
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterByIdV1 instead.", false)]
        public static IPiccoloCommand<INullResponse> CreateWriteParameterByIdAsBoolCommand(
            this IWriteParameterByIdCommandFactory factory,
            ushort contextId,
            ushort parameterId,
            bool parameterValue)
        {
            // True becomes 00 00 00 01 and false becomes 00 00 00 00.
            var paramValue = new List<byte> {0x00, 0x00, 0x00, Convert.ToByte(parameterValue)};
            return factory.CreateCommand(contextId, parameterId, false, 0, paramValue);
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterByIdV1 instead.", false)]
        public static IPiccoloCommand<INullResponse> CreateWriteParameterByIdAsDateTimeOffsetCommand(
            this IWriteParameterByIdCommandFactory factory,
            ushort contextId,
            ushort parameterId,
            DateTimeOffset parameterValue)
        {
            // Seconds are counted from the epoch built on this line rather than from the Unix
            // epoch, so a value one minute after it gives 60.
            var epoch = new DateTimeOffset(new DateTime(2000, 1, 1), TimeSpan.Zero);
            var normalizedParamValue = (uint) (parameterValue.ToUnixTimeSeconds() - epoch.ToUnixTimeSeconds());
            return factory.CreateCommand(contextId, parameterId, false, 0, normalizedParamValue.ToBigEndianBytes(4));
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterByIdV1 instead.", false)]
        public static IPiccoloCommand<LpiErrorCode> CreateTryWriteParameterByIdAsByteCommand(
            this IWriteParameterByIdCommandFactory factory,
            ushort contextId,
            ushort parameterId,
            byte parameterValue)
        {
            var paramValue = new List<byte> {0x00, 0x00, 0x00, parameterValue};
            // Uses the same zero-padded layout as CreateWriteParameterByIdAsByteCommand.
            return factory.CreateTryCommand(contextId, parameterId, false, 0, paramValue);
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterByIdV1 instead.", false)]
        public static IPiccoloCommand<LpiErrorCode> CreateTryWriteParameterByIdAsIntCommand(
            this IWriteParameterByIdCommandFactory factory,
            ushort contextId,
            ushort parameterId,
            int parameterValue)
        {
            return factory.CreateTryCommand(contextId, parameterId, true, 0, parameterValue.ToBigEndianBytes(4));
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterByIdV1 instead.", false)]
        public static IPiccoloCommand<LpiErrorCode> CreateTryWriteParameterByIdAsUIntCommand(
            this IWriteParameterByIdCommandFactory factory,
            ushort contextId,
            ushort parameterId,
            uint parameterValue)
        {
            return factory.CreateTryCommand(contextId, parameterId, false, 0, parameterValue.ToBigEndianBytes(4));
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterByIdV1 instead.", false)]
        public static IPiccoloCommand<LpiErrorCode> CreateTryWriteParameterByIdAsDoubleCommand(
            this IWriteParameterByIdCommandFactory factory,
            ushort contextId,
            ushort parameterId,
            ushort numberOfFractionalBits,
            double parameterValue)
        {
            // Only the low byte is sent as the exponent field here, and it is sent negated, as in
            // the non-Try variant.
            byte numberOfFractionalBitsLowByte = numberOfFractionalBits.LowByte();

            // Dividing by 2^-bits multiplies by 2^bits, so with 8 bits, 2.25 becomes 576 (0x240)
            // and the exponent field passed below is -8.
            var normalizedParamVal = unchecked((uint)(long)(parameterValue/Math.Pow(2, 0 - numberOfFractionalBits)));
            return factory.CreateTryCommand(contextId, parameterId, true, numberOfFractionalBitsLowByte * -1,
                normalizedParamVal.ToBigEndianBytes(4));
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterByIdV1 instead.", false)]
        public static IPiccoloCommand<LpiErrorCode> CreateTryWriteParameterByIdAsBoolCommand(
            this IWriteParameterByIdCommandFactory factory,
            ushort contextId,
            ushort parameterId,
            bool parameterValue)
        {
            // Uses the same 00 00 00 01 or 00 00 00 00 encoding as the plain bool helper.
            var paramValue = new List<byte> {0x00, 0x00, 0x00, Convert.ToByte(parameterValue)};
            return factory.CreateTryCommand(contextId, parameterId, false, 0, paramValue);
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterByIdV1 instead.", false)]
        public static IPiccoloCommand<LpiErrorCode> CreateTryWriteParameterByIdAsDateTimeOffsetCommand(
            this IWriteParameterByIdCommandFactory factory,
            ushort contextId,
            ushort parameterId,
            DateTimeOffset parameterValue)
        {
            var epoch = new DateTimeOffset(new DateTime(2000, 1, 1), TimeSpan.Zero);
            // Produces the same seconds-since-epoch value as the plain DateTimeOffset helper.
            var normalizedParamValue = (uint) (parameterValue.ToUnixTimeSeconds() - epoch.ToUnixTimeSeconds());
            return factory.CreateTryCommand(contextId, parameterId, false, 0, normalizedParamValue.ToBigEndianBytes(4));
        }
    }
}
