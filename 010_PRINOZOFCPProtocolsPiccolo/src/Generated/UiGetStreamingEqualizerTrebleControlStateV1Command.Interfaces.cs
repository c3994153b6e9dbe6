/*
 * Pairs an argument-free getter and a command factory with one response type. That response holds
 * a flags byte, a level byte and read-only bytes, none of them settable through the interface.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetStreamingEqualizerTrebleControlStateV1Command : IIsSupportedCommand
	{
		Task<IUiGetStreamingEqualizerTrebleControlStateV1Response> GetStreamingEqualizerTrebleControlStateAsync();

		IPiccoloCommand<IUiGetStreamingEqualizerTrebleControlStateV1Response> CreateCommand();
	}

	public interface IUiGetStreamingEqualizerTrebleControlStateV1Response
	{
		byte Flags { get; }

		byte Level { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
