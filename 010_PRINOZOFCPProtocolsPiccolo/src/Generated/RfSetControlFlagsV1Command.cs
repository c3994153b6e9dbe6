namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Used to set the RF Control flags
    /// </summary>
    internal class RfSetControlFlagsV1Command : IRfSetControlFlagsV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// HasCapability CapabilityBitIndex for the RfSetControlFlagsV1Command command
        /// </summary>
        public const int CapabilityBitIndex = 4;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Setting the control flags requires the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;
        /// <summary>
        /// Gets a value indicating whether the command is supported by the AID due to the supported capability
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Support is fixed at construction from capability bit 4.
        /// </summary>
        public RfSetControlFlagsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            // Determine if we are supported:
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Method SetControlFlagsAsync to execute the SetControlFlagsAsync command
        /// </summary>
        /// <param name="setBitsToOne">Should the included bits be set to 1 or 0? (if 1 bit is a compensation request, if 0 bit is a compensation request cancellation)</param>
        /// <param name="controlFlags">Which set of compensation to request, using a bit field, as defined by the DataTypes.RfSetControlFlagsV1ControlFlags</param>
        /// <returns>Task that the command will execute on</returns>
        public Task SetControlFlagsAsync(bool setBitsToOne, RfSetControlFlagsV1ControlFlags controlFlags)
        {
            // This throws PiccoloProtocolCommandException before logging if capability 4 is
            // missing.
            IPiccoloCommand<INullResponse> command = this.CreateCommand(setBitsToOne: setBitsToOne, controlFlags: controlFlags);

            this._logger?.Debug($"Executing RfSetControlFlagsV1(setBitsToOne: {setBitsToOne}, controlFlags: RfSetControlFlagsV1ControlFlags.{controlFlags})");
            
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Method CreateCommand to create the command object without executing it
        /// </summary>
        /// <param name="setBitsToOne">Should the included bits be set to 1 or 0? (if 1 bit is a compensation request, if 0 bit is a compensation request cancellation)</param>
        /// <param name="controlFlags">Which set of compensation to request, using a bit field, as defined by the DataTypes.RfSetControlFlagsV1ControlFlags</param>
        /// <returns>The command object for the command</returns>
        public IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, RfSetControlFlagsV1ControlFlags controlFlags)
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            this._logger?.Debug($"Creating RfSetControlFlagsV1(setBitsToOne: {setBitsToOne}, controlFlags: RfSetControlFlagsV1ControlFlags.{controlFlags})");
            
            // The service id is passed separately, because the payload leaves it out.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType) ServiceId, ToBytes(setBitsToOne, controlFlags), this._isProgrammingLockRequired);
        }

        /// <summary>
        /// Service Id for the command being: RfSetControlFlagsV1
        /// </summary>
        public static byte ServiceId { get; } = 2;
        /// <summary>
        /// Command Id for the command being: RfSetControlFlagsV1
        /// </summary>
        public static byte CmdId { get; } = 19;
        /// <summary>
        /// Sub Command Id for the command being: RfSetControlFlagsV1
        /// </summary>
        public static byte SubcmdId { get; } = 4;

        /// <summary>
        /// Returns the command bytes to be packetized on send for the RfSetControlFlagsV1 command
        /// </summary>
        /// <param name="setBitsToOne">Should the included bits be set to 1 or 0? (if 1 bit is a compensation request, if 0 bit is a compensation request cancellation)</param>
        /// <param name="controlFlags">Which set of compensation to request, using a bit field, as defined by the DataTypes.RfSetControlFlagsV1ControlFlags</param>
        /// <returns>A readonly list of the command bytes</returns>
        public static IReadOnlyList<byte> ToBytes(bool setBitsToOne, RfSetControlFlagsV1ControlFlags controlFlags)
        {
            // The length byte of 3 counts the flag byte plus the 2-byte control flags that follow.
            List<byte> result = new List<byte>
            {
                // Service Id is not included in the command itself
                
                // RfSetControlFlagsV1 constants
                
                // 19 RfSetControlFlagsV1 cmdIdValue
                19,
                // 4 RfSetControlFlagsV1 subCmdIdValue
                4,
                // 3 RfSetControlFlagsV1 data length
                0x03
            };
            
            // Only bit 0 is used. Clearing it with false asks for the given flags to be set to 0
            // rather than 1.
            byte setBitsToOneByte = 0x00;
            if (setBitsToOne)
            {
                setBitsToOneByte |= (byte)(1 << 0);
            }

            // 1-bit SetBitsToOne setBitsToOne
            result.Add(setBitsToOneByte);

            // 2-byte RfSetControlFlagsV1ControlFlags controlFlags
            result.AddRange(((int)controlFlags).ToBigEndianBytes(2));

            return result;
        }

        /// <summary>
        /// Given the bytes from packetized on the return, decode them into RfSetControlFlagsV1 command
        /// </summary>
        public static (byte Length, bool SetBitsToOne, RfSetControlFlagsV1ControlFlags ControlFlags) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // RfSetControlFlagsV1 command has no response   
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            
            // Length of the data from the AID that comes after the length field itself
            byte length = (byte) ((bytes.Array[bytes.Offset + 2] & 0x0F));
            
            // A missing flag byte reads as false rather than throwing.
            bool setBitsToOne = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & (1 << 0)) != 0;
            
            // The flags are read big-endian at offset 4. With fewer than 6 bytes they fall back to
            // 0.
            RfSetControlFlagsV1ControlFlags controlFlags = (RfSetControlFlagsV1ControlFlags)(bytes.Count >= 6 ? bytes.GetUInt16(4, true) : 0);
            
            // Examine RemainingBytes for Any unused bytes:
            if (bytes.Count > length + 3)
            {
                // This skips the 3 header bytes plus the length. With length 3 that is 6 bytes,
                // and anything after them is handed back.
                remainingBytes = bytes.Skip(length + 3);
            }
            else
            {
                remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            }
            
            return (length, setBitsToOne, controlFlags);
        }
 
    }
}
