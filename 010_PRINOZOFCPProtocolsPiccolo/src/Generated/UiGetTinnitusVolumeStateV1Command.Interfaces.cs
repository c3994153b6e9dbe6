/*
 * Declares a query producing IUiGetTinnitusVolumeStateV1Response: a mute flag, index, level and
 * default-value bytes, plus GetBytes. The async call and CreateCommand share this result type.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetTinnitusVolumeStateV1Command : IIsSupportedCommand
	{
		Task<IUiGetTinnitusVolumeStateV1Response> GetTinnitusVolumeStateAsync();

		IPiccoloCommand<IUiGetTinnitusVolumeStateV1Response> CreateCommand();
	}

	public interface IUiGetTinnitusVolumeStateV1Response
	{
		bool Muted { get; }

		byte Index { get; }

		byte Level { get; }

		byte DefaultValue { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
