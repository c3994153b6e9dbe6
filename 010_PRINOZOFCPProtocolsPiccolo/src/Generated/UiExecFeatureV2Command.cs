using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System.Threading.Tasks;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PRINOZO.TestTools.ProtocolExtractor.Generators.Extractor", "13.0.10143.0")]
    internal class UiExecFeatureV2Command
        :
            IUiExecFeatureV2Command,
            IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 12;
        public static byte ServiceId { get; } = (byte)0x02;
        public static byte CmdId { get; } = (byte)0x12;
        public static byte SubcmdId { get; } = (byte)0x0B;
        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public UiExecFeatureV2Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<IUiExecFeatureV2Response> ExecFeatureAsync(UiExecFeatureV2Flags flags, FeatureIds featureId, byte featureArg)
        {
            var command = CreateCommand(flags, featureId, featureArg);
            _logger?.Debug($"Executing UiExecFeatureV2(flags: UiExecFeatureV2Flags.{flags}, featureId: FeatureIds.{featureId}, featureArg: {featureArg})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        private IUiExecFeatureV2Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }
        public static IUiExecFeatureV2Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var decodedResponse = new UiExecFeatureV2Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {decodedResponse}");
            return decodedResponse;
        }

        /// <summary>
        /// Command is used for executing a feature.
        /// </summary>
        /// <param name="flags">Additional flags. All other bits are reserved and must be set to zero.<list type="bullet">
        /// <item> `b0`: Interact with the user? See Remarks (set to 1 or 0 since FSv21 - this bit is deprecated)</item>
        /// <item> `b1`: Reserved. Must be set to 0.</item>
        /// <item> `b2`: Reserved. Must be set to 0.</item>
        /// <item> `b3`: Reserved. Must be set to 0.</item>
        /// <item> `b4`-`b15`: Reserved. Must be set to 0.</item>
        /// </list></param>
        /// <param name="featureId">Identify the feature to execute.</param>
        /// <param name="featureArg">(optional) Additional argument used for executing a feature.</param>
        /// <returns>Command to be sent to AID</returns>
        /// <exception cref="PiccoloProtocolCommandException">Thrown if command is not supported</exception>
        public IPiccoloCommand<IUiExecFeatureV2Response> CreateCommand(UiExecFeatureV2Flags flags, FeatureIds featureId, byte featureArg)
        {
            if(!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(featureArg, nameof(featureArg), 0x00, 0xFF);

            _logger?.Debug($"Creating UiExecFeatureV2(flags: UiExecFeatureV2Flags.{flags}, featureId: FeatureIds.{featureId}, featureArg: {featureArg})");
            return new ExtendedPacketizationPiccoloCommand<IUiExecFeatureV2Response>((PiccoloServiceType)ServiceId, ToBytes(flags, featureId, featureArg), _isProgrammingLockRequired, ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(UiExecFeatureV2Flags flags, FeatureIds featureId, byte featureArg)
        {
            var result = new List<byte>();
            result.Add(0x12);
            result.Add(0x0B);
            byte length = 0x04;
            result.Add(length);
            result.AddRange(((int)flags).ToBigEndianBytes(1));
            result.AddRange(((int)featureId).ToBigEndianBytes(2));
            result.AddRange(featureArg.ToBigEndianBytes());
            return result;
        }

        public static (byte, UiExecFeatureV2Flags, FeatureIds, byte) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if(bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if(bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            byte length = (byte)(bytes.Array[bytes.Offset + 2] & 0x0F);
            var flags = (UiExecFeatureV2Flags)(bytes.Count < 4 ? (byte)0 : (byte)(bytes.Array[bytes.Offset + 3] & 0x3F));
            var featureId = (FeatureIds)(bytes.Count < 6 ? (byte)0 : bytes.GetUInt16(4));
            byte featureArg = bytes.Count < 7 ? (byte)0 : bytes.Array[bytes.Offset + 6];
            remainingBytes = bytes.Count > length + 0x03 ? bytes.Skip(length + 0x03) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, flags, featureId, featureArg);
        }
    }
}
