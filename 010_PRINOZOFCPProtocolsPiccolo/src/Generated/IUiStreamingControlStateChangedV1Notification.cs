/*
 * Declares two boolean states, a source type and a StreamTypesV2 value, each getter-only, plus a
 * read-only byte list.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiStreamingControlStateChangedV1Notification
	{
		bool TxPresent { get; }

		bool SilentStreamActive { get; }

		AccessoryStreamingSourceTypes SourceType { get; }

		StreamTypesV2 StreamType { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
