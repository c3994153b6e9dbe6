/*
 * Sends the radio channel trim-and-tune request as a three-byte slave command: radio code 0x19,
 * sub-command 0x00, then the channel. The command is offered only when the device reports the
 * RFTrimAndTune capability. The executor and logger fields are never assigned in this class; they
 * carry NeedsDependency instead.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.SSI.Tesla.Wired.Commands
{
	public class TeslaRadioChannelTrimAndTuneCommand : IRadioChannelTrimAndTuneCommand, ICapabilityDependentCommand
	{
		[NeedsDependency]
		private readonly Protocols.Commands.ICanExecuteSlaveCommand _slaveCommandExecutor;

		[NeedsDependency]
		private readonly ICategorizedLogger _logger;

		private const byte RadioSlaveCommandCode = 0x19;
		private const byte RadioChannelTrimAndTuneSubCommandCode = 0x00;

		public int?	ChannelTrimAndTune(int channel)
		{
			_logger.Debug("Executing Channel Trim and Tune command");
			// The channel is cut to one byte, so 300 is sent as 44.
			this._slaveCommandExecutor.ExecuteSlaveCommand(new byte[]{
				RadioSlaveCommandCode,
				RadioChannelTrimAndTuneSubCommandCode,
				(byte)channel
			}, true);

			// Always returns null, whatever the device replies.
			return null;
		}

		public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
			=> capabilities.Contains(Capability.RFTrimAndTune);
	}
}
