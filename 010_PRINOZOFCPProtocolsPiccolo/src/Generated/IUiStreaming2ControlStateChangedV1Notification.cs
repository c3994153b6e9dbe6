/*
 * Combines five boolean states with an AuracastBroadcastStates value, a StreamTypesV2 value and a
 * device list index byte. All are read-only, and GetBytes is also declared.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiStreaming2ControlStateChangedV1Notification
	{
		bool TxPresent { get; }

		bool SilentStreamActive { get; }

		bool LeaLowBandwidthMode { get; }

		bool BroadcastDevice { get; }

		bool BisSyncSuspended { get; }

		AuracastBroadcastStates BroadcastState { get; }

		StreamTypesV2 StreamType { get; }

		byte DeviceListIndex { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
