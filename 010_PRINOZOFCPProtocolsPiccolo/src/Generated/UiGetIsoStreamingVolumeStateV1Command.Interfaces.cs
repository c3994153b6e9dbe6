/*
 * Defines a query and its response. The response exposes a mute flag and three bytes (index,
 * level, default value), all getter-only, and a read-only byte list, and both command forms return
 * it.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetIsoStreamingVolumeStateV1Command : IIsSupportedCommand
	{
		Task<IUiGetIsoStreamingVolumeStateV1Response> GetIsoStreamingVolumeStateAsync();

		IPiccoloCommand<IUiGetIsoStreamingVolumeStateV1Response> CreateCommand();
	}

	public interface IUiGetIsoStreamingVolumeStateV1Response
	{
		bool Muted { get; }

		byte Index { get; }

		byte Level { get; }

		byte DefaultValue { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
