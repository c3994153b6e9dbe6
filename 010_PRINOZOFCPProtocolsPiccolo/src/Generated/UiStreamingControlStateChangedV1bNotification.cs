/*
 * Declares two notification views sharing four booleans and a StreamTypesV2 stream type. The
 * streaming-control view also carries an AccessoryStreamingSourceTypes source, while the
 * device-list view replaces it with a DeviceListIndex byte. Both return their bytes as a read-only
 * list.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiStreamingControlStateChangedV1bStreamingControlNotification
	{
		bool TxPresent { get; }

		bool SilentStreamActive { get; }

		bool LeaLowBandwidthMode { get; }

		bool BroadcastDevice { get; }

		AccessoryStreamingSourceTypes SourceType { get; }

		StreamTypesV2 StreamType { get; }

		IReadOnlyList<byte> GetBytes();
	}

	public interface IUiStreamingControlStateChangedV1bStreamingControlDeviceListNotification
	{
		bool TxPresent { get; }

		bool SilentStreamActive { get; }

		bool LeaLowBandwidthMode { get; }

		bool BroadcastDevice { get; }

		StreamTypesV2 StreamType { get; }

		byte DeviceListIndex { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
