/*
 * Queries the supported control-parcel capabilities as a set of integers, either awaited directly
 * or built as a command.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IDfuGetControlParcelCapabilitiesV1Command : IIsSupportedCommand 
	{
		Task<ISet<int>> GetControlParcelCapabilitiesAsync();
		IPiccoloCommand<ISet<int>> CreateCommand();
		

	}
}
