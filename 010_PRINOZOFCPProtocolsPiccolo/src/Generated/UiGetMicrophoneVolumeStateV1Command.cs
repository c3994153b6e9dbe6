/*
 * Declares a query returning IUiGetMicrophoneVolumeStateV1Response. That response extends
 * IPiccoloSubResponse with a Length byte, a mute flag, index, level and default-value bytes, and
 * GetBytes returning a read-only list.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetMicrophoneVolumeStateV1Command : IIsSupportedCommand
	{
		Task<IUiGetMicrophoneVolumeStateV1Response> GetMicrophoneVolumeStateAsync();

		IPiccoloCommand<IUiGetMicrophoneVolumeStateV1Response> CreateCommand();
	}

	public interface IUiGetMicrophoneVolumeStateV1Response : IPiccoloSubResponse
	{
		byte Length { get; }

		bool Muted { get; }

		byte Index { get; }

		byte Level { get; }

		byte DefaultValue { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
