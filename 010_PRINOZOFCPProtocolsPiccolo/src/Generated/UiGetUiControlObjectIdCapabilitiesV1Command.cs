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
    /// CmdId : 10
    /// EnumItemId : UiControlObjectId
    /// Description :  The sent bit indicates the request pending state of the client only. This command should not be used to make control widgets with check box or switch UI elements.
    ///             This command should be used to make menu tile UI elements. These UI elements drive the querying of their respective AHA structures. The UI can make this command 
    ///             request to highlight or disable its respective menu tile or widget. The XPR SysFW is NOT capable of updating the UI. The UI can issue this command to occur during 
    ///             any of the typical lock instances. For a strict functional implementation, this should only be issued when the UI is in programmer mode or when a momentary programmer
    ///             mode lock can be gained.
    /// SupportedInAllStates : False
    ///
    /// </remarks>
    internal class UiGetUiControlObjectIdCapabilitiesV1Command : IUiGetUiControlObjectIdCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// The command counts as supported only when this index appears in the capability set given
        /// to the constructor.
        /// </summary>
        public const int CapabilityBitIndex = 10;

        /// <summary>
        /// Never assigned, so it is always false, and commands are created without requiring a
        /// programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        
        public static Byte ServiceId { get; } = 2;
        public static Byte CmdId { get; } = 10;
        public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.UiControlObjectId;
        public bool IsSupported { get; }

        public UiGetUiControlObjectIdCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
			_commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<ISet<int>> GetUiControlObjectIdCapabilitiesAsync()
        {
            var command = CreateCommand();
            _logger?.Debug("Executing UiGetUiControlObjectIdCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Throws instead of sending when the device did not report the capability, so callers
        /// should check IsSupported first.
        /// </summary>
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug("Creating UiGetUiControlObjectIdCapabilitiesV1()");
            // The response is decoded as a set of integers by the command type used here, not by a
            // generated response class.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType) ServiceId, ToBytes(),
                _isProgrammingLockRequired);
        }
        /// <summary>
        /// The request is the command id followed by the enumeration id as a 2-byte big-endian
        /// value, 3 bytes in total.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte>{CmdId};
            bytes.AddRange(((int)EnumItemId).ToBigEndianBytes(2));
            return bytes;
        }

        /// <summary>
        /// Validates an encoded request and skips its 3 bytes. It reads the first three bytes
        /// without checking the count, so shorter input fails in the indexing.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.GetUInt16(1) != (int)EnumItemId)
            {
                throw new PiccoloProtocolCommandException("Unexpected enumItemId value");
            }

            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
