/*
 * Returns a set of integer codes, either through the awaitable getter or through an
 * IPiccoloCommand with a matching result type.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetLocalUiEventCapabilitiesV1Command : IIsSupportedCommand
	{
		Task<ISet<int>> GetLocalUiEventCapabilitiesAsync();

		IPiccoloCommand<ISet<int>> CreateCommand();
	}
}
