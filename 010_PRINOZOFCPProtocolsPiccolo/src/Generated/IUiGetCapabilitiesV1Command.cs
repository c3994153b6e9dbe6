/*
 * Declares a capability query with two forms: an awaitable set of integer codes and a command
 * factory typed to that same set.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetCapabilitiesV1Command : IIsSupportedCommand
	{
		Task<ISet<int>> GetCapabilitiesAsync();

		IPiccoloCommand<ISet<int>> CreateCommand();
	}
}
