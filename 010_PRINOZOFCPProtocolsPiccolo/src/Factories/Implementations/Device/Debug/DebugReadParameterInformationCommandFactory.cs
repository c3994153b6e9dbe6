/*
 * Builds the debug request that reads information about one parameter, chosen by a context id and
 * a parameter id, and decodes the reply into ParameterDebugInformation. CreateCommand checks both
 * ids against 32 767, packs each as two bytes high first, and sends the four-byte payload on the
 * Programming service without the programming lock. DecodeResponse validates the length-prefixed
 * block and requires a zero status byte. It then reads fields at fixed offsets: indices, a packed
 * bit-width byte, a signed fractional-bit byte, the element count, the limits, and a packed byte
 * holding direction flags, domain and a calibration bit.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Debug
{
    #region Using Directives

    using System;
    using global::System.Collections;
    using global::System.Collections.Generic;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug;

    #endregion

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.GetParameterInfoV1 instead.")]
    public class DebugReadParameterInformationCommandFactory
        : DeviceSubCommandFactory, IDebugReadParameterInformationCommandFactory
    {
        /****************************************** Constant & Static Fields ******************************************/

        /****************************************** Instance Fields ******************************************/

        /*********************************************** Properties ***********************************************/


        public override Byte CommandCode { get; } = 0x08;
        /// <summary>
        /// Bit 8 pairs with command code 0x08.
        /// </summary>
        public override Int32 CapabilityBitIndex { get; } = 8;
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Debug;

        /**************************************************** API *************************************************/


        public IPiccoloCommand<ParameterDebugInformation> CreateCommand(Int32 contextId, Int32 parameterId)
        {
            // 32 767 is the largest id whose 16-bit form has its top bit clear; larger values are
            // refused before the cast.
            if (contextId > 32_767)
            {
                throw new InvalidOperationException($"LPI Context ID is an invalid value: {contextId}");
            }

            var contextIdAsShort = (UInt16) contextId;

            // The same ceiling applies to the parameter id.
            if (parameterId > 32_767)
            {
                throw new InvalidOperationException($"LPI Parameter ID is an invalid value: {parameterId}");
            }

            var parameterIdAsShort = (UInt16) parameterId;

            // Payload layout is context high, context low, parameter high, parameter low, with no
            // length byte in front; context 1 and parameter 258 give 00 01 01 02.
            var subCommand = new Byte[]
                             {
                                 contextIdAsShort.HighByte(),
                                 contextIdAsShort.LowByte(),
                                 parameterIdAsShort.HighByte(),
                                 parameterIdAsShort.LowByte()
                             };

            // The programming lock is not required, as for the debug status read.
            var command =
                new ExtendedPacketizationPiccoloCommand<ParameterDebugInformation>
                (
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(subCommand),
                    isProgrammingLockRequired: false,
                    DecodeResponse
                );

            return command;
        }


        /*********************************************** Helpers ***********************************************/
        private ParameterDebugInformation DecodeResponse(ArraySegment<Byte>  responseFromAid,
                                                         out ArraySegment<Byte> remainingBytes)
        {
            // Through the list view, index 0 is the reply's length field, counted from the
            // segment's offset.
            var data = (IReadOnlyList<Byte>) responseFromAid;
            var responseSize = data[0];
            // The decoder reads as far as data[20], so a length of at least 20 plus the length
            // byte guarantees 21 bytes before that index is used.
            const Int32 minSize = 20;

            if (responseSize < minSize)
            {
                throw new ArgumentOutOfRangeException
                (
                    nameof(responseFromAid),
                    $"The aid returned an invalid length field in response to a command: " +
                    $"{responseFromAid.ToHexString()}"
                );
            }

            // The block is the length byte plus the counted payload, so a length of 20 means 21
            // bytes are consumed.
            var responseBlockSize = responseSize + 1;

            if (data.Count < responseBlockSize)
            {
                throw new ArgumentOutOfRangeException
                (
                    nameof(responseFromAid),
                    $"The aid returned insufficient data in response to a command: " +
                    $"{responseFromAid.ToHexString()}"
                );
            }

            // remainingBytes is set before the status check below, so it is already assigned if
            // that check throws.
            remainingBytes = responseFromAid.Skip(responseBlockSize);

            // data[1] is a status byte; any non-zero value rejects the reply.
            if (data[1] != 0)
            {
                throw new InvalidOperationException("CMD_ID_DEBUG_GET_PARAMETER_INFO was unsuccessful.");
            }

            // Byte 8 packs two fields: bit 7 marks a value-type parameter and bits 0–6 give the
            // integer bit count. For example, 0x8C decodes as a value type with 12 integer bits.
            var isValueTypeParameter     = ((data[8] >> 7) & 1) != 0;
            var numberOfIntegerBits      = data[8] & 0x7F;
            // Byte 9 is reinterpreted as signed, so a raw 0xFF reads as -1 fractional bits.
            var numberOfFractionalBits = (SByte) data[9];

            // The 0x7F mask leaves values 0 to 127, so any count from 33 upward is rejected here.
            if (numberOfIntegerBits is < 0 or > 32)
            {
                throw new InvalidOperationException
                (
                    $"Number of Integer bits field is invalid. It must be 0-32, but is: {numberOfIntegerBits}"
                );
            }

            // The accepted range is -31 to 32; a raw byte of 0xE0 (-32) is rejected.
            if (numberOfFractionalBits is < -31 or > 32)
            {
                throw new InvalidOperationException
                (
                    $"Fractional bits field is invalid. It must be -31-32, but is: {numberOfFractionalBits}"
                );
            }

            // Byte 20 packs bits 0–1 as direction flags, bits 2–5 as the domain and bit 6 as the
            // calibration flag. For example, 0x5A gives flags 2, domain 6 and calibration set.
            var controlFlags         = data[20] & 0b0000_0011;
            var domain               = (data[20] >> 2) & 0b0000_1111;
            // The four domain bits go into a BitArray least significant first, and copying it into
            // an int rebuilds the same 0–15 value, so domain 6 becomes ParameterDomain value 6.
            var bitArray             = new BitArray
                                       (
                                           new[]
                                           {
                                               ((domain >> 0) & 0x01) != 0,
                                               ((domain >> 1) & 0x01) != 0,
                                               ((domain >> 2) & 0x01) != 0,
                                               ((domain >> 3) & 0x01) != 0
                                           }
                                       );
            var intArray = new int[1];
            bitArray.CopyTo(intArray, 0);
            var             commandDomain = (ParameterDomain) intArray[0];
            var hasCalibration       = ((data[20] >> 6) & 1) != 0;
            
            // Fields sit at fixed offsets: context index at 2, group index at 4, parameter index
            // at 6, element count at 10, minimum at 12 and maximum at 16.
            var result =
                new ParameterDebugInformation
                (
                    contextIndex       : data.GetUInt16(2),
                    groupIndex         : data.GetUInt16(4),
                    parameterIndex     : data.GetUInt16(6),
                    isValueTypeParameter,
                    numberOfIntegerBits,
                    numberOfFractionalBits,
                    elementCount     : data.GetUInt16(10),
                    minElementValue  : data.GetInt(12),
                    maxElementValue  : data.GetInt(16),
                    (ParameterDirectionFlags) controlFlags,
                    commandDomain,
                    hasCalibration
                );

            return result;
        }
    }
}
