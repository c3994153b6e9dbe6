using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #region RfStopE2eTestV2Command

    // Command [Host To Aid] - Piccolo Protocol Service ID RF (0x02) - RF Stop E2E Bring-up Test - V2 (Cmd 0x13, Sub-Cmd 0x0D)

    /// <summary>
    /// Capabilities: This Command shall only be used if the Aid supports Capability Bit Index: 24
    /// </summary>
    public interface IRfStopE2eTestV2Command
    {
        /// <summary>
        /// Convenience wrapper around CreateCommand and the associated command processor
        /// </summary>
        Task StopE2eTestAsync();
		
    }

    // Command [Host To Aid] - Piccolo Protocol Service ID RF (0x02) - RF Stop E2E Bring-up Test - V2 (Cmd 0x13, Sub-Cmd 0x0D)

    internal class RfStopE2eTestV2Command : IRfStopE2eTestV2Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 24;
		public bool IsSupported { get; }
		
        /// <summary>
        /// Unlike the Auracast stop, this command asks the processor for the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x13;
        public static byte SubcmdId { get; } = 0x0D;
    
        public static RfTestIds E2eTestId { get; } = RfTestIds.E2eTestStop;
        
        public RfStopE2eTestV2Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
			
			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}

        public Task StopE2eTestAsync()
        {
            var command = CreateCommand();
	        _logger?.Debug("Executing RfStopE2eTestV2()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating RfStopE2eTestV2()");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Four bytes: command 0x13, sub-command 0x0D, length 1, then the stop test ID as one byte.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            var dataBytes = new List<byte> { CmdId, SubcmdId };
			
			byte length = 0x01; // Length values between (0x01)-(0x01)
            dataBytes.Add(length);
			
            dataBytes.AddRange(((int)RfTestIds.E2eTestStop).ToBigEndianBytes(1));
			
            return dataBytes;
        }
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset +0] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset +1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			var length = (byte)bytes.Array[bytes.Offset +2];
			
			// Any test ID other than the stop ID throws, so this parser accepts only stop
			// requests.
			if (((RfTestIds)bytes.Array[bytes.Offset +3]) != RfTestIds.E2eTestStop) throw new PiccoloProtocolCommandException("Unexpected e2eTestId value");
			
			remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
		}
		
    }
    #endregion
}
