/*
 * Pairs an argument-free getter and command factory with one response type: a mute flag, index,
 * level and default-value bytes, and GetBytes returning a read-only list.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetLeAudioStreamingVolumeStateV1Command : IIsSupportedCommand
	{
		Task<IUiGetLeAudioStreamingVolumeStateV1Response> GetLeAudioStreamingVolumeStateAsync();

		IPiccoloCommand<IUiGetLeAudioStreamingVolumeStateV1Response> CreateCommand();
	}

	public interface IUiGetLeAudioStreamingVolumeStateV1Response
	{
		bool Muted { get; }

		byte Index { get; }

		byte Level { get; }

		byte DefaultValue { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
