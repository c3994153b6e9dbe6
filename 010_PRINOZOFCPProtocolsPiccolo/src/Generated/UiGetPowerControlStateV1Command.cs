/*
 * The awaitable getter and the command factory both produce IUiGetPowerControlStateV1Response.
 * That response exposes two booleans and a read-only byte list, with no setters.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetPowerControlStateV1Command : IIsSupportedCommand
	{
		Task<IUiGetPowerControlStateV1Response> GetPowerControlStateAsync();

		IPiccoloCommand<IUiGetPowerControlStateV1Response> CreateCommand();
	}

	public interface IUiGetPowerControlStateV1Response
	{
		bool PoweredOff { get; }

		bool AirplaneMode { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
