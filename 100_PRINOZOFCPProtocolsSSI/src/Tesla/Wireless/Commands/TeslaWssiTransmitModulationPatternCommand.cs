/*
 * Rejects durations below 1 ms with an ArgumentOutOfRangeException before passing the pattern and
 * duration on to the shared modulation-pattern transmit implementation.
 */
using System;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.SSI.Tesla.Wireless.Commands
{
	public class TeslaWssiTransmitModulationPatternCommand : TransmitModulationPatternCommand
	{
		public override void TransmitModulationPattern(byte[] pattern, int durationInMs)
		{
			if (durationInMs < 1)
				throw new ArgumentOutOfRangeException("durationInMs", durationInMs, "Duration has to be at least 1ms");

			base.TransmitModulationPattern(pattern, durationInMs);
		}
	}
}
