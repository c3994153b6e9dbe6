/*
 * Declares a query producing IUiGetGassVolumeStateV1Response: a mute flag, index, level and
 * default-value bytes, plus GetBytes. The async call and CreateCommand share that response type.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetGassVolumeStateV1Command : IIsSupportedCommand
	{
		Task<IUiGetGassVolumeStateV1Response> GetGassVolumeStateAsync();

		IPiccoloCommand<IUiGetGassVolumeStateV1Response> CreateCommand();
	}

	public interface IUiGetGassVolumeStateV1Response
	{
		bool Muted { get; }

		byte Index { get; }

		byte Level { get; }

		byte DefaultValue { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
