/*
 * Wraps the shared whitened-zeros transmit command so that any duration under 1 ms throws
 * ArgumentOutOfRangeException and never reaches the base transmission.
 */
using System;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.SSI.Tesla.Wireless.Commands
{
	public class TeslaWssiTransmitWhitenedZerosCommand : TransmitWhitenedZerosCommand
	{
		public override void TransmitWhitenedZeros(int durationInMs)
		{
			if (durationInMs < 1)
				throw new ArgumentOutOfRangeException("durationInMs", durationInMs, "Duration has to be at least 1ms");

			base.TransmitWhitenedZeros(durationInMs);
		}
	}
}
