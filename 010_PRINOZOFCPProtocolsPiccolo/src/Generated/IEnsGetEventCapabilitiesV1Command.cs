/*
 * Queries which ENS events are supported as a set of integers, either awaited directly or built as
 * a command.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IEnsGetEventCapabilitiesV1Command : IIsSupportedCommand 
	{
		Task<ISet<int>> GetEventCapabilitiesAsync();
		IPiccoloCommand<ISet<int>> CreateCommand();
		

	}
}
