/*
 * Takes a flags value and a LocalUiEvents identifier. Both the awaitable call and CreateCommand
 * accept that pair, and neither returns data, since the command is typed to INullResponse.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiPostEventV1Command : IIsSupportedCommand
	{
		Task PostEventAsync(UiPostEventV1Flags flags, LocalUiEvents eventId);

		IPiccoloCommand<INullResponse> CreateCommand(UiPostEventV1Flags flags, LocalUiEvents eventId);
	}
}
