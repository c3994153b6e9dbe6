/*
 * Reads the firmware-update inhibit and force flag bytes, either awaited directly or built as a
 * command object.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IDfuGetControlFlagsV1Command : IIsSupportedCommand 
	{
		Task<IDfuGetControlFlagsV1Response> GetControlFlagsAsync();
		IPiccoloCommand<IDfuGetControlFlagsV1Response> CreateCommand();
		
	}
}
