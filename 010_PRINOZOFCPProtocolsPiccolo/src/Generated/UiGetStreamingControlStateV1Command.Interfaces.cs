/*
 * Defines a query and its response: two booleans, an AccessoryStreamingSourceTypes source and a
 * StreamTypesV2 stream type, all getter-only. The awaited and command forms share that response
 * type.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetStreamingControlStateV1Command : IIsSupportedCommand
	{
		Task<IUiGetStreamingControlStateV1Response> GetStreamingControlStateAsync();

		IPiccoloCommand<IUiGetStreamingControlStateV1Response> CreateCommand();
	}

	public interface IUiGetStreamingControlStateV1Response
	{
		bool TxPresent { get; }

		bool SilentStreamActive { get; }

		AccessoryStreamingSourceTypes SourceType { get; }

		StreamTypesV2 StreamType { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
