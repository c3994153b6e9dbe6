/*
 * Has the same shape as the V1 setter but is typed to UiSetControlFlagsV1aControlFlags, so passing
 * another version's flags type does not compile.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiSetControlFlagsV1aCommand : IIsSupportedCommand
	{
		Task SetControlFlagsAsync(bool setBitsToOne, UiSetControlFlagsV1aControlFlags controlFlags);

		IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, UiSetControlFlagsV1aControlFlags controlFlags);
	}
}
