/*
 * Takes a boolean and a UiSetControlFlagsV1ControlFlags value. The command form accepts the same
 * pair and, like the async call, returns no data.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiSetControlFlagsV1Command : IIsSupportedCommand
	{
		Task SetControlFlagsAsync(bool setBitsToOne, UiSetControlFlagsV1ControlFlags controlFlags);

		IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, UiSetControlFlagsV1ControlFlags controlFlags);
	}
}
