/*
 * Defines a query whose awaited result and created command share
 * IUiGetStreamingEqualizerMiddleControlStateV1Response. That response is a read-only pair of flags
 * and level bytes plus GetBytes.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetStreamingEqualizerMiddleControlStateV1Command : IIsSupportedCommand
	{
		Task<IUiGetStreamingEqualizerMiddleControlStateV1Response> GetStreamingEqualizerMiddleControlStateAsync();

		IPiccoloCommand<IUiGetStreamingEqualizerMiddleControlStateV1Response> CreateCommand();
	}

	public interface IUiGetStreamingEqualizerMiddleControlStateV1Response
	{
		byte Flags { get; }

		byte Level { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
