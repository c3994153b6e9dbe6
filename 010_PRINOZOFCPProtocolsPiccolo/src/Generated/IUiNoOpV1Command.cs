/*
 * Declares an argument-free command: NoOpAsync completes without a value, and CreateCommand yields
 * a command typed to INullResponse.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiNoOpV1Command : IIsSupportedCommand
	{
		Task NoOpAsync();

		IPiccoloCommand<INullResponse> CreateCommand();
	}
}
