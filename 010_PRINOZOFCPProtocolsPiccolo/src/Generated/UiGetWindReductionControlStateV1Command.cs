/*
 * Builds the request that asks for the Wind Reduction control state, sends it, and decodes the
 * reply. The constructor records whether capability bit 9 is in the supplied set. CreateCommand
 * throws when it is not; otherwise it wraps the 4-byte request from ToBytes together with
 * ResponseDecoder, which passes the reply bytes to the response type's constructor. FromBytes goes
 * the other way: it checks each header field of an encoded request, then returns whatever follows
 * it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// 
    /// Note that this is a protocol-generated file. If any modifications are made to this file
    /// they should be made to the source files from which this file was generated. Failure to do so
    /// can result in unexpected behavior. 
    ///
    /// </summary>
    /// <remarks>
    /// 
    /// ServiceId : 2
    /// CmdId : 18
    /// SubcmdId : 9
    /// ObjectId : WindReductionControl
    /// Description :  This command provides the UI with the most recent state of the Wind Reduction.
    /// "Wind Reduction" is the master switch for the automatic wind noise reduction processing of the audio path.
    /// SupportedInAllStates : False
    ///
    /// </remarks>
    internal class UiGetWindReductionControlStateV1Command : IUiGetWindReductionControlStateV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Bit looked up in the constructor's capability set; its presence alone decides
        /// IsSupported.
        /// </summary>
        public const int CapabilityBitIndex = 9;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        
        public static Byte ServiceId { get; } = 2;
        public static Byte CmdId { get; } = 18;
        public static Byte SubcmdId { get; } = 9;
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.WindReductionControl;
        public bool IsSupported { get; }

        public UiGetWindReductionControlStateV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
			_commandProcessor = commandProcessor;
            _logger = logger;
            // Evaluated once here, so later changes to the capabilities set do not change
            // IsSupported.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<IUiGetWindReductionControlStateV1Response> GetWindReductionControlStateAsync()
        {
            // CreateCommand runs before the log call and the send, so an unsupported command
            // throws before anything reaches the processor.
            var command = CreateCommand();
            _logger?.Debug("Executing UiGetWindReductionControlStateV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Instance wrapper that binds this command's logger, so it matches the decoder delegate
        /// that the command object calls.
        /// </summary>
        private IUiGetWindReductionControlStateV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
		{
		    return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
		}
		
        public static IUiGetWindReductionControlStateV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
		{
            // The response constructor parses the length-prefixed body and reports any bytes past
            // it through remainingBytes.
            var response = new UiGetWindReductionControlStateV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
		}

        public IPiccoloCommand<IUiGetWindReductionControlStateV1Response> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug("Creating UiGetWindReductionControlStateV1()");
            return new ExtendedPacketizationPiccoloCommand<IUiGetWindReductionControlStateV1Response>((PiccoloServiceType) ServiceId, ToBytes(),
                _isProgrammingLockRequired, ResponseDecoder);
        }
        public static IReadOnlyList<byte> ToBytes()
        {
            // Request layout: CmdId 18, SubcmdId 9, then ObjectId written as two big-endian bytes,
            // 4 bytes in all.
            var bytes = new List<byte>{CmdId, SubcmdId};
            bytes.AddRange(((int)ObjectId).ToBigEndianBytes(2));
            return bytes;
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Reads the object id that ToBytes wrote at offsets 2 and 3.
            if (bytes.GetUInt16(2) != (int)ObjectId)
            {
                throw new PiccoloProtocolCommandException("Unexpected objectId value");
            }

            // Bytes beyond the 4-byte request are handed back to the caller. An input of exactly 4
            // bytes yields the shared empty segment.
            remainingBytes = bytes.Count > 4 ? bytes.Skip(4) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
