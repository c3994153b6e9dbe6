/*
 * Follows the V1 control-flag query, but its response adds InhibitAdaptiveTuningAuto, making four
 * booleans. The response type differs, so V1 and V1a results cannot be swapped.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetControlFlagsV1aCommand : IIsSupportedCommand
	{
		Task<IUiGetControlFlagsV1aResponse> GetControlFlagsAsync();

		IPiccoloCommand<IUiGetControlFlagsV1aResponse> CreateCommand();
	}

	public interface IUiGetControlFlagsV1aResponse
	{
		bool InhibitUi { get; }

		bool InhibitAdaptiveTuningAuto { get; }

		bool ForceVolumeReset { get; }

		bool ForceUserControlDemo { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
