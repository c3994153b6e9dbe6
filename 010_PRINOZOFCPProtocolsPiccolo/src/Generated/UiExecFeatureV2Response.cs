using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using System.Runtime.CompilerServices;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PRINOZO.TestTools.ProtocolExtractor.Generators.Extractor", "13.0.10143.0")]
    internal class UiExecFeatureV2Response
        : IUiExecFeatureV2Response
    {
        private readonly ArraySegment<byte> _rawBytes;
        public UiExecFeatureV2Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var decodedValues = FromBytes(rawBytes, out remainingBytes);
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            ReturnCode = decodedValues.Item1;
            RequestId = decodedValues.Item2;

            // Validate range(s)
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, nameof(RequestId), 0x00, 0xFF);
        }


        public UiErrorCodes ReturnCode { get; }
        public byte RequestId { get; }
        public byte EntryData0 => 0;
        public byte EntryData1 => 0;

        public static IReadOnlyList<byte> ToBytes(UiErrorCodes returnCode, byte requestId)
        {
            var result = new List<byte>();
            result.AddRange(((int)returnCode).ToBigEndianBytes());
            result.AddRange(requestId.ToBigEndianBytes());
            if(result.Count < 2)
            {
                result.AddRange(new byte[2 - result.Count]);
            }
            return result;
        }

        public static (UiErrorCodes, byte) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if(bytes.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for UiExecFeatureV2");
            }
            var returnCode = (UiErrorCodes)bytes.Array[bytes.Offset];
            if(returnCode != UiErrorCodes.Success)
            {
                throw new ArgumentOutOfRangeException(nameof(returnCode), FormattableString.Invariant($"Unexpected enum value {returnCode}"));
            }
            var requestId = bytes.Array[bytes.Offset + 1];
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
            return (returnCode, requestId);
        }
        public override string ToString()
        {
            var builder = new StringBuilder(nameof(UiExecFeatureV2Response));
            builder.Append($"({nameof(ReturnCode)}: {ReturnCode}");
            builder.Append($", {nameof(RequestId)}: {RequestId}");
            builder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            builder.Append($")");
            return builder.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
