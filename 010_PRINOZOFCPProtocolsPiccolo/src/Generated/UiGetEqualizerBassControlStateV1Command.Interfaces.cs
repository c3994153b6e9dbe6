/*
 * Declares a command contract whose awaitable getter and command factory both yield
 * IUiGetEqualizerBassControlStateV1Response. That response is a read-only pair of flags and level
 * bytes with its bytes.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetEqualizerBassControlStateV1Command : IIsSupportedCommand
	{
		Task<IUiGetEqualizerBassControlStateV1Response> GetEqualizerBassControlStateAsync();

		IPiccoloCommand<IUiGetEqualizerBassControlStateV1Response> CreateCommand();
	}

	public interface IUiGetEqualizerBassControlStateV1Response
	{
		byte Flags { get; }

		byte Level { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
