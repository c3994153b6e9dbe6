/*
 * Pairs a command contract with its response. GetControlFlagsAsync and CreateCommand both produce
 * IUiGetControlFlagsV1Response, which exposes three boolean flags and its bytes as a read-only
 * list.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetControlFlagsV1Command : IIsSupportedCommand
	{
		Task<IUiGetControlFlagsV1Response> GetControlFlagsAsync();

		IPiccoloCommand<IUiGetControlFlagsV1Response> CreateCommand();
	}

	public interface IUiGetControlFlagsV1Response
	{
		bool InhibitUi { get; }

		bool ForceVolumeReset { get; }

		bool ForceUserControlDemo { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
