/*
 * Requests the UI status and turns its one flag byte into five boolean properties. The command
 * class sets IsSupported from capability bit 2. It sends a two-byte request made only of CmdId and
 * SubcmdId, and its decoder builds a UiGetStatusV1Response from the reply. The response's
 * FromBytes checks the length prefix, reads bits 0x01 to 0x10 of the byte after it, and splits off
 * any trailing bytes; the constructor keeps the consumed bytes for GetBytes and ToString. The
 * response's ToBytes builds the same layout from five flags, so a round trip through FromBytes
 * restores them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;



namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// [c0] UI - Status
    /// --------------------------
    /// [f2] Request UI Status
    /// 
    /// */
    ///typedef struct {
    ///    uint8    cmdId;   // #CmdId_UiStatus
    ///    uint8    subCmdId;   // PICCOLO_Cmd_Ui_Status_Request_Id
    ///} T_UI_Status_Request_Cmd;
    ///
    ///typedef struct {
    ///    uint8       cmdId;      // #CmdId_UiStatus
    ///    uint8       length;     // 1
    ///    struct {
    ///        uint8   Ready           : 1;
    ///        uint8   FeatureInProgress    : 1;
    ///        uint8   IndicatorInProgress  : 1;
    ///        uint8   GmrSensorActive :1;     // DEPRECATED
    ///        uint8   LocalUiReady :1;
    ///        uint8   _spare          : 5;
    ///    }statusFlags;
    ///} T_UI_Status_Request_Rsp;
    /// </summary>
    internal class UiGetStatusV1Command : IUiGetStatusV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Present in the constructor's capability set means supported; nothing else is consulted.
        /// </summary>
        public const int CapabilityBitIndex = 2;

        public static byte ServiceId { get; } = 0x02; // DORMEREX_DEVICE_MSGS_UI
        public static byte CmdId { get; } = 0x12; // PICCOLO_CMD_REQUEST
        public static byte SubcmdId { get; } = 0x02; // PICCOLO_CMD_UI_STATUS_REQUEST

        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public UiGetStatusV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }


        /// <summary>
        /// [c0] UI - Status
        /// --------------------------
        /// [f2] Request UI Status
        /// 
        /// */
        ///typedef struct {
        ///    uint8    cmdId;   // #CmdId_UiStatus
        ///    uint8    subCmdId;   // PICCOLO_Cmd_Ui_Status_Request_Id
        ///} T_UI_Status_Request_Cmd;
        ///
        ///typedef struct {
        ///    uint8       cmdId;      // #CmdId_UiStatus
        ///    uint8       length;     // 1
        ///    struct {
        ///        uint8   Ready           : 1;
        ///        uint8   FeatureInProgress    : 1;
        ///        uint8   IndicatorInProgress  : 1;
        ///        uint8   GmrSensorActive :1;     // DEPRECATED
        ///        uint8   LocalUiReady :1;
        ///        uint8   _spare          : 5;
        ///    }statusFlags;
        ///} T_UI_Status_Request_Rsp;
        /// </summary>
        public Task<IUiGetStatusV1Response> GetStatusAsync()
        {
            // Throws PiccoloProtocolCommandException here if the capability is missing, before the
            // processor is called.
            var cmd = CreateCommand();
            _logger?.Debug($"Executing UiGetStatusV1()");
            return _commandProcessor.ExecuteCommandAsync(cmd);
        }


        /// <summary>
        /// Handed to the command in CreateCommand so that the processor decodes replies with this
        /// instance's logger.
        /// </summary>
        private IUiGetStatusV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {

            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Static so that captured replies can be decoded without a command instance; the logger is
        /// optional.
        /// </summary>
        public static IUiGetStatusV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {

            // Validation and bit extraction happen in the response constructor; it throws
            // ArgumentOutOfRangeException on short data.
            var response = new UiGetStatusV1Response(responseFromAid, out remainingBytes);

            logger?.Debug($"Decoded {response}");

            return response;
        }


        public IPiccoloCommand<IUiGetStatusV1Response> CreateCommand()
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException($"Command not supported");
            _logger?.Debug($"Creating UiGetStatusV1()");
            // The decoder passed here is called on the reply; the command is only built, not sent.
            return new ExtendedPacketizationPiccoloCommand<IUiGetStatusV1Response>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }


        public static IReadOnlyList<byte> ToBytes()
        {
            // The request is just these two id bytes; no object id or payload follows.
            var outputStream = new List<byte>
            {
                (CmdId),
                (SubcmdId),
            };

            return outputStream;
        }

        /// <summary>
        /// Checks the two id bytes in order and throws PiccoloProtocolCommandException on the first
        /// mismatch.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");

            // Anything after the two request bytes is returned, otherwise the shared empty array.
            remainingBytes = bytes.Count > 2
                ? bytes.Skip(2)
                : PiccoloProtocolExtensions.EmptyByteArray;
        }

    }


    /// <summary>
    ///typedef struct {
    ///    uint8       cmdId;      // #CmdId_UiStatus
    ///    uint8       length;     // 1
    ///    struct {
    ///        uint8   Ready           : 1;
    ///        uint8   FeatureInProgress    : 1;
    ///        uint8   IndicatorInProgress  : 1;
    ///        uint8   GmrSensorActive :1;     // DEPRECATED
    ///        uint8   LocalUiReady :1;
    ///        uint8   _spare          : 5;
    ///    }statusFlags;
    ///} T_UI_Status_Request_Rsp;
    /// </summary>
    internal class UiGetStatusV1Response : IUiGetStatusV1Response
    {
        /// <summary>
        /// Holds only the bytes this response consumed, so GetBytes and ToString exclude trailing
        /// data.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public UiGetStatusV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // FromBytes throws on short data, so a response object exists only for input that
            // passed its checks.
            var (_length, _ready, _featureInProgress, _indicatorInProgress, _gmrSensorActive, _localUiReady) = FromBytes(rawBytes, out remainingBytes);
            // With trailing data, the consumed count is the remainder's Offset minus the input's
            // Offset; with input at offset 10 and the remainder at offset 12, two bytes are kept.
            // Without trailing data the whole input is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            // Public fields/properties
            Ready = _ready;
            FeatureInProgress = _featureInProgress;
            IndicatorInProgress = _indicatorInProgress;
            GmrSensorActive = _gmrSensorActive;
            LocalUiReady = _localUiReady;

        }

        // public fields:

        public byte Length { get; }
        public bool Ready { get; }
        public bool FeatureInProgress { get; }
        public bool IndicatorInProgress { get; }
        public bool GmrSensorActive { get; }
        public bool LocalUiReady { get; }

        /// <summary>
        /// Builds a length byte of 1 and one flag byte; ready and localUiReady alone give [0x01,
        /// 0x11].
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool ready, bool featureInProgress, bool indicatorInProgress, bool gmrSensorActive, bool localUiReady)
        {
            var outputStream = new List<byte>();
            byte _length = 1;
            outputStream.Add(_length);
            // Each flag sets one bit, in the same positions FromBytes tests: 0x01, 0x02, 0x04,
            // 0x08 and 0x10.
            byte _stateFlags = 0;
            if (ready) { _stateFlags |= 0x01; }
            if (featureInProgress) { _stateFlags |= 0x02; }
            if (indicatorInProgress) { _stateFlags |= 0x04; }
            if (gmrSensorActive) { _stateFlags |= 0x08; }
            if (localUiReady) { _stateFlags |= 0x10; }
            outputStream.Add(_stateFlags);
            if (outputStream.Count < 1)
            {
                outputStream.AddRange(new byte[1 - outputStream.Count]);
            }
            return outputStream;
        }

        /// <summary>
        /// Returns the length byte and the five flags; every flag is false when no second byte
        /// exists.
        /// </summary>
        public static (byte _length, bool _ready, bool _featureInProgress, bool _indicatorInProgress, bool _gmrSensorActive, bool _localUiReady) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // An empty segment is rejected before index 0 is read as the length byte.
            if (bytes.Count < 1)
                throw new ArgumentOutOfRangeException("bytes", "Data contains less than the minimum number of bytes for UiGetStatusV1");
            // The length byte counts the flag bytes that follow it.
            byte _length = bytes.Array[bytes.Offset];
            // The segment must hold the length byte plus the declared count, so [0x02, 0x01]
            // throws because 3 bytes are needed.
            if (bytes.Count < _length + 1)
                throw new ArgumentOutOfRangeException("bytes", "The aid returned insufficient data for UiGetStatusV1");
            // Each flag tests one bit of byte 1: a flag byte of 0x05 gives Ready and
            // IndicatorInProgress true and the other three false.
            bool _ready = bytes.Count < 2
                ? false
                : ((bytes.Array[bytes.Offset + 1] & (0x01)) != 0);
            bool _featureInProgress = bytes.Count < 2
                ? false
                : ((bytes.Array[bytes.Offset + 1] & (0x02)) != 0);
            bool _indicatorInProgress = bytes.Count < 2
                ? false
                : ((bytes.Array[bytes.Offset + 1] & (0x04)) != 0);
            bool _gmrSensorActive = bytes.Count < 2
                ? false
                : ((bytes.Array[bytes.Offset + 1] & (0x08)) != 0);
            bool _localUiReady = bytes.Count < 2
                ? false
                : ((bytes.Array[bytes.Offset + 1] & (0x10)) != 0);
            // The length byte and its declared payload are consumed: [0x01, 0x11, 0x7F] leaves
            // [0x7F], and [0x01, 0x11] leaves the shared empty array.
            remainingBytes = bytes.Count > (Math.Max(1, _length + 1))
                ? bytes.Skip(Math.Max(1, _length + 1))
                : PiccoloProtocolExtensions.EmptyByteArray;
            return  (_length, _ready, _featureInProgress, _indicatorInProgress, _gmrSensorActive, _localUiReady);
        }

        /// <summary>
        /// Used by the decoder's debug log line, so it shows each property and the kept bytes in
        /// hex.
        /// </summary>
        public override string ToString()
        {
            var text = new StringBuilder("UiGetStatusV1Response(");
            text.Append($"Length: {Length}");
            text.Append($", Ready: {Ready}");
            text.Append($", FeatureInProgress: {FeatureInProgress}");
            text.Append($", IndicatorInProgress: {IndicatorInProgress}");
            text.Append($", GmrSensorActive: {GmrSensorActive}");
            text.Append($", LocalUiReady: {LocalUiReady}");
            // Shows only the consumed bytes kept in _rawBytes and their count, not any trailing
            // data.
            text.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString()}");
            text.Append(")");
            return text.ToString();
        }

        /// <summary>
        /// Returns the kept bytes as they were received, without rebuilding them from the flag
        /// properties.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

    }
}
