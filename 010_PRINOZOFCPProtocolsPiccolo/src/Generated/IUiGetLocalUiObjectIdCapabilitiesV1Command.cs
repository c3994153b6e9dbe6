/*
 * Pairs an awaitable getter with a command factory, both typed to ISet<int>, so each code appears
 * at most once.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetLocalUiObjectIdCapabilitiesV1Command : IIsSupportedCommand
	{
		Task<ISet<int>> GetLocalUiObjectIdCapabilitiesAsync();

		IPiccoloCommand<ISet<int>> CreateCommand();
	}
}
