/*
 * Matches the V1 streaming notification but adds a LeaLowBandwidthMode flag. Its other members
 * keep the same types.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiStreamingControlStateChangedV1aNotification
	{
		bool TxPresent { get; }

		bool SilentStreamActive { get; }

		bool LeaLowBandwidthMode { get; }

		AccessoryStreamingSourceTypes SourceType { get; }

		StreamTypesV2 StreamType { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
