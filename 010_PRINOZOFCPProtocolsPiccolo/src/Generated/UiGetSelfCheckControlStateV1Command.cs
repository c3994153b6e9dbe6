/*
 * Reads one flag byte describing the self check control state and returns it undecoded, so the
 * caller must test the bits itself. IsSupported comes from capability bit 9 in the set passed to
 * the constructor. CreateCommand builds the four-byte request from ToBytes and attaches
 * ResponseDecoder, throwing PiccoloProtocolCommandException when the capability is missing. The
 * processor runs the command, and DecodeResponseFromAid checks the length prefix against the data,
 * picks out the byte after it and returns any trailing bytes through remainingBytes. FromBytes
 * checks a request in the same four-byte layout.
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
    /// [f9] Get Self Check Control State
    /// */
    ///typedef struct {
    ///    uint8   length;     // PICCOLO_Cmd_Self_Check_Control_Request_Des_Length
    ///    struct {
    ///        uint8   TriggerSelfCheck      :1;
    ///        uint8   _spare              :7;
    ///    } flags;                // Flags byte
    ///} T_UI_Control_Self_Check_Control_Cmd;
    /// */
    ///typedef struct {
    ///    uint8    cmdId;   // #CmdId_UiControlRequest
    ///    uint8    subCmdId;   // PICCOLO_Cmd_Ui_Control_Self_Check_Control_State_Request_Subcommand_Id
    ///    uint16   objId;  // PICCOLO_CmdObjId_Ui_Control_Self_Check_Control
    ///} T_UI_Control_Self_Check_Control_State_Request_Cmd;
    ///
    /// Flags details
    /// 0 - saved
    /// 1 - running
    ///
    ///typedef struct {
    ///    uint8 length;   // 1
    ///    struct {        // Response Flags details
    ///        uint8 SavedValue           : 1;
    ///        uint8 Running              : 1;
    ///        uint8 _spare               : 6;
    ///    } flags;
    ///} T_UI_Control_Self_Check_Control_State_Request_Rsp;
    /// </summary>
    internal class UiGetSelfCheckControlStateV1Command : IUiGetSelfCheckControlStateV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Its presence in the constructor's capability set is the only thing that decides
        /// IsSupported.
        /// </summary>
        public const int CapabilityBitIndex = 9;

        public static byte ServiceId { get; } = 0x02; // DORMEREX_DEVICE_MSGS_UI
        public static byte CmdId { get; } = 0x12; // IL_UI_CONTROL_REQUEST
        public static byte SubcmdId { get; } = 0x09; // IL_UI_CONTROL_SELF_CHECK_STATE_REQUEST
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.SelfCheckControl; // PICCOLO_CMD_SUPPORT_UI_CONTROL_SELF_CHECK_CONTROL_STATE_FLAG_BIT

        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// The capability set is read once here; only the boolean result is kept.
        /// </summary>
        public UiGetSelfCheckControlStateV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }


        /// <summary>
        /// [c0] UI - Control State
        /// --------------------------
        /// [f9] Get Self Check Control State
        /// */
        ///typedef struct {
        ///    uint8   length;     // PICCOLO_Cmd_Self_Check_Control_Request_Des_Length
        ///    struct {
        ///        uint8   TriggerSelfCheck      :1;
        ///        uint8   _spare              :7;
        ///    } flags;                // Flags byte
        ///} T_UI_Control_Self_Check_Control_Cmd;
        /// */
        ///typedef struct {
        ///    uint8    cmdId;   // #CmdId_UiControlRequest
        ///    uint8    subCmdId;   // PICCOLO_Cmd_Ui_Control_Self_Check_Control_State_Request_Subcommand_Id
        ///    uint16   objId;  // PICCOLO_CmdObjId_Ui_Control_Self_Check_Control
        ///} T_UI_Control_Self_Check_Control_State_Request_Cmd;
        ///
        /// Flags details
        /// 0 - saved
        /// 1 - running
        ///
        ///typedef struct {
        ///    uint8 length;   // 1
        ///    struct {        // Response Flags details
        ///        uint8 SavedValue           : 1;
        ///        uint8 Running              : 1;
        ///        uint8 _spare               : 6;
        ///    } flags;
        ///} T_UI_Control_Self_Check_Control_State_Request_Rsp;
        /// </summary>
        public Task<byte> GetSelfCheckControlStateAsync()
        {
            // CreateCommand runs first, so an unsupported command throws before the processor is
            // involved.
            var cmd = CreateCommand();
            _logger?.Debug($"Executing UiGetSelfCheckControlStateV1()");
            return _commandProcessor.ExecuteCommandAsync(cmd);
        }


        /// <summary>
        /// Bound to this instance so that the decoder logs through this command's logger when the
        /// processor calls it.
        /// </summary>
        private byte ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {

            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Static so that a reply can also be decoded without an instance; with no logger passed,
        /// nothing is logged.
        /// </summary>
        public static byte DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            if (responseFromAid.Count < 1)
                throw new ArgumentOutOfRangeException("responseFromAid", "The aid returned insufficient data in response to UiGetSelfCheckControlStateV1");
            if (responseFromAid.Count < 1)
                throw new ArgumentOutOfRangeException("responseFromAid", "Data contains less than the minimum number of bytes for UiGetSelfCheckControlStateV1");
            // The first byte declares how many payload bytes follow it.
            byte _length = responseFromAid.Array[responseFromAid.Offset];
            // Enough data means the length byte plus the declared count: a length of 1 needs at
            // least 2 bytes, so [0x01] alone throws.
            if (responseFromAid.Count < _length + 1)
                throw new ArgumentOutOfRangeException("responseFromAid", "The aid returned insufficient data for UiGetSelfCheckControlStateV1");
            // Byte 1 is returned whenever the segment holds two or more bytes; only a one-byte
            // reply, which can only pass the check above with length 0, gives 0.
            var response = responseFromAid.Count < 2
                ? default(byte)
                : responseFromAid.Array[responseFromAid.Offset + 1];
            logger?.Debug($"Decoded UiGetSelfCheckControlStateV1Response(flags: {(byte)response})");
            // The length byte plus its declared payload is consumed: [0x01, 0x02, 0x10, 0x20]
            // returns 0x02 and leaves [0x10, 0x20].
            remainingBytes = responseFromAid.Count > (Math.Max(1, _length + 1))
                ? responseFromAid.Skip(Math.Max(1, _length + 1))
                : PiccoloProtocolExtensions.EmptyByteArray;
            return response;
        }

        /// <summary>
        /// The request bytes and the decoder are fixed here; the returned command is not sent until
        /// the processor executes it.
        /// </summary>
        public IPiccoloCommand<byte> CreateCommand()
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException($"Command not supported");
            _logger?.Debug($"Creating UiGetSelfCheckControlStateV1()");
            return new ExtendedPacketizationPiccoloCommand<byte>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }


        public static IReadOnlyList<byte> ToBytes()
        {
            var outputStream = new List<byte>
            {
                (CmdId),
                (SubcmdId),
            };
            // Object id 8 is written as two bytes after the two id bytes, for four request bytes
            // in total.
            outputStream.AddRange((8).ToBigEndianBytes(2)); // object id

            return outputStream;
        }

        /// <summary>
        /// Checks CmdId, SubcmdId and an object id of 8 at index 2, in that order, and throws
        /// PiccoloProtocolCommandException on the first value that differs.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            if (bytes.GetUInt16(2) != (8))
                throw new PiccoloProtocolCommandException("Unexpected objectId value");

            // Bytes beyond the four-byte request are returned; an exact four-byte request leaves
            // the shared empty array.
            remainingBytes = bytes.Count > 4
                ? bytes.Skip(4)
                : PiccoloProtocolExtensions.EmptyByteArray;
        }

    }
}
