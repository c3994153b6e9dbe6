/*
 * Exposes a set of integer codes through an argument-free awaitable getter and through a command
 * factory with the same result type.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetRemoteControlButtonCapabilitiesV1Command : IIsSupportedCommand
	{
		Task<ISet<int>> GetRemoteControlButtonCapabilitiesAsync();

		IPiccoloCommand<ISet<int>> CreateCommand();
	}
}
