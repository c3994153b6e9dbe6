/*
 * Declares two boolean states and a read-only byte list, with getters only.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiPowerControlStateChangedV1Notification
	{
		bool PoweredOff { get; }

		bool AirplaneMode { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
