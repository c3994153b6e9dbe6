/*
 * Matches the V1 streaming query, except that its response adds a LeaLowBandwidthMode boolean. The
 * separate response type keeps V1 and V1a results apart at compile time, and both command forms
 * return it.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetStreamingControlStateV1aCommand : IIsSupportedCommand
	{
		Task<IUiGetStreamingControlStateV1aResponse> GetStreamingControlStateAsync();

		IPiccoloCommand<IUiGetStreamingControlStateV1aResponse> CreateCommand();
	}

	public interface IUiGetStreamingControlStateV1aResponse
	{
		bool TxPresent { get; }

		bool SilentStreamActive { get; }

		bool LeaLowBandwidthMode { get; }

		AccessoryStreamingSourceTypes SourceType { get; }

		StreamTypesV2 StreamType { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
