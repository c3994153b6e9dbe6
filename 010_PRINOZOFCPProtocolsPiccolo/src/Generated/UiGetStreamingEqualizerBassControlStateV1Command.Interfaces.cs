/*
 * Declares a query and its response. The response exposes a flags byte and a level byte through
 * getters plus a read-only byte list, and both the awaitable getter and CreateCommand return it.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetStreamingEqualizerBassControlStateV1Command : IIsSupportedCommand
	{
		Task<IUiGetStreamingEqualizerBassControlStateV1Response> GetStreamingEqualizerBassControlStateAsync();

		IPiccoloCommand<IUiGetStreamingEqualizerBassControlStateV1Response> CreateCommand();
	}

	public interface IUiGetStreamingEqualizerBassControlStateV1Response
	{
		byte Flags { get; }

		byte Level { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
