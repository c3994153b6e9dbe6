/*
 * Defines a query whose two forms, awaited or built as an IPiccoloCommand, share one response type
 * exposing flags and level bytes plus GetBytes.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetEqualizerTrebleControlStateV1Command : IIsSupportedCommand
	{
		Task<IUiGetEqualizerTrebleControlStateV1Response> GetEqualizerTrebleControlStateAsync();

		IPiccoloCommand<IUiGetEqualizerTrebleControlStateV1Response> CreateCommand();
	}

	public interface IUiGetEqualizerTrebleControlStateV1Response
	{
		byte Flags { get; }

		byte Level { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
