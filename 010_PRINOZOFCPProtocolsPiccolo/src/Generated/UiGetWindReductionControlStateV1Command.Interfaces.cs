/*
 * Defines a query and its response. The response carries a flags byte and a
 * WindReductionStrengthSettings strength, both getter-only, plus a read-only byte list, and both
 * command forms return it.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetWindReductionControlStateV1Command : IIsSupportedCommand
	{
		Task<IUiGetWindReductionControlStateV1Response> GetWindReductionControlStateAsync();

		IPiccoloCommand<IUiGetWindReductionControlStateV1Response> CreateCommand();
	}

	public interface IUiGetWindReductionControlStateV1Response
	{
		byte Flags { get; }

		WindReductionStrengthSettings Strength { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
