/*
 * Parses one device exception reply into its header fields and reply bytes, and can re-read those
 * bytes as one of several more specific reply shapes. The constructor runs the static FromBytes.
 * It reads the group word at offset 1, the code word at offset 3 and, for some shapes, a sub-type
 * word at offset 9. It picks the first matching shape from most to least specific and lets that
 * shape's own FromBytes validate the data and report where it ends. The consumed slice is kept in
 * _rawBytes and shared by the To…Response methods, most of which repeat their shape's test and
 * build that shape or return null. ToString tries those methods in the same precedence order
 * FromBytes uses.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;


    internal class DevGetExceptionV1BaseResponse : IDevGetExceptionV1BaseResponse
    {
        /// <summary>
        /// Slice of the input covering only this reply, from the input's start up to where the
        /// following data begins. Every To…Response method and GetBytes read from it, so they all
        /// see the caller's array rather than a copy.
        /// </summary>
        readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// remainingBytes receives the data after this reply, so a caller can parse several replies
        /// laid end to end. FromBytes throws when the length byte claims more bytes than the input
        /// holds, so this constructor can throw as well.
        /// </summary>
        public DevGetExceptionV1BaseResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (byte Length, ExceptionGroups ExceptionGroup, GeneralExceptionCodes ExceptionCode, IReadOnlyList<byte> ResponseBytes) = FromBytes(rawBytes, out remainingBytes);
            // The consumed count is the distance between the two offsets, which works because
            // remainingBytes points into the same array; e.g. rawBytes at offset 10 and
            // remainingBytes at offset 19 keep 9 bytes. When nothing follows, the whole input is
            // taken as this reply.
            _rawBytes =  remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
            this.Length = Length;
            this.ExceptionGroup = (ExceptionGroups)ExceptionGroup;
            this.ExceptionCode = (GeneralExceptionCodes)ExceptionCode;
            this.ResponseBytes = ResponseBytes;
        }

        /// <summary>
        /// Length byte as received: the count of bytes that follow it in the reply.
        /// </summary>
        public byte Length { get; }

        public ExceptionGroups ExceptionGroup { get; }

        public GeneralExceptionCodes ExceptionCode { get; }

        /// <summary>
        /// Built with ToArray in FromBytes, so unlike GetBytes it is a copy and does not follow
        /// later changes to the caller's array.
        /// </summary>
        public IReadOnlyList<byte> ResponseBytes { get; }

        /// <summary>
        /// Returns the bootloader double-exception shape only when at least 9 bytes are held, the
        /// group word is 0 and the code word is BootloaderDoubleException; otherwise it returns
        /// null. That shape's constructor validates again and throws if the length byte is below 8
        /// or exceeds the held bytes.
        /// </summary>
        public IDevGetExceptionV1BootloaderDoubleExceptionResponse ToBootloaderDoubleExceptionResponse()
        {
            if (_rawBytes.Count < 9)
                return null;

            if (_rawBytes.Count < 9)
                throw new ArgumentOutOfRangeException(nameof(_rawBytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");

            var exceptionGroup = _rawBytes.GetUInt16(1);
            var exceptionCode = (GeneralExceptionCodes)_rawBytes.GetUInt16(3);
            if (exceptionGroup == 0 && exceptionCode == GeneralExceptionCodes.BootloaderDoubleException)
            {
                return new DevGetExceptionV1BootloaderDoubleExceptionResponse(_rawBytes, out _);
            }

            return null;
        }

        public IDevGetExceptionV1CfxDoubleExceptionResponse ToCfxDoubleExceptionResponse()
        {
            if (_rawBytes.Count < 9)
                return null;

            if (_rawBytes.Count < 9)
                throw new ArgumentOutOfRangeException(nameof(_rawBytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");

            var exceptionGroup = _rawBytes.GetUInt16(1);
            var exceptionCode = (EzairoCfxExceptionCodes)_rawBytes.GetUInt16(3);
            if (exceptionGroup == 16 && exceptionCode == EzairoCfxExceptionCodes.Double)
            {
                return new DevGetExceptionV1CfxDoubleExceptionResponse(_rawBytes, out _);
            }

            return null;
        }

        /// <summary>
        /// Matches any group-16 reply of at least 13 bytes without looking at the code. It
        /// therefore also yields a shape for CFX double-exception and interim-watchdog replies that
        /// are long enough, which is why ToString tries the specific methods first.
        /// </summary>
        public IDevGetExceptionV1CfxExceptionResponse ToCfxExceptionResponse()
        {
            if (_rawBytes.Count < 13)
                return null;

            if (_rawBytes.Count < 13)
                throw new ArgumentOutOfRangeException(nameof(_rawBytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");

            var exceptionGroup = _rawBytes.GetUInt16(1);
            if (exceptionGroup == 16)
            {
                return new DevGetExceptionV1CfxExceptionResponse(_rawBytes, out _);
            }

            return null;
        }

        public IDevGetExceptionV1CfxInterimWatchdogResponse ToCfxInterimWatchdogResponse()
        {
            if (_rawBytes.Count < 5)
                return null;

            if (_rawBytes.Count < 5)
                throw new ArgumentOutOfRangeException(nameof(_rawBytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");

            var exceptionGroup = _rawBytes.GetUInt16(1);
            var exceptionCode = (EzairoCfxExceptionCodes)_rawBytes.GetUInt16(3);
            if (exceptionGroup == 16 && exceptionCode == EzairoCfxExceptionCodes.InterimWatchdog)
            {
                return new DevGetExceptionV1CfxInterimWatchdogResponse(_rawBytes, out _);
            }

            return null;
        }

        /// <summary>
        /// Accepts every group-32 reply of 5 or more bytes, including those the QP and
        /// hardware-watchdog methods also accept.
        /// </summary>
        public IDevGetExceptionV1Cm3ExceptionResponse ToCm3ExceptionResponse()
        {
            if (_rawBytes.Count < 5)
                return null;

            if (_rawBytes.Count < 5)
                throw new ArgumentOutOfRangeException(nameof(_rawBytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");

            var exceptionGroup = _rawBytes.GetUInt16(1);
            if (exceptionGroup == 32)
            {
                return new DevGetExceptionV1Cm3ExceptionResponse(_rawBytes, out _);
            }

            return null;
        }

        public IDevGetExceptionV1Cm3HardwareWatchdogResponse ToCm3HardwareWatchdogResponse()
        {
            if (_rawBytes.Count < 12)
                return null;

            if (_rawBytes.Count < 12)
                throw new ArgumentOutOfRangeException(nameof(_rawBytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");

            var exceptionGroup = _rawBytes.GetUInt16(1);
            var exceptionCode = (EzairoCm3ExceptionCodes)_rawBytes.GetUInt16(3);
            if (exceptionGroup == 32 && exceptionCode == EzairoCm3ExceptionCodes.HardwareWatchdog)
            {
                return new DevGetExceptionV1Cm3HardwareWatchdogResponse(_rawBytes, out _ );
            }

            return null;
        }

        /// <summary>
        /// Has no header test. It relies on the default shape's constructor to reject data, and
        /// turns any exception from it into a debug log line and a null result.
        /// </summary>
        public IDevGetExceptionV1DefaultResponse ToDefaultResponse()
        {
            try
            {
                return new DevGetExceptionV1DefaultResponse(_rawBytes, out _);
            }
            catch (Exception)
            {
                var logger = ((Logger)Logger.Common()).BindCategory("PiccoloProtocol");
                logger.Debug("Could not convert from DevGetExceptionV1BaseResponse to DevGetExceptionV1DefaultResponse");
            }
            return null;
        }

        /// <summary>
        /// Accepts any group-0 reply of at least 5 bytes, so a bootloader double-exception reply
        /// also yields a general shape here.
        /// </summary>
        public IDevGetExceptionV1GeneralResponse ToGeneralResponse()
        {
            if (_rawBytes.Count < 5)
                return null;

            if (_rawBytes.Count < 5)
                throw new ArgumentOutOfRangeException(nameof(_rawBytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");

            var exceptionGroup = _rawBytes.GetUInt16(1);
            if (exceptionGroup == 0)
            {
                return new DevGetExceptionV1GeneralResponse(_rawBytes, out _);
            }

            return null;
        }

        public IDevGetExceptionV1QpAssertionResponse ToQpAssertionResponse()
        {
            if (_rawBytes.Count < 13)
                return null;

            if (_rawBytes.Count < 13)
                throw new ArgumentOutOfRangeException(nameof(_rawBytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");

            var exceptionGroup = _rawBytes.GetUInt16(1);
            var exceptionCode = (EzairoCm3ExceptionCodes)_rawBytes.GetUInt16(3);
            // The sub-type word at offset 9 separates the two QP shapes: LineNumber gives the
            // assertion shape here, and ErrorId gives the error shape in ToQpErrorResponse.
            var qpExceptionCode = (EzairoCm3QpExceptionTypes)_rawBytes.GetUInt16(9);

            if (exceptionGroup == 32 && exceptionCode == EzairoCm3ExceptionCodes.QpException && qpExceptionCode == EzairoCm3QpExceptionTypes.LineNumber)
            {
                return new DevGetExceptionV1QpAssertionResponse(_rawBytes, out _);
            }

            return null;
        }

        public IDevGetExceptionV1QpErrorResponse ToQpErrorResponse()
        {
            if (_rawBytes.Count < 13)
                return null;

            if (_rawBytes.Count < 13)
                throw new ArgumentOutOfRangeException(nameof(_rawBytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");

            var exceptionGroup = _rawBytes.GetUInt16(1);
            var exceptionCode = (EzairoCm3ExceptionCodes)_rawBytes.GetUInt16(3);
            var qpExceptionCode = (EzairoCm3QpExceptionTypes)_rawBytes.GetUInt16(9);

            if (exceptionGroup == 32 && exceptionCode == EzairoCm3ExceptionCodes.QpException && qpExceptionCode == EzairoCm3QpExceptionTypes.ErrorId)
            {
                return new DevGetExceptionV1QpErrorResponse(_rawBytes, out _);
            }

            return null;
        }

        /// <summary>
        /// Accepts every QP exception whatever the sub-type word, so it overlaps the assertion and
        /// error shapes.
        /// </summary>
        public IDevGetExceptionV1QpExceptionResponse ToQpExceptionResponse()
        {
            if (_rawBytes.Count < 13)
                return null;

            if (_rawBytes.Count < 13)
                throw new ArgumentOutOfRangeException(nameof(_rawBytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");

            var exceptionGroup = _rawBytes.GetUInt16(1);
            var exceptionCode = (EzairoCm3ExceptionCodes)_rawBytes.GetUInt16(3);

            if (exceptionGroup == 32 && exceptionCode == EzairoCm3ExceptionCodes.QpException)
            {
                return new DevGetExceptionV1QpExceptionResponse(_rawBytes, out _);
            }

            return null;
        }

        /// <summary>
        /// The output equals the input byte for byte. Any length byte or header therefore has to be
        /// in the input already.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> responseBytes)
        {
            var result = new List<byte>();
            result.AddRange(responseBytes);
            return result;
        }

        /// <summary>
        /// Tests each candidate shape only when the input holds at least that shape's minimum size,
        /// and records that size. The chosen shape's FromBytes is called only for its validation
        /// and for remainingBytes; its parsed values are discarded. If no shape matches, the
        /// default shape is used with a minimum size of 21.
        /// </summary>
        public static (byte Length, ExceptionGroups ExceptionGroup, GeneralExceptionCodes ExceptionCode, IReadOnlyList<byte> ResponseBytes) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            var foundUnion = false;
            int? size = null;
            remainingBytes = default(ArraySegment<byte>);

            // QP assertion and QP error come before the plain QP exception test because all three
            // share group 32 and the QpException code; only the word at offset 9 tells them apart.
            if (bytes.Count >= 13)
            {
                var nextExceptionGroup = bytes.GetUInt16(1);
                var nextExceptionCode = (EzairoCm3ExceptionCodes)bytes.GetUInt16(3);
                var nextQpExceptionCode = (EzairoCm3QpExceptionTypes)bytes.GetUInt16(9);

                if (nextExceptionGroup == 32 && nextExceptionCode == EzairoCm3ExceptionCodes.QpException && nextQpExceptionCode == EzairoCm3QpExceptionTypes.LineNumber)
                {
                    DevGetExceptionV1QpAssertionResponse.FromBytes(bytes, out remainingBytes);
                    foundUnion = true;
                    size = 13;
                }
            }

            if (!foundUnion && bytes.Count >= 13)
            {
                var nextExceptionGroup = bytes.GetUInt16(1);
                var nextExceptionCode = (EzairoCm3ExceptionCodes)bytes.GetUInt16(3);
                var nextQpExceptionCode = (EzairoCm3QpExceptionTypes)bytes.GetUInt16(9);

                if (nextExceptionGroup == 32 && nextExceptionCode == EzairoCm3ExceptionCodes.QpException && nextQpExceptionCode == EzairoCm3QpExceptionTypes.ErrorId)
                {
                    DevGetExceptionV1QpErrorResponse.FromBytes(bytes, out remainingBytes);
                    foundUnion = true;
                    size = 13;
                }
            }

            if (!foundUnion && bytes.Count >= 13)
            {
                var nextExceptionGroup = bytes.GetUInt16(1);
                var nextExceptionCode = (EzairoCm3ExceptionCodes)bytes.GetUInt16(3);

                if (nextExceptionGroup == 32 && nextExceptionCode == EzairoCm3ExceptionCodes.QpException)
                {
                    DevGetExceptionV1QpExceptionResponse.FromBytes(bytes, out remainingBytes);
                    foundUnion = true;
                    size = 13;
                }
            }

            // Hardware watchdog also belongs to group 32, so it is tested before the group-32
            // catch-all below, which would otherwise take it.
            if (!foundUnion && bytes.Count >= 12)
            {
                var nextExceptionGroup = bytes.GetUInt16(1);
                var nextExceptionCode = (EzairoCm3ExceptionCodes)bytes.GetUInt16(3);

                if (nextExceptionGroup == 32 && nextExceptionCode == EzairoCm3ExceptionCodes.HardwareWatchdog)
                {
                    DevGetExceptionV1Cm3HardwareWatchdogResponse.FromBytes(bytes, out remainingBytes);
                    foundUnion = true;
                    size = 12;
                }
            }

            // Bootloader double exception needs 9 bytes and group 0. It is tested before the
            // group-0 catch-all near the end.
            if (!foundUnion && bytes.Count >= 9)
            {
                var nextExceptionGroup = bytes.GetUInt16(1);
                var nextExceptionCode = (GeneralExceptionCodes)bytes.GetUInt16(3);

                if (nextExceptionGroup == 0 && nextExceptionCode == GeneralExceptionCodes.BootloaderDoubleException)
                {
                    DevGetExceptionV1BootloaderDoubleExceptionResponse.FromBytes(bytes, out remainingBytes);
                    foundUnion = true;
                    size = 9;
                }
            }

            if (!foundUnion && bytes.Count >= 9)
            {
                var nextExceptionGroup = bytes.GetUInt16(1);
                var nextExceptionCode = (EzairoCfxExceptionCodes)bytes.GetUInt16(3);

                if (nextExceptionGroup == 16 && nextExceptionCode == EzairoCfxExceptionCodes.Double)
                {
                    DevGetExceptionV1CfxDoubleExceptionResponse.FromBytes(bytes, out remainingBytes);
                    foundUnion = true;
                    size = 9;
                }
            }

            // Interim watchdog needs only 5 bytes, so a short group-16 reply with this code is
            // still recognised even though the group-16 catch-all below needs 13.
            if (!foundUnion && bytes.Count >= 5)
            {
                var nextExceptionGroup = bytes.GetUInt16(1);
                var nextExceptionCode = (EzairoCfxExceptionCodes)bytes.GetUInt16(3);

                if (nextExceptionGroup == 16 && nextExceptionCode == EzairoCfxExceptionCodes.InterimWatchdog)
                {
                    DevGetExceptionV1CfxInterimWatchdogResponse.FromBytes(bytes, out remainingBytes);
                    foundUnion = true;
                    size = 5;
                }
            }

            // Catch-all for group 16 once the specific codes have failed. A group-16 reply of 5 to
            // 12 bytes whose code is neither Double nor InterimWatchdog matches none of these
            // tests and falls through to the default shape.
            if (!foundUnion && bytes.Count >= 13 && bytes.GetUInt16(1) == 16)
            {
                DevGetExceptionV1CfxExceptionResponse.FromBytes(bytes, out remainingBytes);
                foundUnion = true;
                size = 13;
            }

            if (!foundUnion && bytes.Count >= 5 && bytes.GetUInt16(1) == 32)
            {
                DevGetExceptionV1Cm3ExceptionResponse.FromBytes(bytes, out remainingBytes);
                foundUnion = true;
                size = 5;
            }

            if (!foundUnion && bytes.Count >= 5 && bytes.GetUInt16(1) == 0)
            {
                DevGetExceptionV1GeneralResponse.FromBytes(bytes, out remainingBytes);
                foundUnion = true;
                size = 5;
            }

            // Reached for unknown groups and for inputs too short for every shape that fits their
            // group; the default shape's FromBytes decides whether such input is accepted.
            if (!foundUnion)
            {
                DevGetExceptionV1DefaultResponse.FromBytes(bytes, out remainingBytes);
                size = 21;
            }

            // The first byte counts the bytes after itself, so a reply spans length + 1 bytes. For
            // example, the bootloader shape's ToBytes writes 8 for a 9-byte reply.
            var length = bytes.Array[bytes.Offset];
            if (bytes.Count < length)
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DevGetExceptionV1");

            // The code word is cast to GeneralExceptionCodes whatever the group, so for groups 16
            // and 32 ExceptionCode holds the raw value under that enum's type. The group-specific
            // enums are used only in the To…Response methods.
            var exceptionGroup = (ExceptionGroups)bytes.GetUInt16(1);
            var exceptionCode = (GeneralExceptionCodes)bytes.GetUInt16(3);

            // Takes the larger of the shape's minimum size and length + 1. A bootloader double
            // exception with length 8 gives 9 bytes, while the same shape with length 20 gives 21.
            var responseBytes = bytes
                .TakeRange(0, Math.Max(size.Value, length + 1))
                .ToArray();

            return (length, exceptionGroup, exceptionCode, responseBytes);
        }

        /// <summary>
        /// Uses the same precedence as FromBytes, so the most specific shape that accepts the bytes
        /// formats itself. Only when every conversion, the default included, returns null does it
        /// list the header fields and reply bytes.
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder();

            var qpAssertion = ToQpAssertionResponse();
            if (qpAssertion != null)
            {
                return qpAssertion.ToString();
            }

            var qpError = ToQpErrorResponse();
            if (qpError != null)
            {
                return qpError.ToString();
            }

            var qpException = ToQpExceptionResponse();
            if (qpException != null)
            {
                return qpException.ToString();
            }

            var cm3HardwareWatchdog = ToCm3HardwareWatchdogResponse();
            if (cm3HardwareWatchdog != null)
            {
                return cm3HardwareWatchdog.ToString();
            }

            var bootloaderDoubleException = ToBootloaderDoubleExceptionResponse();
            if (bootloaderDoubleException != null)
            {
                return bootloaderDoubleException.ToString();
            }

            var cfxDoubleException = ToCfxDoubleExceptionResponse();
            if (cfxDoubleException != null)
            {
                return cfxDoubleException.ToString();
            }

            var cfxInterimWatchdog = ToCfxInterimWatchdogResponse();
            if (cfxInterimWatchdog != null)
            {
                return cfxInterimWatchdog.ToString();
            }

            var cfxException = ToCfxExceptionResponse();
            if (cfxException != null)
            {
                return cfxException.ToString();
            }

            var cm3Exception = ToCm3ExceptionResponse();
            if (cm3Exception != null)
            {
                return cm3Exception.ToString();
            }

            var general = ToGeneralResponse();
            if (general != null)
            {
                return general.ToString();
            }

            var defaultResponse = ToDefaultResponse();
            if (defaultResponse != null)
            {
                return defaultResponse.ToString();
            }

            if (result.Length == 0)
            {
                result.Append("DevGetExceptionV1BaseResponse(");
                result.Append($"Length: {Length}");
                result.Append($", ExceptionGroup: {ExceptionGroup}");
                result.Append($", ExceptionCode: {ExceptionCode}");
                result.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
            }


            return result.ToString();
        }

        /// <summary>
        /// Returns the stored slice itself as a read-only view over the caller's array, not a copy.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
