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
    /// [c0] UI - Control State
    /// */
    ///typedef struct {
    ///    uint8 length;           // Number of bytes in the following fields
    ///    struct {
    ///        uint8 PowerOff      : 1;
    ///        uint8 AirplaneMode  : 1;
    ///        uint8 _reserved     : 6;
    ///    } state;
    ///} T_UI_Control_Power_Control_State_Request_Cmd;
    ///
    /// 0 - Inactive
    /// 1 - Active
    ///
    ///typedef struct {
    ///    uint8 length;           // 1
    ///    struct {
    ///        uint8 PoweredOff        : 1;
    ///        uint8 AirplaneMode      : 1;
    ///        uint8 _reserved         : 6;
    ///    } state;
    ///} T_UI_Control_Power_Control_State_Request_Rsp;
    /// 
    /// Message to get the current state of the power control.
    /// If not supported by AID guaranteed:
    /// PoweredOff == False and AirplaneMode == False
    /// </summary>
    internal class UiGetPowerControlStateV1Command : IUiGetPowerControlStateV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Presence of this index in the capability set passed to the constructor decides
        /// IsSupported; CreateCommand refuses to build the packet when it is absent.
        /// </summary>
        public const int CapabilityBitIndex = 9;

        public static byte ServiceId { get; } = 0x02; // DORMEREX_DEVICE_MSGS_UI
        public static byte CmdId { get; } = 0x12; // IL_UI_CONTROL_REQUEST
        public static byte SubcmdId { get; } = 0x09; // IL_UI_CONTROL_POWER_CONTROL_STATE_REQUEST
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.PowerControl; // PICCOLO_CMD_SUPPORT_UI_CONTROL_POWER_CONTROL_STATE_FLAG_BIT

        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// The capability set is read once here, so IsSupported reflects only the set given at
        /// construction and never changes afterwards.
        /// </summary>
        public UiGetPowerControlStateV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }


        /// <summary>
        /// [c0] UI - Control State
        /// */
        ///typedef struct {
        ///    uint8 length;           // Number of bytes in the following fields
        ///    struct {
        ///        uint8 PowerOff      : 1;
        ///        uint8 AirplaneMode  : 1;
        ///        uint8 _reserved     : 6;
        ///    } state;
        ///} T_UI_Control_Power_Control_State_Request_Cmd;
        ///
        /// 0 - Inactive
        /// 1 - Active
        ///
        ///typedef struct {
        ///    uint8 length;           // 1
        ///    struct {
        ///        uint8 PoweredOff        : 1;
        ///        uint8 AirplaneMode      : 1;
        ///        uint8 _reserved         : 6;
        ///    } state;
        ///} T_UI_Control_Power_Control_State_Request_Rsp;
        /// 
        /// Message to get the current state of the power control.
        /// If not supported by AID guaranteed:
        /// PoweredOff == False and AirplaneMode == False
        /// </summary>
        public Task<IUiGetPowerControlStateV1Response> GetPowerControlStateAsync()
        {
            // CreateCommand throws PiccoloProtocolCommandException before anything is sent if the
            // device lacks the capability bit.
            var cmd = CreateCommand();
            _logger?.Debug($"Executing UiGetPowerControlStateV1()");
            return _commandProcessor.ExecuteCommandAsync(cmd);
        }


        private IUiGetPowerControlStateV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {

            // Instance hook handed to the command object so decoding logs through this command's
            // logger.
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Static so a captured response can be decoded without a command instance; the logger is
        /// optional and skipped when null.
        /// </summary>
        public static IUiGetPowerControlStateV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {

            var response = new UiGetPowerControlStateV1Response(responseFromAid, out remainingBytes);

            logger?.Debug($"Decoded {response}");

            return response;
        }


        public IPiccoloCommand<IUiGetPowerControlStateV1Response> CreateCommand()
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException($"Command not supported");
            _logger?.Debug($"Creating UiGetPowerControlStateV1()");
            // _isProgrammingLockRequired is never assigned in this class, so it is always false
            // here.
            return new ExtendedPacketizationPiccoloCommand<IUiGetPowerControlStateV1Response>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }


        /// <summary>
        /// Request layout is cmdId, subcmdId, then a two-byte big-endian object id: 0x12 0x09 0x00
        /// 0x07.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            var outputStream = new List<byte>
            {
                (CmdId),
                (SubcmdId),
            };
            // The object id is written as the literal 7 rather than from ObjectId; FromBytes
            // checks the same literal.
            outputStream.AddRange((7).ToBigEndianBytes(2)); // object id

            return outputStream;
        }

        /// <summary>
        /// Parses an outgoing request back, for example one logged or echoed. Reading starts at
        /// index 0 with no length check, so fewer than four bytes is not caught here.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            if (bytes.GetUInt16(2) != (7))
                throw new PiccoloProtocolCommandException("Unexpected objectId value");

            // Four header bytes are consumed; anything after them becomes remainingBytes,
            // otherwise the shared empty array.
            remainingBytes = bytes.Count > 4
                ? bytes.Skip(4)
                : PiccoloProtocolExtensions.EmptyByteArray;
        }

    }


    /// <summary>
    ///typedef struct {
    ///    uint8 length;           // Number of bytes in the following fields
    ///    struct {
    ///        uint8 PowerOff      : 1;
    ///        uint8 AirplaneMode  : 1;
    ///        uint8 _reserved     : 6;
    ///    } state;
    ///} T_UI_Control_Power_Control_State_Request_Cmd;
    ///
    /// 0 - Inactive
    /// 1 - Active
    /// 
    ///typedef struct {
    ///    uint8 length;           // 1
    ///    struct {
    ///        uint8 PoweredOff        : 1;
    ///        uint8 AirplaneMode      : 1;
    ///        uint8 _reserved         : 6;
    ///    } state;
    ///} T_UI_Control_Power_Control_State_Request_Rsp;
    /// 
    /// Message to get the current state of the power control.
    /// If not supported by AID guaranteed:
    /// PoweredOff == False and AirplaneMode == False
    /// </summary>
    internal class UiGetPowerControlStateV1Response : IUiGetPowerControlStateV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        public UiGetPowerControlStateV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (_length, _poweredOff, _airplaneMode) = FromBytes(rawBytes, out remainingBytes);
            // _rawBytes keeps only the bytes this response consumed. For a segment of 5 bytes with
            // length 1, remaining starts two bytes in, so _rawBytes spans 2 bytes.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            // Public fields/properties
            PoweredOff = _poweredOff;
            // Length is never assigned, so it always reads 0 and ToString shows 0 whatever the
            // length byte was.
            AirplaneMode = _airplaneMode;

        }

        // public fields:

        public byte Length { get; }
        public bool PoweredOff { get; }
        public bool AirplaneMode { get; }

        /// <summary>
        /// Builds a response body for the given flags. For example poweredOff=true and
        /// airplaneMode=true give [0x01, 0x03].
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool poweredOff, bool airplaneMode)
        {
            var outputStream = new List<byte>();
            byte _length = 1;
            outputStream.Add(_length);
            byte _poweredOffAndAirplaneModeState = 0;
            if (poweredOff) { _poweredOffAndAirplaneModeState |= 0x01; }
            if (airplaneMode) { _poweredOffAndAirplaneModeState |= 0x02; }
            outputStream.Add(_poweredOffAndAirplaneModeState);
            // The list already holds two bytes at this point, so this padding branch does not run.
            if (outputStream.Count < 1)
            {
                outputStream.AddRange(new byte[1 - outputStream.Count]);
            }
            return outputStream;
        }

        /// <summary>
        /// Layout is a length byte followed by that many bytes. Only bit 0 (powered off) and bit 1
        /// (airplane mode) of the first body byte are read; the other bits are ignored.
        /// </summary>
        public static (byte _length, bool _poweredOff, bool _airplaneMode) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1)
                throw new ArgumentOutOfRangeException("bytes", "Data contains less than the minimum number of bytes for UiGetPowerControlStateV1");
            byte _length = bytes.Array[bytes.Offset];
            // The segment must cover the declared length plus the length byte, so length 3 needs
            // at least 4 bytes.
            if (bytes.Count < _length + 1)
                throw new ArgumentOutOfRangeException("bytes", "The aid returned insufficient data for UiGetPowerControlStateV1");
            // If the segment holds only the length byte, both flags read false, the same values an
            // unsupported device reports.
            bool _poweredOff = bytes.Count < 2
                ? false
                : ((bytes.Array[bytes.Offset + 1] & (0x01)) != 0);
            bool _airplaneMode = bytes.Count < 2
                ? false
                : ((bytes.Array[bytes.Offset + 1] & (0x02)) != 0);
            // Skips the length byte and its body. Math.Max keeps at least the length byte consumed
            // even when length is 0.
            remainingBytes = bytes.Count > (Math.Max(1, _length + 1))
                ? bytes.Skip(Math.Max(1, _length + 1))
                : PiccoloProtocolExtensions.EmptyByteArray;
            return  (_length, _poweredOff, _airplaneMode);
        }

        public override string ToString()
        {
            var text = new StringBuilder("UiGetPowerControlStateV1Response(");
            text.Append($"Length: {Length}");
            text.Append($", PoweredOff: {PoweredOff}");
            text.Append($", AirplaneMode: {AirplaneMode}");
            text.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString()}");
            text.Append(")");
            return text.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

    }
}
