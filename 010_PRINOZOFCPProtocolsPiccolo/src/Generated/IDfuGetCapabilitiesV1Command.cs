/*
 * Queries the firmware-update capabilities as a set of integer codes, either awaited directly or
 * built as a command.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IDfuGetCapabilitiesV1Command : IIsSupportedCommand 
	{
		Task<ISet<int>> GetCapabilitiesAsync();
		IPiccoloCommand<ISet<int>> CreateCommand();
		

	}
}
