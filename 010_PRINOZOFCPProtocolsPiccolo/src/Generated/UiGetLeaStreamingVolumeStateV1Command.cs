/*
 * Declares a query whose awaited result and created command share
 * IUiGetLeaStreamingVolumeStateV1Response. That response holds a mute flag, three byte values and
 * read-only bytes.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetLeaStreamingVolumeStateV1Command : IIsSupportedCommand
	{
		Task<IUiGetLeaStreamingVolumeStateV1Response> GetLeaStreamingVolumeStateAsync();

		IPiccoloCommand<IUiGetLeaStreamingVolumeStateV1Response> CreateCommand();
	}

	public interface IUiGetLeaStreamingVolumeStateV1Response
	{
		bool Muted { get; }

		byte Index { get; }

		byte Level { get; }

		byte DefaultValue { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
