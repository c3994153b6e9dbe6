/*
 * Asks the device for one flag byte of UI control state and returns it as a raw byte. The
 * constructor records whether capability bit 9 is in the given set. CreateCommand throws
 * PiccoloProtocolCommandException when that bit is missing; otherwise it wraps the four-byte
 * request from ToBytes and the ResponseDecoder delegate in an ExtendedPacketizationPiccoloCommand.
 * GetPvaControlStateAsync passes that command to the processor, and the reply is decoded by
 * DecodeResponseFromAid, which checks the length prefix, takes the byte after it and hands back
 * whatever follows. FromBytes checks an already encoded request against the ToBytes layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;



namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// [c0] UI - Control State
    /// --------------------------
    /// [f1] Get PVA Control State
    /// */
    ///typedef struct {
    ///    uint8 length;           // Number of bytes in the following fields
    ///    struct {
    ///        uint8 partialViewActive : 1;
    ///        uint8 forceHFPmode      : 1;
    ///        uint8 _spare            : 6;
    ///    } flags;
    ///} T_UI_Control_Pva_Control_Cmd;
    ///
    /// Flags details
    /// 0 - Disabled
    /// 1 - Enabled
    ///
    ///typedef struct {
    ///    uint8 length;   // 1
    ///    struct {        // Response Flags details
    ///        uint8 partialViewState : 1;
    ///        uint8 forceHFPmode     : 1;
    ///        uint8 _spare           : 6;
    ///    } flags;
    ///} T_UI_Control_Pva_Control_Rsp;
    /// </summary>
    internal class UiGetPvaControlStateV1Command : IUiGetPvaControlStateV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Looked up in the capability set given to the constructor; its presence alone decides
        /// IsSupported.
        /// </summary>
        public const int CapabilityBitIndex = 9;

        public static byte ServiceId { get; } = 0x02; // DORMEREX_DEVICE_MSGS_UI
        public static byte CmdId { get; } = 0x12; // IL_UI_CONTROL_REQUEST
        public static byte SubcmdId { get; } = 0x09; // IL_UI_CONTROL_PVA_CONTROL_STATE_REQUEST
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.PvaControl; // PICCOLO_CMD_SUPPORT_UI_CONTROL_PVA_CONTROL_STATE_FLAG_BIT

        /// <summary>
        /// Only the result of Contains is stored, so later changes to the capabilities set do not
        /// change this value.
        /// </summary>
        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public UiGetPvaControlStateV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }


        /// <summary>
        /// [c0] UI - Control State
        /// --------------------------
        /// [f1] Get PVA Control State
        /// */
        ///typedef struct {
        ///    uint8 length;           // Number of bytes in the following fields
        ///    struct {
        ///        uint8 partialViewActive : 1;
        ///        uint8 forceHFPmode      : 1;
        ///        uint8 _spare            : 6;
        ///    } flags;
        ///} T_UI_Control_Pva_Control_Cmd;
        ///
        /// Flags details
        /// 0 - Disabled
        /// 1 - Enabled
        ///
        ///typedef struct {
        ///    uint8 length;   // 1
        ///    struct {        // Response Flags details
        ///        uint8 partialViewState : 1;
        ///        uint8 forceHFPmode     : 1;
        ///        uint8 _spare           : 6;
        ///    } flags;
        ///} T_UI_Control_Pva_Control_Rsp;
        /// </summary>
        public Task<byte> GetPvaControlStateAsync()
        {
            var cmd = CreateCommand();
            _logger?.Debug($"Executing UiGetPvaControlStateV1()");
            return _commandProcessor.ExecuteCommandAsync(cmd);
        }


        /// <summary>
        /// Instance wrapper that lets the command call the static decoder with this object's
        /// logger; it is the delegate handed over in CreateCommand.
        /// </summary>
        private byte ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {

            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static byte DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // An empty segment is rejected here, before index 0 is read as the length byte.
            if (responseFromAid.Count < 1)
                throw new ArgumentOutOfRangeException("responseFromAid", "The aid returned insufficient data in response to UiGetPvaControlStateV1");
            if (responseFromAid.Count < 1)
                throw new ArgumentOutOfRangeException("responseFromAid", "Data contains less than the minimum number of bytes for UiGetPvaControlStateV1");
            byte _length = responseFromAid.Array[responseFromAid.Offset];
            // The segment must hold the length byte plus the number of bytes it declares; for
            // [0x05, 0x01] that is 6 bytes, so this throws.
            if (responseFromAid.Count < _length + 1)
                throw new ArgumentOutOfRangeException("responseFromAid", "The aid returned insufficient data for UiGetPvaControlStateV1");
            // The flag byte is taken whenever a second byte exists, so [0x01, 0x03] yields 0x03,
            // while a one-byte reply [0x00] yields 0.
            var response = responseFromAid.Count < 2
                ? default(byte)
                : responseFromAid.Array[responseFromAid.Offset + 1];
            logger?.Debug($"Decoded UiGetPvaControlStateV1Response(flags: {(byte)response})");
            // The remainder starts after the length byte and its declared payload: [0x01, 0x03,
            // 0xAA] leaves [0xAA], and [0x01, 0x03] leaves the shared empty array.
            remainingBytes = responseFromAid.Count > (Math.Max(1, _length + 1))
                ? responseFromAid.Skip(Math.Max(1, _length + 1))
                : PiccoloProtocolExtensions.EmptyByteArray;
            return response;
        }

        /// <summary>
        /// Throws before any bytes are built when the capability is absent, so callers that want to
        /// avoid the exception should check IsSupported first.
        /// </summary>
        public IPiccoloCommand<byte> CreateCommand()
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException($"Command not supported");
            _logger?.Debug($"Creating UiGetPvaControlStateV1()");
            return new ExtendedPacketizationPiccoloCommand<byte>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }


        public static IReadOnlyList<byte> ToBytes()
        {
            var outputStream = new List<byte>
            {
                (CmdId),
                (SubcmdId),
            };
            // Object id 9 follows CmdId and SubcmdId as a two-byte field, giving the four-byte
            // request that FromBytes expects.
            outputStream.AddRange((9).ToBigEndianBytes(2)); // object id

            return outputStream;
        }

        /// <summary>
        /// Validates an encoded request field by field and throws PiccoloProtocolCommandException
        /// at the first mismatch: CmdId, then SubcmdId, then an object id of 9 read from index 2.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            if (bytes.GetUInt16(2) != (9))
                throw new PiccoloProtocolCommandException("Unexpected objectId value");

            // The first four bytes are the request; anything after them is handed back, otherwise
            // the shared empty array.
            remainingBytes = bytes.Count > 4
                ? bytes.Skip(4)
                : PiccoloProtocolExtensions.EmptyByteArray;
        }

    }
}
