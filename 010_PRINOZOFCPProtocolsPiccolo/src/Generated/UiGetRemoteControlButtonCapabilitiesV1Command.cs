/*
 * Queries the device for its remote control button capabilities and returns them as a set of
 * integers. The constructor sets IsSupported from capability bit 10 in the given set.
 * CreateCommand throws PiccoloProtocolCommandException when that bit is missing; otherwise it
 * builds an ExtendedPacketizationPiccoloCommandReturningSetOfInts around the three-byte request
 * from ToBytes. GetRemoteControlButtonCapabilitiesAsync creates that command and gives it to the
 * processor. FromBytes checks an encoded request against the same layout and returns the bytes
 * that follow it.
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
    /// [c0] UI - Control
    /// --------------------------
    /// [f1] Enumerate UI Object
    /// --------------------------
    /// Get Query Enum Capabilitie
    /// */
    ///typedef struct {
    ///    uint8   cmdId;  // #CmdId_UiControl
    ///    uint16  enumItemId;     // PICCOLO_Cmd_Ui_Control_Enum_Item_Id
    ///} T_UI_Control_Enum_Item_Capabilities_Cmd;
    ///
    ///typedef struct {
    ///    uint8   cmdId;  // #CmdId_UiControl
    ///    struct {
    ///        uint8 Length;
    ///        uint8 Pmsk_Button;
    ///    }capabilities;
    ///}  T_UI_Control_Enum_Item_Capabilities_Rsp;
    /// </summary>
    internal class UiGetRemoteControlButtonCapabilitiesV1Command : IUiGetRemoteControlButtonCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Checked against the constructor's capability set; its presence alone decides
        /// IsSupported.
        /// </summary>
        public const int CapabilityBitIndex = 10;

        public static byte ServiceId { get; } = 0x02; // DORMEREX_DEVICE_MSGS_UI
        public static byte CmdId { get; } = 0x0a; // CmdId_UiControl
        public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.RemoteControlButton; // PICCOLO_Cmd_Ui_Control_Enum_Item_Id

        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public UiGetRemoteControlButtonCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }


        /// <summary>
        /// [c0] UI - Control
        /// --------------------------
        /// [f1] Enumerate UI Object
        /// --------------------------
        /// Get Query Enum Capabilitie
        /// */
        ///typedef struct {
        ///    uint8   cmdId;  // #CmdId_UiControl
        ///    uint16  enumItemId;     // PICCOLO_Cmd_Ui_Control_Enum_Item_Id
        ///} T_UI_Control_Enum_Item_Capabilities_Cmd;
        ///
        ///typedef struct {
        ///    uint8   cmdId;  // #CmdId_UiControl
        ///    struct {
        ///        uint8 Length;
        ///        uint8 Pmsk_Button;
        ///    }capabilities;
        ///}  T_UI_Control_Enum_Item_Capabilities_Rsp;
        /// </summary>
        public Task<ISet<int>> GetRemoteControlButtonCapabilitiesAsync()
        {
            var cmd = CreateCommand();
            _logger?.Debug($"Executing UiGetRemoteControlButtonCapabilitiesV1()");
            // The task's result is whatever the processor produces for this command; this class
            // does no response decoding of its own.
            return _commandProcessor.ExecuteCommandAsync(cmd);
        }


        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException($"Command not supported");
            _logger?.Debug($"Creating UiGetRemoteControlButtonCapabilitiesV1()");
            // No decoder delegate is given here, unlike the state queries, so producing the
            // ISet<int> result is left to this command type.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }


        public static IReadOnlyList<byte> ToBytes()
        {
            var outputStream = new List<byte>
            {
                (CmdId),
            };
            // Enum item id 30 follows CmdId as a two-byte field, so the request is three bytes
            // long.
            outputStream.AddRange((30).ToBigEndianBytes(2)); // enum item id

            return outputStream;
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            // The enum item id is read from segment index 1, just after CmdId, matching the
            // ToBytes layout.
            if (bytes.GetUInt16(1) != (30))
                throw new PiccoloProtocolCommandException("Unexpected enumItemId value");

            // Three bytes belong to the request; anything past them is returned, otherwise the
            // shared empty array.
            remainingBytes = bytes.Count > 3
                ? bytes.Skip(3)
                : PiccoloProtocolExtensions.EmptyByteArray;
        }

    }
}
