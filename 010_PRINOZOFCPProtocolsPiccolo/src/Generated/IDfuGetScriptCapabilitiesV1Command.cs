/*
 * Queries the supported script capabilities as a set of integers, either awaited directly or built
 * as a command object.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IDfuGetScriptCapabilitiesV1Command : IIsSupportedCommand 
	{
		Task<ISet<int>> GetScriptCapabilitiesAsync();
		IPiccoloCommand<ISet<int>> CreateCommand();
		

	}
}
