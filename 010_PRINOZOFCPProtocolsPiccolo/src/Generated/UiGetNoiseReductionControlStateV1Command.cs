/*
 * Declares a query whose awaited and command forms share one response type. That response derives
 * from IPiccoloSubResponse and exposes a Length byte, a flags byte, a
 * MnrBnrNoiseReductionStrengthSettings strength and read-only bytes.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetNoiseReductionControlStateV1Command : IIsSupportedCommand
	{
		Task<IUiGetNoiseReductionControlStateV1Response> GetNoiseReductionControlStateAsync();

		IPiccoloCommand<IUiGetNoiseReductionControlStateV1Response> CreateCommand();
	}

	public interface IUiGetNoiseReductionControlStateV1Response : IPiccoloSubResponse
	{
		byte Length { get; }

		byte Flags { get; }

		MnrBnrNoiseReductionStrengthSettings Strength { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
