/*
 * Defines a query and its response together. Both the async getter and CreateCommand produce a
 * response holding a flags byte, a level byte and a read-only byte list.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetEqualizerMiddleControlStateV1Command : IIsSupportedCommand
	{
		Task<IUiGetEqualizerMiddleControlStateV1Response> GetEqualizerMiddleControlStateAsync();

		IPiccoloCommand<IUiGetEqualizerMiddleControlStateV1Response> CreateCommand();
	}

	public interface IUiGetEqualizerMiddleControlStateV1Response
	{
		byte Flags { get; }

		byte Level { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
