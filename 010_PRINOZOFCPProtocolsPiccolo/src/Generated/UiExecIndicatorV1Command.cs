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
    internal class UiExecIndicatorV1Command
        :
            IUiExecIndicatorV1Command,
            IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 7;
        public static byte ServiceId { get; } = (byte)0x02;
        public static byte CmdId { get; } = (byte)0x12;
        public static byte SubcmdId { get; } = (byte)0x07;
        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public UiExecIndicatorV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task ExecIndicatorAsync(byte flags, IndicatorIds indicatorId)
        {
            var command = CreateCommand(flags, indicatorId);
            _logger?.Debug($"Executing UiExecIndicatorV1(flags: {flags}, indicatorId: IndicatorIds.{indicatorId})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Command is used for demonstrating indicators on the AID.
        /// </summary>
        /// <param name="flags">Additional flags. All other bits are reserved and must be set to zero.<list type="bullet">
        /// <item> `b0`: Interact with the user? See Remarks (set to 1 or 0 since FSv21 - this bit is deprecated)</item>
        /// <item> `b1`: Reserved. Must be set to 0.</item>
        /// <item> `b2`: Reserved. Must be set to 0.</item>
        /// <item> `b3`: Reserved. Must be set to 0.</item>
        /// <item> `b4`-`b7`: Reserved. Must be set to 0.</item>
        /// </list></param>
        /// <param name="indicatorId">Identify the indicator to demonstrate.</param>
        /// <returns>Command to be sent to AID</returns>
        /// <exception cref="PiccoloProtocolCommandException">Thrown if command is not supported</exception>
        public IPiccoloCommand<INullResponse> CreateCommand(byte flags, IndicatorIds indicatorId)
        {
            if(!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(flags, nameof(flags), 0x00, 0xFF);

            _logger?.Debug($"Creating UiExecIndicatorV1(flags: {flags}, indicatorId: IndicatorIds.{indicatorId})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(flags, indicatorId), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(byte flags, IndicatorIds indicatorId)
        {
            var result = new List<byte>();
            result.Add(0x12);
            result.Add(0x07);
            byte length = 0x03;
            result.Add(length);
            result.AddRange(flags.ToBigEndianBytes());
            result.AddRange(((int)indicatorId).ToBigEndianBytes(2));
            return result;
        }

        public static (byte, byte, IndicatorIds) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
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
            byte flags = bytes.Count < 4 ? (byte)0 : bytes.Array[bytes.Offset + 3];
            var indicatorId = (IndicatorIds)(bytes.Count < 6 ? (byte)0 : bytes.GetUInt16(4));
            remainingBytes = bytes.Count > length + 0x03 ? bytes.Skip(length + 0x03) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, flags, indicatorId);
        }
    }
}
